/*
 * Runs the service's Windows-domain user lookups against slapd. DirectoryServerFixture writes a
 * small schema, a slapd configuration and an LDIF file with two users into a temporary folder. It
 * loads them with slapadd, starts slapd on a free loopback port and waits until slapd accepts
 * connections. Its Domain value is what the tests pass as the login domain. DirectoryTests then
 * calls the service through the proxy to the host that ServiceHostFixture started, and checks what
 * the lookup found, both in the service's answer and in the users of a created site.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Brabefen.SharePoint.Service;
using Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Service
{
  /// <summary>A directory server for the Windows-domain lookups: Debian's slapd, started on a free loopback port
  /// over a temporary folder, with the Active Directory attributes the service's filters name and the users
  /// the tests look up. A login domain "localhost:&lt;port&gt;" makes the service's LDAP://&lt;domain&gt; reach it.</summary>
  public sealed class DirectoryServerFixture : IDisposable
  {
    /// <summary>
    /// Adds the two attribute types and the user object class that the User entries need, since
    /// core.schema alone lacks them; user requires sAMAccountName and allows cn, objectCategory,
    /// name and mail.
    /// </summary>
    private const string Schema =
      "attributetype ( 1.2.840.113556.1.4.221 NAME 'sAMAccountName' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )\n" +
      "attributetype ( 1.2.840.113556.1.4.782 NAME 'objectCategory' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )\n" +
      "objectclass ( 1.2.840.113556.1.5.9 NAME 'user' SUP top STRUCTURAL MUST sAMAccountName MAY ( cn $ objectCategory $ name $ mail ) )\n";

    private const string Suffix = "dc=brabefen,dc=test";

    /// <summary>
    /// A GUID-named folder keeps separate runs from sharing a database; Dispose deletes it with
    /// everything in it.
    /// </summary>
    private readonly string m_folder = Path.Combine(Path.GetTempPath(), "brabefen-ldap-" + Guid.NewGuid().ToString("N"));
    private readonly Process m_slapd;
    public readonly string Domain;

    public DirectoryServerFixture()
    {
      Directory.CreateDirectory(Path.Combine(m_folder, "db"));
      File.WriteAllText(Path.Combine(m_folder, "ad.schema"), Schema);
      File.WriteAllText(Path.Combine(m_folder, "slapd.conf"),
        "include /etc/ldap/schema/core.schema\ninclude " + Path.Combine(m_folder, "ad.schema") + "\n" +
        "defaultsearchbase " + Suffix + "\ndatabase ldif\nsuffix " + Suffix + "\ndirectory " + Path.Combine(m_folder, "db") + "\n");
      File.WriteAllText(Path.Combine(m_folder, "users.ldif"),
        "dn: " + Suffix + "\nobjectClass: dcObject\nobjectClass: organization\ndc: brabefen\no: Brabefen\n\n" +
        User("alice", "Alice Smith") + User("bob", "Bob Jones"));
      // slapadd fills the ldif database offline before slapd starts, reading slapd.conf and
      // users.ldif from the working folder that Run sets.
      Process load = Run("/usr/sbin/slapadd", "-f slapd.conf -l users.ldif");
      // Standard error is read to its end before waiting, so a process that writes a lot there
      // cannot block on a full pipe while WaitForExit waits on it.
      string loadErrors = load.StandardError.ReadToEnd();
      load.WaitForExit();
      if (load.ExitCode != 0) { throw new InvalidOperationException("slapadd failed: " + loadErrors); }

      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      Domain = "localhost:" + port;
      m_slapd = Run("/usr/sbin/slapd", "-d 0 -h ldap://" + Domain + "/ -f slapd.conf");
      // Polls until slapd accepts a TCP connection: attempts 0 to 100, with 100 ms sleeps between
      // them, give it about ten seconds, and the loop gives up early once slapd has exited.
      for (int i = 0; ; i++)
      {
        try
        {
          using (new TcpClient("localhost", port)) { }
          break;
        }
        catch (SocketException)
        {
          // Dispose is called before throwing because a constructor that throws hands xUnit no
          // fixture to dispose, so the slapd process and the folder would otherwise remain.
          if (i == 100 || m_slapd.HasExited) { Dispose(); throw new InvalidOperationException("slapd did not start: " + m_slapd.StandardError.ReadToEnd()); }
          Thread.Sleep(100);
        }
      }
    }

    private static string User(string login, string name)
    {
      return "dn: cn=" + login + "," + Suffix + "\nobjectClass: user\ncn: " + login + "\nsAMAccountName: " + login +
        "\nobjectCategory: person\nname: " + name + "\nmail: " + login + "@brabefen.test\n\n";
    }

    private Process Run(string program, string arguments)
    {
      // UseShellExecute must be false for standard error to be redirected; the working folder lets
      // the relative file names in the arguments resolve.
      ProcessStartInfo start = new ProcessStartInfo(program, arguments) { WorkingDirectory = m_folder, UseShellExecute = false, RedirectStandardError = true };
      return Process.Start(start);
    }

    public void Dispose()
    {
      // slapd may already have exited, in which case Kill is skipped; waiting for the exit before
      // deleting lets the process release the folder's files.
      if (!m_slapd.HasExited) { m_slapd.Kill(); }
      m_slapd.WaitForExit();
      Directory.Delete(m_folder, true);
    }
  }

  /// <summary>The calls that look users up in a Windows domain, through MLSharePointServiceProxy against slapd.</summary>
  [Collection("SharePoint stand-in")]
  public class DirectoryTests : IClassFixture<DirectoryServerFixture>
  {
    private readonly ServiceHostFixture m_host;
    private readonly string m_domain;
    /// <summary>
    /// Collection fixtures are built before any test class instance, so the host from
    /// ServiceHostFixture is already running when this proxy is created.
    /// </summary>
    private readonly IMLSharePointService m_service = MLSharePointServiceProxy.GetService("127.0.0.1");

    public DirectoryTests(ServiceHostFixture host, DirectoryServerFixture directory)
    {
      m_host = host;
      m_domain = directory.Domain;
    }

    [Fact]
    public void ValidateUserInfo_finds_a_domain_user_and_a_user_the_domain_lacks_ends_in_WinNT()
    {
      XmlDocument validation = new XmlDocument();
      validation.LoadXml(m_service.ValidateUserInfo(m_domain + "\\alice", false));
      Assert.Equal("True", validation.DocumentElement.GetAttribute("IsValid"));
      Assert.Equal("Alice Smith", validation.DocumentElement.GetAttribute("FullName"));

      // zoe has no entry in users.ldif; the assertion expects the lookup to fail with a message
      // about a URL scheme other than ldap.
      Exception missing = Assert.ThrowsAny<Exception>(() => m_service.ValidateUserInfo(m_domain + "\\zoe", false));
      Assert.Contains("URL scheme is not ldap", missing.Message);
    }

    [Fact]
    public void CreateSiteCollection_takes_the_owners_from_the_domain_by_login_or_full_name()
    {
      // Validate="true" makes the owners come from the directory: the secondary is given by its
      // full name, yet it is expected to be stored under its login bob, with the directory's name
      // and mail.
      string users = "<Users Validate=\"true\"><User Type=\"Primary\" Domain=\"" + m_domain + "\" LoginName=\"alice\" />" +
        "<User Type=\"Secondary\" Domain=\"" + m_domain + "\" LoginName=\"Bob Jones\" /></Users>";
      Assert.Equal("Success", m_service.CreateSiteCollection("/sites/directory", "Directory", "", "SharePoint - 80", "1033", "STS#0", users));

      SPUserCollection siteUsers = new SPSite("http://localhost/sites/directory").RootWeb.SiteUsers;
      SPUser primary = siteUsers[m_domain + "\\alice"];
      Assert.Equal("Alice Smith", primary.Name);
      Assert.Equal("alice@brabefen.test", primary.Email);
      SPUser secondary = siteUsers[m_domain + "\\bob"];
      Assert.Equal("Bob Jones", secondary.Name);
      Assert.Equal("bob@brabefen.test", secondary.Email);
      Assert.True(secondary.IsSiteAdmin);
    }
  }
}
