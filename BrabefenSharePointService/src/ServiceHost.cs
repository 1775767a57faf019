using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Microsoft.SharePoint.StandIn;

namespace Brabefen.SharePoint.Service
{
  /// <summary>The service's host: registers MLSharePointService on a TCP remoting channel and runs until stopped.</summary>
  public static class ServiceHost
  {
    private static TcpChannel s_channel;

    /// <summary>Usage: BrabefenSharePointService.exe [data folder]; the port and, without an argument, the data folder come from the config.</summary>
    public static int Main(string[] args)
    {
      int port;
      if (!int.TryParse(ConfigurationManager.AppSettings[MLSharePointServiceProxy.PortSetting], out port))
      {
        port = MLSharePointServiceProxy.DefaultPort;
      }
      string dataFolder = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["DataFolder"];
      try
      {
        Start(port, dataFolder);
      }
      catch (Exception e)
      {
        Console.Error.WriteLine("Brabefen SharePoint Extensions Service could not start: " + e.Message);
        return 1;
      }
      Console.WriteLine("Brabefen SharePoint Extensions Service: tcp://{0}:{1}/{2}, data folder {3}. Enter or Ctrl+C stops it.",
        System.Net.Dns.GetHostName(), port, MLSharePointServiceProxy.ObjectUri, ContentStore.DataFolder);
      if (Console.ReadLine() == null)
      {
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
      }
      Stop();
      return 0;
    }

    /// <summary>Opens the content store (with a sample site collection when it is empty) and starts listening.</summary>
    public static void Start(int port, string dataFolder)
    {
      if (!string.IsNullOrEmpty(dataFolder))
      {
        ContentStore.DataFolder = dataFolder;
      }
      ContentStore.EnsureSample(null);
      IDictionary properties = new Hashtable();
      properties["name"] = "MLSharePointService";
      properties["port"] = port;
      s_channel = new TcpChannel(properties, null, new BinaryServerFormatterSinkProvider());
      ChannelServices.RegisterChannel(s_channel, false);
      RemotingConfiguration.RegisterWellKnownServiceType(typeof(MLSharePointService), MLSharePointServiceProxy.ObjectUri, WellKnownObjectMode.SingleCall);
    }

    public static void Stop()
    {
      if (s_channel != null)
      {
        s_channel.StopListening(null);
        ChannelServices.UnregisterChannel(s_channel);
        s_channel = null;
      }
    }
  }
}
