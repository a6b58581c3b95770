using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPreauBD.Tests
{
    /// <summary>
    /// One test a job: each creates KNmPreau and calls it as the client does, against the stand-in.
    /// </summary>
    public class KNmPreauTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;
        /// <summary>
        /// Passed by ref as OwnerData in the AS_ calls. No test checks its value.
        /// </summary>
        private object owner;

        public KNmPreauTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        internal static KNmPreau Ingresar(Servidor servidor)
        {
            var preau = new KNmPreau();
            preau.Set_Appserver("127.0.0.1", servidor.Puerto);
            object datos;
            string error;
            Assert.Equal(0, preau.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            return preau;
        }

        /// <summary>
        /// Runs EjecutarSQL, where the first element is the statement and the rest are positional
        /// parameters. It asserts result 0 and returns the rows. Each row is a tab-separated
        /// string, so values 1 and "x" come back as "1\tx".
        /// </summary>
        private static object[] Sql(KNmPreau preau, params object[] sql)
        {
            object filas;
            string error;
            Assert.Equal(0, preau.EjecutarSQL(sql, out filas, out error));
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_da_el_usuario_y_sin_usuario_o_sin_conexion_falla_como_toda_llamada_sin_ingreso()
        {
            // The using block is empty because Ingresar's own assertions are the success case.
            using (Ingresar(servidor))
            {
            }
            using (var preau = new KNmPreau())
            {
                preau.Set_Appserver("127.0.0.1", servidor.Puerto);
                object datos;
                string error;
                // An empty user name is refused with result 1. The session stays without sign-in,
                // so the next call faults.
                Assert.Equal(1, preau.ProgramLogin(new object[] { "", "" }, out datos, out error));
                Assert.Equal("Falta el usuario", error);
                // The fault text from the server must survive inside the COMException message.
                var e = Assert.Throws<COMException>(() => preau.BuscarFechaServidor());
                Assert.Contains("Sesion sin ingreso", e.Message);
            }
            // A listener that accepts one connection and closes it at once acts as a server that
            // drops the link. AcceptTcpClient waits for a connection, so the test relies on
            // Set_Appserver opening one. Sign-in is then expected to return 1 rather than throw.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            using (var preau = new KNmPreau())
            {
                preau.Set_Appserver("127.0.0.1", ((IPEndPoint)escucha.LocalEndpoint).Port.ToString());
                escucha.AcceptTcpClient().Close();
                escucha.Stop();
                object datos;
                string error;
                Assert.Equal(1, preau.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            }
        }

        [Fact]
        public void BuscarFechaServidor_da_la_hora_del_servidor()
        {
            using (var preau = Ingresar(servidor))
            {
                Assert.InRange(preau.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void AsignaEmpresa_fija_la_empresa_de_la_sesion()
        {
            using (var preau = Ingresar(servidor))
            {
                preau.AsignaEmpresa(new object[] { "E01" });
                object datos;
                // Generic echoes user and company ahead of its input, so an empty input leaves
                // exactly the two session values.
                preau.Generic(new object[0], out datos);
                Assert.Equal(new object[] { "ana", "E01" }, datos);
            }
        }

        [Fact]
        public void EjecutarSQL_da_las_filas_o_el_error_del_motor()
        {
            using (var preau = Ingresar(servidor))
            {
                Sql(preau, "create table sql1 (a, b)");
                Sql(preau, "insert into sql1 values (?, ?)", 1, "x");
                Assert.Equal(new object[] { "1\tx" }, Sql(preau, "select * from sql1"));
                object filas;
                string error;
                // A misspelled statement: the engine's message comes back in error with result 1,
                // not as an exception.
                Assert.Equal(1, preau.EjecutarSQL(new object[] { "selec 1" }, out filas, out error));
                Assert.Contains("syntax error", error);
            }
        }

        [Fact]
        public void Generic_envia_los_datos_y_DBNull_como_texto_vacio()
        {
            using (var preau = Ingresar(servidor))
            {
                object datos;
                Assert.Equal(2, preau.Generic(new object[] { "x", 5 }, out datos));
                Assert.Equal(new object[] { "ana", null, "x", 5 }, datos);
                // DBNull.Value instead of an array: result 1 and an empty string at index 2 show
                // that it is sent as a one-element array holding empty text.
                Assert.Equal(1, preau.Generic(DBNull.Value, out datos));
                Assert.Equal("", ((object[])datos)[2]);
            }
        }

        [Fact]
        public void ActualizarSalidas_pasa_la_falla_del_servidor_como_COMException()
        {
            using (var preau = Ingresar(servidor))
            {
                preau.ActualizarSalidas("PRG1");
                var e = Assert.Throws<COMException>(() => preau.ActualizarSalidas(""));
                Assert.Equal("Falta el codigo del programa", e.Message);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_una_ruta_por_programa()
        {
            using (var preau = Ingresar(servidor))
            {
                object rutas;
                preau.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out rutas);
                Assert.Equal(2, ((object[])rutas).Length);
                Assert.EndsWith("P2.exe -x", (string)((object[])rutas)[1]);
            }
        }

        [Fact]
        public void GenerarRMT_cuenta_los_datos_no_vacios()
        {
            using (var preau = Ingresar(servidor))
            {
                // Only "a" and "b" are non-empty, so the count is 2.
                Assert.Equal(2, preau.GenerarRMT(new object[] { "a", "", "b" }));
            }
        }

        [Fact]
        public void AS_GetProviderNames_lista_las_tablas()
        {
            using (var preau = Ingresar(servidor))
            {
                Sql(preau, "create table prov1 (a)");
                // The result is one comma-separated string of every table in the shared database,
                // so membership is checked rather than equality.
                Assert.Contains("prov1", ((string)preau.AS_GetProviderNames()).Split(','));
            }
        }

        [Fact]
        public void AS_GetRecords_envia_los_parametros_y_devuelve_Params_vacio()
        {
            using (var preau = Ingresar(servidor))
            {
                Sql(preau, "create table rec1 (a, b)");
                Sql(preau, "insert into rec1 values (1, 'x'), (2, 'y')");
                int recs;
                object parametros = DBNull.Value;
                Assert.Equal("1\tx\n2\ty", preau.AS_GetRecords("rec1", -1, out recs, 0, null, ref parametros, ref owner));
                Assert.Equal(2, recs);
                parametros = 2;
                // The single value 2 becomes the one positional parameter, so only row a = 2 gives
                // "y". Params is then expected to come back as an empty string.
                Assert.Equal("y", preau.AS_GetRecords("rec1", -1, out recs, 0, "select b from rec1 where a = ?", ref parametros, ref owner));
                Assert.Equal("", parametros);
                parametros = DBNull.Value;
                // This returns 1 only if the DBNull Params reached the server as an empty string
                // bound to the placeholder.
                Assert.Equal("1", preau.AS_GetRecords("", -1, out recs, 0, "select ? = ''", ref parametros, ref owner));
            }
        }

        [Fact]
        public void AS_ApplyUpdates_guarda_las_filas_y_cuenta_las_que_fallan()
        {
            using (var preau = Ingresar(servidor))
            {
                Sql(preau, "create table upd1 (a primary key, b)");
                int errores;
                Assert.Equal(DBNull.Value, preau.AS_ApplyUpdates("upd1", "1\tx\n2\ty", 0, out errores, ref owner));
                Assert.Equal(0, errores);
                object parametros = "";
                int recs;
                Assert.Equal("1\tx\n2\ty", preau.AS_GetRecords("upd1", -1, out recs, 0, "", ref parametros, ref owner));
                // Row 3 inserts, but key 1 already exists, so one row fails. The error text comes
                // back as a string and ErrorCount is 1.
                Assert.IsType<string>(preau.AS_ApplyUpdates("upd1", "3\tz\n1\tw", 0, out errores, ref owner));
                Assert.Equal(1, errores);
            }
        }

        [Fact]
        public void AS_DataRequest_envia_los_datos_y_DBNull_como_texto_vacio()
        {
            using (var preau = Ingresar(servidor))
            {
                Assert.Equal("prov\ta\t1", preau.AS_DataRequest("prov", new object[] { "a", 1 }));
                Assert.Equal("prov\t", preau.AS_DataRequest("prov", DBNull.Value));
            }
        }

        [Fact]
        public void AS_GetParams_da_las_columnas()
        {
            using (var preau = Ingresar(servidor))
            {
                Sql(preau, "create table par1 (a, b)");
                // Column names come back tab-separated, in table order.
                Assert.Equal("a\tb", preau.AS_GetParams("par1", ref owner));
            }
        }

        [Fact]
        public void AS_RowRequest_da_la_fila_de_la_clave()
        {
            using (var preau = Ingresar(servidor))
            {
                Sql(preau, "create table row1 (a, b)");
                Sql(preau, "insert into row1 values (1, 'x'), (2, 'y')");
                // The key is matched against the first column, a, so key 2 gives the row "2\ty".
                Assert.Equal("2\ty", preau.AS_RowRequest("row1", 2, 0, ref owner));
            }
        }

        [Fact]
        public void AS_Execute_devuelve_las_filas_cambiadas_en_Params()
        {
            using (var preau = Ingresar(servidor))
            {
                Sql(preau, "create table exe1 (a, b)");
                Sql(preau, "insert into exe1 values (1, 'x'), (2, 'y')");
                // Params carries "z" in as the only parameter and brings the changed-row count
                // out. Both rows are updated, so it becomes 2.
                object parametros = "z";
                preau.AS_Execute("exe1", "update exe1 set b = ?", ref parametros, ref owner);
                Assert.Equal(2, parametros);
            }
        }

        [Fact]
        public void Dispose_y_Set_Appserver_cierran_el_canal()
        {
            // Disposing a client that never connected is expected not to throw.
            new KNmPreau().Dispose();
            var preau = Ingresar(servidor);
            // Reads the private field canal by reflection to hold the channel that Set_Appserver
            // is about to replace. The test then expects that old channel to be closed.
            var anterior = (IClientChannel)typeof(KNmPreau).GetField("canal", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(preau);
            preau.Set_Appserver("127.0.0.1", servidor.Puerto);
            Assert.Equal(CommunicationState.Closed, anterior.State);
            preau.Dispose();
            // After Dispose, a call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => preau.BuscarFechaServidor());
        }
    }

    public class ReconexionTests
    {
        [Fact]
        public void Tras_perder_la_sesion_EjecutarSQL_reconecta_y_los_demas_dan_el_mensaje_de_inactividad()
        {
            // Owns its server so it can restart it. Each restart is a fresh process with no
            // sessions and an empty database.
            using (var servidor = new Servidor())
            using (var preau = KNmPreauTests.Ingresar(servidor))
            {
                servidor.Detener();
                servidor.Iniciar();
                object filas;
                string error;
                Assert.Equal(0, preau.EjecutarSQL(new object[] { "select 7" }, out filas, out error));
                Assert.Equal(new object[] { "7" }, filas);
                servidor.Detener();
                servidor.Iniciar();
                // Other calls do not reconnect: after the second restart, BuscarFechaServidor is
                // expected to throw with the inactivity message.
                var e = Assert.Throws<COMException>(() => preau.BuscarFechaServidor());
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            }
        }
    }
}
