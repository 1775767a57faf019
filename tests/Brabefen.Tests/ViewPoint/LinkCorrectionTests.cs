/*
 * Sets up SPCopyList through reflection, with no server. It stores a copy operation in its private
 * current-operation field, runs its private link-correction setup, then calls the private
 * CorrectUrl on pairs of input and expected URL. The operation copies the Links list of /sites/a
 * into /sites/b.
 */
using System.Reflection;
using System.Xml;
using Brabefen.SharePoint;
using Brabefen.ViewPoint.Actions;
using Xunit;

namespace Brabefen.Tests.ViewPoint
{
  /// <summary>The copy's link correction, set up for an operation as RunBatch sets it up (no server needed).</summary>
  public class LinkCorrectionTests
  {
    /// <summary>
    /// Builds the location from XML with a URL and, only when list is not null, a List attribute.
    /// </summary>
    private static SPLocation Location(string url, string list)
    {
      XmlElement element = new XmlDocument().CreateElement("SPLocation");
      element.SetAttribute("URL", url);
      if (list != null)
      {
        element.SetAttribute("List", list);
      }
      SPLocation location = new SPLocation();
      location.FromXml(element);
      return location;
    }

    [Fact]
    public void Links_into_the_source_point_into_the_target_and_links_elsewhere_stay()
    {
      SPCopyListOperation operation = new SPCopyListOperation();
      operation.SourceNode = Location("http://portal/sites/a/Lists/Links", "Lists/Links");
      operation.DestinationContainer = Location("http://portal/sites/b", null);
      SPCopyList copy = new SPCopyList();
      BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
      // The operation is stored before InitializeLinkCorrection runs.
      typeof(SPCopyList).GetField("m_currentOperation", flags).SetValue(copy, operation);
      typeof(SPCopyList).GetMethod("InitializeLinkCorrection", flags).Invoke(copy, null);
      SPWeb sourceWeb = new SPSite(new SiteContext("http://portal/sites/a/news", null));
      SPWeb targetWeb = new SPSite(new SiteContext("http://portal/sites/b/news", null));
      MethodInfo correctUrl = typeof(SPCopyList).GetMethod("CorrectUrl", flags);

      // Links under /sites/a, absolute or server-relative, move to /sites/b. A capitalised host
      // still matches and comes back lower-case with its fragment kept. LinksOld shares a prefix
      // with Links but stays. Another host is left alone.
      string[][] cases =
      {
        new[] { "http://portal/sites/a/Lists/Links/DispForm.aspx?ID=2", "http://portal/sites/b/Lists/Links/DispForm.aspx?ID=2" },
        new[] { "/sites/a/Lists/Links/AllItems.aspx", "/sites/b/Lists/Links/AllItems.aspx" },
        new[] { "http://PORTAL/sites/a/news/default.aspx#top", "http://portal/sites/b/news/default.aspx#top" },
        new[] { "/sites/a/Lists/LinksOld/AllItems.aspx", "/sites/a/Lists/LinksOld/AllItems.aspx" },
        new[] { "http://www.example.com/sites/a/Lists/Links", "http://www.example.com/sites/a/Lists/Links" },
      };
      foreach (string[] link in cases)
      {
        Assert.Equal(link[1], correctUrl.Invoke(copy, new object[] { link[0], sourceWeb, targetWeb }));
      }
    }
  }
}
