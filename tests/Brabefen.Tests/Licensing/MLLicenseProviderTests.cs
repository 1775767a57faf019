/*
 * Checks that the license provider reports no valid license for a stored key when the license
 * server named in its configuration refuses it. The test starts a LicenseServer stub on a free
 * loopback port, writes a configuration file that names that port, and stores a key file. It then
 * runs CheckLicence in a fresh AppDomain that loads that configuration. CheckLicence records what
 * it reads as domain data, which the test reads back and asserts on. The finally block unloads the
 * domain, stops the server and restores the key file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Brabefen.Licensing;
using Xunit;

namespace Brabefen.Tests.Licensing
{
    public class MLLicenseProviderTests
    {
        [Fact]
        public void Validate_RefusesAStoredKeyThatTheServerRefuses()
        {
            // Binding to port 0 makes the OS pick a free loopback port; the listener is stopped at
            // once so the stub server can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int iPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Brabefen.Stubs.LicenseServer server = new Brabefen.Stubs.LicenseServer(iPort);
            server.Start();

            // The program's configuration names the server; a domain of its own reads this one.
            string sConfig = Path.GetTempFileName();
            File.WriteAllText(sConfig, "<configuration><appSettings><add key=\"LicenseServerUrl\" value=\"http://127.0.0.1:" + iPort + "/\" /></appSettings></configuration>");
            string sKeyFile = ApplicationData.Path + "License.key";
            // Any key already stored is kept so the finally block can put it back; null marks that
            // there was none, and the file is then deleted instead.
            string sOldKey = File.Exists(sKeyFile) ? File.ReadAllText(sKeyFile) : null;
            File.WriteAllText(sKeyFile, "0000-1111-2222-3333");
            // The configuration file is fixed per AppDomain, so a new domain with
            // ConfigurationFile set is how ConfigurationManager in it comes to read sConfig.
            AppDomain domain = AppDomain.CreateDomain("licence", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = sConfig });
            try
            {
                // DoCallBack runs the static CheckLicence inside the new domain; its results come
                // back only as domain data read through GetData.
                domain.DoCallBack(CheckLicence);

                Assert.Equal(false, domain.GetData("Validate"));
                Assert.Equal("Unlicensed", domain.GetData("LicenseType"));
                Assert.Equal("0000-1111-2222-3333", domain.GetData("LicenseKey"));
                // Configured being true shows the domain really read sConfig, so the refusal
                // asserted above is not explained by a missing server URL.
                Assert.Equal(true, domain.GetData("Configured"));
            }
            finally
            {
                // Cleanup runs whether or not an assertion failed, so the key file and the server
                // port are left as they were before the test.
                AppDomain.Unload(domain);
                server.Stop();
                File.Delete(sConfig);
                if (sOldKey == null) File.Delete(sKeyFile); else File.WriteAllText(sKeyFile, sOldKey);
            }
        }

        /// <summary>
        /// Runs inside the licence domain, where the provider's static state is separate from the
        /// test domain's, so each value is stored with SetData for the caller to read.
        /// </summary>
        private static void CheckLicence()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData("Validate", MLLicenseProvider.Validate());
            domain.SetData("LicenseType", MLLicenseProvider.LicenseType);
            domain.SetData("LicenseKey", MLLicenseProvider.GetLicense().LicenseKey);
            domain.SetData("Configured", System.Configuration.ConfigurationManager.AppSettings["LicenseServerUrl"] != null);
        }
    }
}
