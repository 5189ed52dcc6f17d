using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KactusAppServerClient.Tests
{
    // Inicia el servidor de aplicaciones de stubs/AppServer con mono en un puerto libre de localhost
    public class ServidorDePrueba : IDisposable
    {
        private readonly List<Process> procesos = new List<Process>();

        public string Servidor { get; }

        public ServidorDePrueba()
        {
            Servidor = Iniciar(600);
        }

        public string Iniciar(int inactividad)
        {
            // Port 0 makes the system pick a free port, which is then released for the server to
            // take.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            ProcessStartInfo inicio = new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "AppServer", "AppServer.exe")}\" {puerto} KNmNovtu {inactividad}")
            {
                RedirectStandardOutput = true
            };
            Process proceso = Process.Start(inicio);
            procesos.Add(proceso);
            // Waits for the server's listening line, which it prints only after host.Open, so
            // callers can connect at once.
            proceso.StandardOutput.ReadLine();
            return "localhost:" + puerto;
        }

        public AppServerProxy Conectar(string servidor)
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver(servidor, "KNmNovtu");
            // The login result isn't checked; every proxy logs in as ana.
            proxy.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error);
            return proxy;
        }

        public void Dispose()
        {
            foreach (Process proceso in procesos)
            {
                proceso.Kill();
            }
        }
    }
}
