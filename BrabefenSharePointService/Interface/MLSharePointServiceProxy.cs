// How the program reaches the extensions service: .NET Remoting over TCP to tcp://<machine>:<port>/MLSharePointService.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Brabefen.SharePoint.Service
{
  public static class MLSharePointServiceProxy
  {
    /// <summary>The appSettings key of the service's TCP port, in the program's and in the service host's config.</summary>
    public const string PortSetting = "MLSharePointServicePort";
    public const int DefaultPort = 9731;
    public const string ObjectUri = "MLSharePointService";

    private static readonly Dictionary<string, IMLSharePointService> s_services = new Dictionary<string, IMLSharePointService>(StringComparer.OrdinalIgnoreCase);
    private static TcpClientChannel s_channel;

    /// <summary>The port from the appSettings of the program's config file (read afresh), else the default.</summary>
    public static int Port
    {
      get
      {
        KeyValueConfigurationElement setting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[PortSetting];
        int port;
        return setting != null && int.TryParse(setting.Value, out port) ? port : DefaultPort;
      }
    }

    /// <summary>The service on that machine (one proxy per machine and port). Calls go to the remote service;
    /// GetServiceVersion() answers "Unknown" when the service cannot be reached.</summary>
    public static IMLSharePointService GetService(string machine)
    {
      string url = "tcp://" + machine + ":" + Port + "/" + ObjectUri;
      lock (s_services)
      {
        if (s_channel == null)
        {
          s_channel = new TcpClientChannel("MLSharePointServiceProxy", null);
          ChannelServices.RegisterChannel(s_channel, false);
        }
        IMLSharePointService service;
        if (!s_services.TryGetValue(url, out service))
        {
          IMLSharePointService remote = (IMLSharePointService)Activator.GetObject(typeof(IMLSharePointService), url);
          service = (IMLSharePointService)new ServiceProxy(remote).GetTransparentProxy();
          s_services[url] = service;
        }
        return service;
      }
    }

    /// <summary>Forwards each call to the remote object; a GetServiceVersion() that fails answers "Unknown".</summary>
    private class ServiceProxy : RealProxy
    {
      private readonly IMLSharePointService m_remote;

      public ServiceProxy(IMLSharePointService remote) : base(typeof(IMLSharePointService))
      {
        m_remote = remote;
      }

      public override IMessage Invoke(IMessage msg)
      {
        IMethodCallMessage call = (IMethodCallMessage)msg;
        object[] args = call.Args;
        try
        {
          object result = call.MethodBase.Invoke(m_remote, args);
          return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }
        catch (TargetInvocationException e)
        {
          if (call.MethodName == "GetServiceVersion")
          {
            return new ReturnMessage("Unknown", null, 0, call.LogicalCallContext, call);
          }
          return new ReturnMessage(e.InnerException, call);
        }
      }
    }
  }
}
