/*
 * Pastes users, permissions and audiences between sites, and checks the fallbacks taken when the
 * extensions service cannot be reached. SourceWithCarol builds the common source site: one extra
 * user with a role on the top web and a place in the members group. Each test builds an operation
 * and runs it through CopyRun.Run, or calls a single step directly. It then checks the target
 * through a fresh Store.SPSite or its XML, along with the success and failure counts kept by the
 * action. WithoutService changes the program's service port in its configuration for the time of
 * one call and then puts it back.
 */
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Brabefen.SharePoint;
using Brabefen.SharePoint.Service;
using Brabefen.Tests.ClientModel;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Microsoft.Office.Server;
using Microsoft.Office.Server.Audience;
using Microsoft.SharePoint.StandIn;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Jobs
{
  /// <summary>Paste users, permissions and audiences, run behind the licence check, and their error paths.</summary>
  [Collection("SharePoint stand-in")]
  public class PastePeopleTests
  {
    public PastePeopleTests(ServiceHostFixture host)
    {
    }

    /// <summary>A source site with Carol, who has Contribute on its top web and is in its members group.</summary>
    private static SPSite SourceWithCarol(out Store.SPSite store)
    {
      // The STS#1 template is expected to provide the "Job Members" group; the Single call below
      // throws if that group is missing or appears twice.
      CopyRun.NewSite("STS#1", out store);
      store.RootWeb.SiteUsers.Add("DOMAIN\\carol", "carol@example.com", "Carol Cook", "");
      store = new Store.SPSite(store.Url);
      // The role assignment and group membership are written straight into the web's and the
      // site's XML, then stored by one Save call.
      store.RootWeb.Node.Add(new XElement("RoleAssignment", new XAttribute("Member", "DOMAIN\\carol"), new XAttribute("Role", "Contribute")));
      store.Doc.Root.Elements("Group").Single(g => (string)g.Attribute("Name") == "Job Members").Add(new XElement("Member", new XAttribute("Login", "DOMAIN\\carol")));
      ContentStore.Save(store.Doc);
      // The program's view is connected only after the Save, so it reads the seeded user, role and
      // group.
      return CopyRun.Connect(store.ServerRelativeUrl);
    }

    [Fact]
    public void Paste_users_adds_the_users_with_their_roles_and_groups()
    {
      Store.SPSite sourceStore, targetStore;
      SPSite source = SourceWithCarol(out sourceStore);
      SPSite target = CopyRun.NewSite("STS#1", out targetStore);
      SPCopyUsersOperation operation = new SPCopyUsersOperation();
      // Every user of the source is queued by login, not only the seeded one.
      foreach (SPUser user in source.Users)
        operation.UserLoginNames.Add(user.LoginName);
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      operation.CopyListSettings.IncludeItems = false;
      // Confirmed in its dialog, as pasting does: whoever hears of the change finds the operation configured.
      bool bConfiguredWhenChanged = false;
      // The handler records IsConfigured at the moment the change is announced, so the check below
      // fails if the event fires before the configured state is set.
      operation.ObjectChanged += () => bConfiguredWhenChanged = operation.IsConfigured;
      Assert.True(PasteItemsTests.Accept(operation.Configure));
      Assert.True(bConfiguredWhenChanged);

      SPCopyList action = CopyRun.Run(operation, "CopyUsers", source, target);

      Store.SPSite copied = new Store.SPSite(targetStore.Url);
      Store.SPUser carol = copied.RootWeb.SiteUsers["DOMAIN\\carol"];
      Assert.Equal("Carol Cook", carol.Name);
      Assert.Equal("carol@example.com", carol.Email);
      // Role and group membership are checked in the target's XML, since the copy has to recreate
      // both and not only the user entry.
      Assert.Contains(copied.RootWeb.Node.Elements("RoleAssignment"), r => (string)r.Attribute("Member") == "DOMAIN\\carol" && (string)r.Attribute("Role") == "Contribute");
      Assert.Contains(copied.Doc.Root.Elements("Group").Single(g => (string)g.Attribute("Name") == "Job Members").Elements("Member"), m => (string)m.Attribute("Login") == "DOMAIN\\carol");
      // A user that was added but whose role or group failed would show up as a failure here.
      Assert.Equal(0, CopyRun.Field<int>(action, "m_iFailures"));
    }

    [Fact]
    public void Paste_permissions_breaks_inheritance_and_gives_the_sources_roles()
    {
      Store.SPSite sourceStore, targetStore;
      SPSite source = SourceWithCarol(out sourceStore);
      SPSite target = CopyRun.NewSite("STS#1", out targetStore);
      ContentStore.AddWeb(targetStore.RootWeb.Node, targetStore.ServerRelativeUrl + "/team", "Team", "STS#1", 1033);
      ContentStore.Save(targetStore.Doc);
      SPWeb team = CopyRun.Connect(targetStore.ServerRelativeUrl).SubWebs["team"];
      SPCopyRoleMembershipOperation operation = new SPCopyRoleMembershipOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = team.Location;
      // The party mapping is built from the source and stored in the operation's field, as the
      // operation's dialog would leave it.
      SPPartyMappingCollection mapping = new SPPartyMappingCollection(source, team);
      mapping.BuildMappingFromSource();
      CopyRun.Set(operation, "m_mappingDictionary", mapping);

      SPCopyList action = CopyRun.Run(operation, "CopyRoleMembership", source, team, operation);

      // UniquePerms being true on the sub web shows that its inheritance was broken before the
      // source's roles were written.
      XElement copied = new Store.SPSite(targetStore.Url + "/team").OpenWeb().Node;
      Assert.True((bool)copied.Attribute("UniquePerms"));
      // Both sides are sorted, so the check does not depend on the order in which assignments are
      // written. The list holds the seeded user's Contribute role together with the assignments
      // that the source template brings.
      Assert.Equal(new[] { "DOMAIN\\alice:Full Control", "DOMAIN\\carol:Contribute", "Job Members:Contribute", "Job Owners:Full Control", "Job Visitors:Read" },
        copied.Elements("RoleAssignment").Select(r => (string)r.Attribute("Member") + ":" + (string)r.Attribute("Role")).OrderBy(r => r));
      Assert.Equal(0, CopyRun.Field<int>(action, "m_iFailures"));
    }

    [Fact]
    public void Paste_audiences_writes_each_source_audience_with_its_rules_to_the_target_server()
    {
      Store.SPSite store;
      CopyRun.NewSite("STS#1", out store);
      // The name carries the site's URL so it differs from audiences that other tests create on
      // the same server.
      string name = "Engineers " + store.ServerRelativeUrl;
      Audience engineers = new AudienceManager(ServerContext.GetContext(store)).Audiences.Create(name, "All engineers");
      engineers.AudienceRules = new ArrayList { new AudienceRuleComponent { LeftContent = "Department", Operator = "=", RightContent = "Engineering" } };
      engineers.Commit();
      // The count covers every audience on the server, and the copy is expected to count exactly
      // that many successes.
      int count = new AudienceManager(ServerContext.GetContext(store)).Audiences.Cast<Audience>().Count();
      // Source and target are the same server with the same credentials, so the copy writes each
      // audience back onto the server it came from, and the audience is read back there by name.
      SPServer source = new SPServer(new SiteContext(StandInServer.Url, new NetworkCredential("alice", "secret", "DOMAIN")));
      SPServer target = new SPServer(new SiteContext(StandInServer.Url, new NetworkCredential("alice", "secret", "DOMAIN")));
      SPCopyAudiencesOperation operation = new SPCopyAudiencesOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;

      SPCopyList action = CopyRun.Run(operation, "CopyAudiences", source, target);

      Audience copied = new AudienceManager(ServerContext.GetContext(store)).GetAudience(name);
      Assert.Equal("All engineers", copied.AudienceDescription);
      // The rule comes back as left, operator and right joined by spaces: "Department =
      // Engineering".
      Assert.Equal("Department = Engineering", string.Join(";", copied.AudienceRules.Cast<AudienceRuleComponent>().Select(r => r.LeftContent + " " + r.Operator + " " + r.RightContent)));
      Assert.Equal(count, CopyRun.Field<int>(action, "m_iSuccesses"));
      Assert.Equal(0, CopyRun.Field<int>(action, "m_iFailures"));
    }

    /// <summary>Runs the code with the program's extensions service port set to one where no service listens.</summary>
    private static void WithoutService(System.Action code)
    {
      // The executable's own configuration is opened, and the setting under the proxy's port key
      // is changed in it.
      Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      KeyValueConfigurationElement setting = config.AppSettings.Settings[MLSharePointServiceProxy.PortSetting];
      string port = setting.Value;
      // FreePort gives a port on which nothing listens, so any call to the service fails to
      // connect.
      setting.Value = StandInServer.FreePort().ToString();
      // Saving with Modified writes only the changed setting back to the file.
      config.Save(ConfigurationSaveMode.Modified);
      try
      {
        code();
      }
      finally
      {
        // The finally block puts the old port back and saves it even if code throws, so later
        // tests reach the service again.
        setting.Value = port;
        config.Save(ConfigurationSaveMode.Modified);
      }
    }

    [Fact]
    public void Paste_users_of_a_user_the_targets_domain_lookup_cannot_find_adds_the_login_without_name_or_email()
    {
      Store.SPSite sourceStore, targetStore;
      SPSite source = SourceWithCarol(out sourceStore);
      SPSite target = CopyRun.NewSite("STS#1", out targetStore);
      SPCopyUsersOperation operation = new SPCopyUsersOperation();
      operation.UserLoginNames.Add("DOMAIN\\carol");
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      // The action is built by hand and its current operation set directly, so CopyUsers can be
      // called on its own without the whole run.
      SPCopyList action = new SPCopyList();
      action.CopyOperations.Add(operation);
      Assert.True(action.Initialize());
      CopyRun.Set(action, "m_currentOperation", operation);

      // The source's service is not found, so the target's service adds the user by its login, looking it up in
      // the domain (which finds no one here, see README).
      WithoutService(() => source.CheckSPExtensionsService());
      Assert.True(target.CheckSPExtensionsService());
      CopyRun.Call(action, "CopyUsers", source, target);

      Store.SPUser carol = new Store.SPSite(targetStore.Url).RootWeb.SiteUsers["DOMAIN\\carol"];
      // The domain lookup found no one, so the user is stored with its login as its name and an
      // empty email, and still counts as one success.
      Assert.Equal("DOMAIN\\carol", carol.Name);
      Assert.Equal("", carol.Email);
      Assert.Equal(1, CopyRun.Field<int>(action, "m_iSuccesses"));
    }

    [Fact]
    public void Paste_permissions_without_the_service_on_the_target_goes_on_through_the_web_services()
    {
      Store.SPSite sourceStore, targetStore;
      SPSite source = SourceWithCarol(out sourceStore);
      SPSite target = CopyRun.NewSite("STS#0", out targetStore);
      SPCopyRoleMembershipOperation operation = new SPCopyRoleMembershipOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      SPPartyMappingCollection mapping = new SPPartyMappingCollection(source, target);
      mapping.BuildMappingFromSource();
      CopyRun.Set(operation, "m_mappingDictionary", mapping);

      SPCopyList action = null;
      // The whole run happens with the unused port, so the target's service check fails during the
      // run.
      WithoutService(() => action = CopyRun.Run(operation, "CopyRoleMembership", source, target, operation));

      // The target records the service as not running, yet the role assignment is present and no
      // failure was counted, so the copy took another route.
      Assert.False(target.SPExtensionsServiceRunning);
      Assert.Contains(new Store.SPSite(targetStore.Url).RootWeb.Node.Elements("RoleAssignment"), r => (string)r.Attribute("Member") == "DOMAIN\\carol" && (string)r.Attribute("Role") == "Contribute");
      Assert.Equal(0, CopyRun.Field<int>(action, "m_iFailures"));
    }
  }
}
