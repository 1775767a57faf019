// Stand-in for a SharePoint 2007 server: the program that starts it.
// Usage: SharePointServer.exe <port> <data folder>
using System;
using System.Threading;
using Microsoft.SharePoint.StandIn;

namespace SharePointServer
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      int port;
      if (args.Length < 2 || !int.TryParse(args[0], out port))
      {
        Console.Error.WriteLine("Usage: SharePointServer.exe <port> <data folder>");
        return 1;
      }
      ContentStore.DataFolder = args[1];
      string sample = ContentStore.EnsureSample("http://127.0.0.1:" + port + "/");
      using (Server server = new Server(port))
      {
        server.Start();
        Console.WriteLine("SharePoint stand-in listening on http://127.0.0.1:" + port + "/ over " + args[1] + (sample == null ? "" : " (sample site created at " + sample + ")"));
        new ManualResetEvent(false).WaitOne();
      }
      return 0;
    }
  }
}
