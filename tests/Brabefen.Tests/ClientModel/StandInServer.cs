using System.Net;
using System.Net.Sockets;

namespace Brabefen.Tests.ClientModel
{
  /// <summary>The stand-in SharePoint server that the client model tests share, started once on a free loopback port.</summary>
  internal static class StandInServer
  {
    private static readonly object s_sync = new object();
    private static SharePointServer.Server s_server;

    /// <summary>The server's address, "http://127.0.0.1:&lt;port&gt;".</summary>
    internal static string Url
    {
      get
      {
        lock (s_sync)
        {
          if (s_server == null)
          {
            s_server = new SharePointServer.Server(FreePort());
            s_server.Start();
          }
          return "http://127.0.0.1:" + s_server.Port;
        }
      }
    }

    internal static int FreePort()
    {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }
  }
}
