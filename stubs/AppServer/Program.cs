// Stand-in for the application server, which can't be had here: it hosts the project's contract
// (IAppServerWcf) over net.tcp and answers from the call's arguments, its session and one SQLite
// database kept in memory for the whole process. Sign-in is not rebuilt: any password passes.
// Under Mono an object value sent over the contract must be a plain value, so a row travels as one
// string with its values separated by tabs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPreauBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerWcf : IAppServerWcf
    {
        private static readonly SqliteConnection Db = Abrir();
        private string usuario;
        private string empresa;

        public static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(AppServerWcf));
            string direccion = "net.tcp://" + args[0] + ":" + args[1] + "/IAppServerWcf";
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            Console.WriteLine("Escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        private static SqliteConnection Abrir()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        /// <summary>Prints the call and refuses it when the session has not logged in.</summary>
        private void Llamada(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (usuario == null)
            {
                throw new FaultException("Sesion sin ingreso: llame primero a ProgramLogin");
            }
        }

        private static string Texto(object valor)
        {
            var arreglo = valor as object[];
            return arreglo != null ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : Convert.ToString(valor, CultureInfo.InvariantCulture);
        }

        private static string Nombre(string identificador)
        {
            return "\"" + identificador.Replace("\"", "\"\"") + "\"";
        }

        private static SqliteCommand Comando(string sql, IEnumerable<object> parametros)
        {
            var comando = new SqliteCommand(sql, Db);
            foreach (object parametro in parametros)
            {
                comando.Parameters.Add(new SqliteParameter { Value = parametro ?? DBNull.Value });
            }
            return comando;
        }

        /// <summary>Runs the statement and returns at most max rows (all when max is below 0) as row strings.</summary>
        private static List<string> Leer(string sql, IEnumerable<object> parametros, int max = -1)
        {
            var filas = new List<string>();
            lock (Db)
            {
                using (var lector = Comando(sql, parametros).ExecuteReader())
                {
                    while ((max < 0 || filas.Count < max) && lector.Read())
                    {
                        var valores = new object[lector.FieldCount];
                        lector.GetValues(valores);
                        filas.Add(string.Join("\t", valores.Select(Texto)));
                    }
                }
            }
            return filas;
        }

        private static string[] Columnas(string tabla)
        {
            lock (Db)
            {
                using (var lector = Comando("select * from " + Nombre(tabla), new object[0]).ExecuteReader())
                {
                    return Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray();
                }
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Texto(pDataIN) + ")");
            string usuarioIN = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : null;
            if (string.IsNullOrEmpty(usuarioIN))
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario, Guid.NewGuid().ToString() };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Llamada("AsignaEmpresa", (object)pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public DateTime BuscarFechaServidor()
        {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Llamada("Generic", (object)pDataIN);
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Llamada("ActualizarSalidas", pStCodProg);
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Falta el codigo del programa");
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            string parametros = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(programa => (object)(Path.Combine(Environment.CurrentDirectory, programa + ".exe") + parametros)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Llamada("GenerarRMT", (object)pDataIN);
            return pDataIN.Count(dato => !string.IsNullOrEmpty(Convert.ToString(dato)));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("EjecutarSQL", (object)pDataIN);
            try
            {
                pDataOUT = Leer(Convert.ToString(pDataIN[0]), pDataIN.Skip(1)).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Llamada("AS_GetProviderNames");
            return string.Join(",", Leer("select name from sqlite_master where type = 'table'", new object[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            string sql = string.IsNullOrEmpty(CommandText) ? "select * from " + Nombre(ProviderName) : CommandText;
            List<string> filas = Leer(sql, Params ?? new object[0], Count);
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Llamada("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (Db)
            {
                Params = Comando(CommandText, Params == null ? new object[0] : new[] { Params }).ExecuteNonQuery();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            var errores = new List<string>();
            foreach (string linea in Convert.ToString(Delta).Split('\n'))
            {
                string[] valores = linea.Split('\t');
                string sql = "insert into " + Nombre(ProviderName) + " values (" + string.Join(", ", valores.Select(v => "?")) + ")";
                try
                {
                    lock (Db)
                    {
                        Comando(sql, valores).ExecuteNonQuery();
                    }
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Llamada("AS_GetParams", ProviderName, OwnerData);
            return string.Join("\t", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Llamada("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            string sql = "select * from " + Nombre(ProviderName) + " where " + Nombre(Columnas(ProviderName)[0]) + " = ?";
            return Leer(sql, new[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Llamada("AS_DataRequest", ProviderName, Data);
            return string.Join("\t", new[] { ProviderName }.Concat(Data.Select(Texto)));
        }
    }
}
