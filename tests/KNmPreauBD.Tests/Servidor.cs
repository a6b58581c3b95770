using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmPreauBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server as a process of its own on a free loopback port.
    /// </summary>
    public class Servidor : IDisposable
    {
        public readonly string Puerto;
        private Process proceso;

        public Servidor()
        {
            // Binding port 0 lets the system pick a free port, which is released for the server to
            // take. The same port is kept across restarts.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port.ToString();
            escucha.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            proceso = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" 127.0.0.1 " + Puerto) { UseShellExecute = false, RedirectStandardOutput = true } };
            var listo = new ManualResetEventSlim();
            proceso.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.StartsWith("Escuchando"))
                {
                    listo.Set();
                }
            };
            proceso.Start();
            proceso.BeginOutputReadLine();
            // The process gets 30 seconds to print its "Escuchando" line; otherwise it is killed
            // and the start fails.
            if (!listo.Wait(TimeSpan.FromSeconds(30)))
            {
                Detener();
                throw new InvalidOperationException("The stand-in did not start listening");
            }
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
        }
    }
}
