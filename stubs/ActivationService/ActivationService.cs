// Stand-in for the licence activation service LicenseCode posts to
// (https://secure.devicesecure.com/Services/ActivationService.asmx). It listens on 127.0.0.1 only and
// REFUSES every request in the service's own protocol: its reply does not start with "00 ". It never
// accepts and makes no licence. The launcher starts it with --activation PORT (0: any free port) and
// points LicenseCode's "activationService" setting at it; tests start it themselves.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Launcher
{
    public static class ActivationService
    {
        public static int Refused { get; private set; }

        /// <summary>Refuses every request at http://127.0.0.1:PORT/ until the listener is closed.</summary>
        public static HttpListener Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => Refuse(listener)) { IsBackground = true }.Start();
            return listener;
        }

        public static string Address(HttpListener listener)
        {
            return listener.Prefixes.First();
        }

        private static void Refuse(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                context.Request.InputStream.CopyTo(Stream.Null);
                Refused++;
                byte[] reply = Encoding.UTF8.GetBytes("01 Refused: this stand-in activation service accepts no licence.");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
                Console.Error.WriteLine("Activation stand-in: refused a request.");
            }
        }
    }
}
