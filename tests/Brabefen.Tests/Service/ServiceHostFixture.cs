/*
 * Starts the service host once for all test classes of the collection defined below. It points
 * ContentStore at a new temporary folder and creates a sample site collection there. It then picks
 * a free loopback port, writes that port to this process's configuration under the proxy's
 * PortSetting, and starts ServiceHost on that port. Dispose stops the host and deletes the folder.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Brabefen.SharePoint.Service;
using Microsoft.SharePoint.StandIn;
using Xunit;

namespace Brabefen.Tests.Service
{
  /// <summary>The service host, started in-process on a free loopback port over a temporary data folder
  /// that holds the stand-in's sample site collection; the port goes into this process's config.</summary>
  public sealed class ServiceHostFixture : IDisposable
  {
    public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "brabefen-sp-" + Guid.NewGuid().ToString("N"));
    public readonly string SiteUrl;

    public ServiceHostFixture()
    {
      // DataFolder must be set before EnsureSample so that the sample site is written in this
      // run's folder; SiteUrl is the URL that EnsureSample answers.
      ContentStore.DataFolder = DataFolder;
      SiteUrl = ContentStore.EnsureSample("http://localhost/");
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();

      Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      // Removing first keeps a value saved by an earlier run from clashing with the new port;
      // RefreshSection drops the cached appSettings, so later reads in this process see the saved
      // port.
      config.AppSettings.Settings.Remove(MLSharePointServiceProxy.PortSetting);
      config.AppSettings.Settings.Add(MLSharePointServiceProxy.PortSetting, port.ToString());
      config.Save(ConfigurationSaveMode.Modified);
      ConfigurationManager.RefreshSection("appSettings");

      ServiceHost.Start(port, DataFolder);
    }

    public void Dispose()
    {
      ServiceHost.Stop();
      Directory.Delete(DataFolder, true);
    }
  }

  /// <summary>
  /// xUnit builds one ServiceHostFixture for every class marked with this collection name, and does
  /// not run those classes in parallel with each other.
  /// </summary>
  [CollectionDefinition("SharePoint stand-in")]
  public class SharePointStandInCollection : ICollectionFixture<ServiceHostFixture>
  {
  }
}
