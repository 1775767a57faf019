// STAND-IN: the licence server that MLLicenseProvider asks about a key. The real one cannot be had
// here; this one refuses every key, always.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Brabefen.Stubs
{
    /// <summary>
    /// Listens on http://127.0.0.1:&lt;port&gt;/ and answers every licence check (a POST whose body
    /// is the key) with "REFUSED".
    /// </summary>
    public class LicenseServer
    {
        private readonly HttpListener m_listener = new HttpListener();

        public LicenseServer(int iPort)
        {
            m_listener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
        }

        public void Start()
        {
            m_listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    Console.WriteLine("License check refused for key \"" + reader.ReadToEnd() + "\"");
                byte[] abReply = Encoding.UTF8.GetBytes("REFUSED");
                context.Response.ContentType = "text/plain";
                context.Response.ContentLength64 = abReply.Length;
                context.Response.OutputStream.Write(abReply, 0, abReply.Length);
                context.Response.Close();
            }
        }

        /// <summary>LicenseServer.exe &lt;port&gt;</summary>
        public static int Main(string[] args)
        {
            int iPort;
            if (args.Length != 1 || !int.TryParse(args[0], out iPort))
            {
                Console.Error.WriteLine("usage: LicenseServer.exe <port>");
                return 1;
            }
            new LicenseServer(iPort).Start();
            Console.WriteLine("License server stand-in on http://127.0.0.1:" + iPort + "/ (refuses every key). Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
