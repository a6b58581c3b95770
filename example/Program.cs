/*
 * Signs in to the application server named on the command line, using the given user and an empty
 * password. It then prints the server's date, runs the given SQL and prints each returned row. If
 * sign-in or the query returns 1, it prints the error text and stops.
 */
using System;
using KNmPreauBD;

namespace Example
{
    /// <summary>
    /// Does the desktop client's part: Example HOST PORT USER SQL.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var preau = new KNmPreau())
            {
                preau.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                int resultado = preau.ProgramLogin(new object[] { args[2], "" }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + resultado);
                if (resultado == 1)
                {
                    Console.WriteLine(error);
                    return;
                }
                Console.WriteLine("BuscarFechaServidor: " + preau.BuscarFechaServidor());
                if (preau.EjecutarSQL(new object[] { args[3] }, out datos, out error) == 1)
                {
                    Console.WriteLine(error);
                    return;
                }
                foreach (object fila in (object[])datos)
                {
                    Console.WriteLine(fila);
                }
            }
        }
    }
}
