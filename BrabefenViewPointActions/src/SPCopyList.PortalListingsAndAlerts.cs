/*
 * Migrates portal listings, multipage tabs and alerts from a source web to a target web as part of
 * the list copy action. For targets whose SharePoint version string starts with "12",
 * CopyPortalListing gathers the source's area listings and writes them as links into one Summary
 * Link web part on the target's web part page. Along the way it can copy each text listing's HTML
 * into a library created on first use, through AddPortalListingContentToLibrary. For other targets
 * it recreates the listings through the target's area service.
 * ConvertMultipageTabsToNavigationItems, gated by ShouldConvertMultipageTabsToNavigationItems,
 * copies the source pages folder into a new library and adds each page to the top navigation bar,
 * while CopyAlerts walks lists and, optionally, subwebs matched by name.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Brabefen.Actions;
using Brabefen.DataStructures.Generic;
using Brabefen.Licensing;
using Brabefen.Permissions;
using Brabefen.SharePoint;
using Brabefen.SharePoint.ControlHelpers;
using Brabefen.SharePoint.ControlHelpers.ManagementGroup;
using Brabefen.SharePoint.Filters;
using Brabefen.SharePoint.Migration;
using Brabefen.SharePoint.Mutators;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.RPC.WebServices.Areas;
using Brabefen.SharePoint.RPC.WebServices.Portal;
using Brabefen.SharePoint.RPC.WebServices.WebPartPages;
using Brabefen.SharePoint.Service;
using Brabefen.SharePoint.Wizards;
using Brabefen.Utilities;
using Brabefen.SharePoint.BrabefenWebServiceWraps;
using AreaService = Brabefen.SharePoint.BrabefenWebServiceWraps.AreaService;
using ListRpcWeb = Brabefen.SharePoint.RPC.Lists;

#endregion

namespace Brabefen.ViewPoint.Actions
{
    public partial class SPCopyList : ViewPointAction
    {
        #region Copy Portal Listing
        /// <summary>
        /// Returns true on every path, so failures show up only in status messages and the shared
        /// counters. Any exception inside either branch ends that branch. A single failing listing
        /// fetch therefore stops the remaining listings and counts as one failure, with no
        /// successes added.
        /// </summary>
        private bool CopyPortalListing(SPWeb sourceWeb, SPWeb targetWeb)
        {
            // Target document library for copied listing HTML. It stays null until the first
            // listing that needs it, then is reused for the rest of this call.
            SPList linkDataList = null;
            IMLSharePointService extMLService = null;
            // The extensions service on the source machine is optional. Without it, or if
            // connecting fails, extMLService stays null and no listing HTML is copied, so every
            // link keeps its original or corrected URL.
            if (sourceWeb.ParentSite.SPExtensionsServiceRunning)
            {
                try
                {
                    extMLService = MLSharePointServiceProxy.GetService(sourceWeb.SiteContext.Machine);
                }
                catch (Exception e)
                {
                    // A failed connection is only a warning and leaves the failure counters
                    // untouched.
                    FireActionStatus(0, 0, "Warning: Failed to connect to source side extensions service: " + e.Message);
                }
            }

            // The version check chooses between building a Summary Link web part on the target
            // page and recreating the listings through the target's area service.
            if (targetWeb.ParentSite.SharePointVersion.StartsWith("12"))//2007
            {
                try
                {
                    SPWebPartPage srcWebPartPage = sourceWeb.WebPartPage;
                    SPWebPartPage trgWebPartPage = targetWeb.WebPartPage;
                    // A page under change control is checked out before the part is added and
                    // published afterwards. If anything in between throws, control jumps to the
                    // catch below and Publish is not called.
                    if (targetWeb.WebPartPage.UsesChangeControl)
                    {
                        trgWebPartPage.CheckOut();
                    }
                    // Each service URL is its own web's address plus the _vti_bin path, so calls
                    // go to that particular web.
                    WebPartPagesService trgWebPartPageService = new WebPartPagesService(targetWeb.SiteContext);
                    trgWebPartPageService.Url = targetWeb.Address + "/_vti_bin/WebPartPages.asmx";

                    AreaService sourceAreaService = new AreaService(sourceWeb.SiteContext);
                    sourceAreaService.Url = sourceWeb.Address + "/_vti_bin/areaservice.asmx";

                    #region summary link webpart
                    StringBuilder sb = new StringBuilder();
                    // The writer fills sb through a StringWriter. WriteStartDocument is never
                    // called, so the result is just the element tree with no XML declaration.
                    XmlTextWriter xw = new XmlTextWriter(new StringWriter(sb));
                    xw.WriteStartElement("webParts");

                    xw.WriteStartElement("webPart");
                    // Writing xmlns as an ordinary attribute gives webPart a default namespace,
                    // which its child elements inherit.
                    xw.WriteAttributeString("xmlns", "http://schemas.microsoft.com/WebPart/v3");

                    //begin part metadata
                    xw.WriteStartElement("metaData");

                    //write part type
                    xw.WriteStartElement("type");
                    xw.WriteAttributeString("name",
                                            "Microsoft.SharePoint.Publishing.WebControls.SummaryLinkWebPart,Microsoft.SharePoint.Publishing,Version=12.0.0.0,Culture=neutral,PublicKeyToken=71e9bce111e9429c");
                    xw.WriteEndElement();

                    //write import error message
                    xw.WriteStartElement("importErrorMessage");
                    // Message shown by the import if the part type cannot be loaded.
                    xw.WriteValue("Cannot import this Portal Listing Summary Link Webpart.");
                    xw.WriteEndElement();

                    xw.WriteEndElement();
                    //end part metadata

                    //begin data
                    xw.WriteStartElement("data");

                    //begin properties
                    xw.WriteStartElement("properties");

                    xw.WriteStartElement("property");
                    xw.WriteAttributeString("name", "Title");
                    xw.WriteAttributeString("type", "string");
                    xw.WriteValue("Portal Listing");
                    xw.WriteEndElement();

                    xw.WriteStartElement("property");
                    xw.WriteAttributeString("name", "Description");
                    xw.WriteAttributeString("type", "string");
                    xw.WriteValue("Portal Listing from SPS 2003 is, recommended by MS, to be migrated to Summary Link Webpart in MOSS 2007");
                    xw.WriteEndElement();

                    //cheater way for building xml for links
                    //start Summary Link Data
                    xw.WriteStartElement("property");
                    // The SummaryLinkStore value is a markup string assembled by hand below and
                    // then passed to WriteValue, which escapes it. The property therefore holds
                    // the markup as text, not as child XML elements.
                    xw.WriteAttributeString("name", "SummaryLinkStore");
                    xw.WriteAttributeString("type", "string");
                    string summaryLinkData = "";
                    // lb and rb are concatenated with string literals, so each char becomes text;
                    // for example lb + "div" + rb yields "<div>".
                    char lb = '<';
                    char rb = '>';
                    // The _schemaversion div opened here is the outer container. It holds a _links
                    // div with one _link div per listing, then a _view div. The closing tags
                    // further down must stay balanced with these openings.
                    summaryLinkData += lb + "div title=\"_schemaversion\" id=\"_3\"" + rb;
                    summaryLinkData += lb + "div title=\"_links\"" + rb;

                    Guid[] areaListings = null;
                    try
                    {
                        // Listings are requested by the source web's GUID. The array returned here
                        // fixes the count used in the status message and in the success counters.
                        areaListings = sourceAreaService.GetAreaListings(new Guid(sourceWeb.GUID));
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                    FireActionStatus(0, 1, "Copying " + areaListings.Length + " portal listings...");
                    // Each listing becomes one _link div, added in the order the area service
                    // returned them. _order is written as "1" for every link.
                    foreach (Guid areaListing in areaListings)
                    {
                        string linkData = lb + "div title=\"_link\"" + rb;

                        //lookup data
                        AreaListingData listingData = null;
                        try
                        {
                            // listingData supplies the title, description, URL and small icon URL
                            // used in the link below.
                            listingData = sourceAreaService.GetAreaListingData(areaListing);
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        //copy listing's html content to a document library
                        string url = null;
                        // HTML is copied only for listings whose URL contains the
                        // "/txtlstvw.aspx?LstID=" fragment, and only when the extensions service
                        // is connected. All other listings are linked as they are.
                        if ((listingData.url != null)
                            && listingData.url.Contains("/txtlstvw.aspx?LstID=")
                            && (extMLService != null))
                        {
                            try
                            {
                                FireActionStatus(0, 0, "Copying listing's HTML content");
                                // The library is created only once, on the first qualifying
                                // listing.
                                if (linkDataList == null)
                                {
                                    FireActionStatus(0, 0, "Creating list to store portal listing content");
                                    string newListName = "PortalListingData";
                                    bool listNameIsValid = true;
                                    // Finds a list name not yet used on the target, comparing
                                    // case-insensitively. For example, if "PortalListingData"
                                    // exists, the candidate becomes "PortalListingData_" plus a
                                    // new GUID. If that also clashes, the text before the first
                                    // underscore is kept (GUID strings contain hyphens, not
                                    // underscores, so this is the base name), a fresh GUID is
                                    // appended, and the scan starts over.
                                    do
                                    {
                                        listNameIsValid = true;
                                        //check this list name against others, rename here if it's not unique.
                                        foreach (SPList existingList in targetWeb.Lists)
                                        {
                                            if (existingList.Name.ToLower() == newListName.ToLower())
                                            {
                                                int idxOfFirstUnderscore = newListName.IndexOf("_");
                                                if (idxOfFirstUnderscore >= 0)
                                                {
                                                    newListName = newListName.Substring(0, idxOfFirstUnderscore);
                                                }
                                                newListName += "_" + Guid.NewGuid().ToString();
                                                listNameIsValid = false;
                                                // Break leaves the foreach, and the do loop rescans
                                                // every list against the new candidate.
                                                break;
                                            }
                                        }
                                    } while (!listNameIsValid);
                                    // AddList returns the new list's XML description. A null
                                    // result and a missing ID attribute are both turned into
                                    // exceptions handled by the catch below.
                                    XmlNode list = ListRpcWeb.AddList(targetWeb.SiteContext, newListName, "A list created to hold portal listing data", new SPListTemplate(newListName, ListType.DocumentLibrary, ServerTemplate.DocumentLibrary, null));
                                    if (list == null)
                                    {
                                        throw new Exception("AddList returned null");
                                    }
                                    XmlAttribute newListId = list.Attributes["ID"];
                                    if (newListId == null)
                                    {
                                        throw new Exception("AddList failed to return the ID of the new list");
                                    }
                                    // Children are refreshed before the lookup so the new list is
                                    // present in targetWeb.Lists. The lookup uses the GUID's
                                    // string form.
                                    targetWeb.FetchChildren();
                                    Guid newGuid = new Guid(newListId.Value);
                                    linkDataList = targetWeb.Lists[newGuid.ToString()];
                                    if (linkDataList == null)
                                    {
                                        throw new Exception("Failed to locate newly created list '" + newListName + "'");
                                    }
                                }
                                // Returns the URL of the new page holding the listing's HTML, or
                                // null when that method failed and has already reported it.
                                url = AddPortalListingContentToLibrary(sourceWeb, linkDataList, areaListing, listingData, extMLService);
                            }
                            catch (Exception e)
                            {
                                // Reached when creating the library fails, since
                                // AddPortalListingContentToLibrary handles its own errors. The
                                // listing still gets a link below with its original URL.
                                // linkDataList stays null, so the next qualifying listing tries to
                                // create the library again.
                                FireActionStatus(0, 0, "Error: Failed to copy portal listing HTML content: " + e.Message);
                                ++m_iFailures;
                                ++m_iTotalFailures;
                            }
                        }

                        // Every text field is HTML-encoded before it goes into the store, so
                        // markup characters in titles or descriptions cannot break the span
                        // structure.
                        linkData += lb + "span title=\"_title\"" + rb;
                        linkData += HttpUtility.HtmlEncode(listingData.Title);
                        linkData += lb + "/span" + rb;

                        linkData += lb + "span title=\"_order\"" + rb;
                        linkData += "1";
                        linkData += lb + "/span" + rb;

                        linkData += lb + "span title=\"_begincolumn\"" + rb;
                        linkData += "False";
                        linkData += lb + "/span" + rb;

                        linkData += lb + "span title=\"_isgroupheader\"" + rb;
                        linkData += "False";
                        linkData += lb + "/span" + rb;

                        linkData += lb + "span title=\"_groupstyle\"" + rb;
                        linkData += "DefaultHeader";
                        linkData += lb + "/span" + rb;

                        linkData += lb + "span title=\"_description\"" + rb;
                        linkData += HttpUtility.HtmlEncode(listingData.Description);
                        linkData += lb + "/span" + rb;

                        // The _group span is written empty for every link.
                        linkData += lb + "span title=\"_group\"" + rb;
                        linkData += lb + "/span" + rb;

                        // The link URL is chosen in this order: the uploaded page's URL if content
                        // was copied; otherwise an absolute URL (one containing "://") rewritten
                        // by CorrectUrl against the two webs; otherwise the URL as is, for example
                        // a relative one. A null listing URL leaves _linkurl empty.
                        linkData += lb + "span title=\"_linkurl\"" + rb;
                        if (listingData.url != null)
                        {
                            string newUrl = listingData.url;
                            if (url != null)
                            {
                                newUrl = url;
                            }
                            else if (newUrl.Contains("://"))
                            {
                                newUrl = CorrectUrl(newUrl, sourceWeb, targetWeb);
                            }
                            // The URL is attribute-encoded inside href and HTML-encoded as the
                            // anchor text.
                            linkData += lb + "a href=\"" + HttpUtility.HtmlAttributeEncode(newUrl) + "\"" + rb;
                            linkData += HttpUtility.HtmlEncode(newUrl);
                            linkData += lb + "/a" + rb;
                        }
                        linkData += lb + "/span" + rb;

                        // The description doubles as the tooltip.
                        linkData += lb + "span title=\"_linktooltip\"" + rb;
                        linkData += HttpUtility.HtmlEncode(listingData.Description);
                        linkData += lb + "/span" + rb;

                        linkData += lb + "span title=\"_imageurl\"" + rb;
                        // A small icon URL, when present, is stored as an anchor in _imageurl. The
                        // alt text below is always empty.
                        if (listingData.SmallIconUrl != null)
                        {
                            linkData += lb + "a href=\"" + HttpUtility.HtmlAttributeEncode(listingData.SmallIconUrl) + "\"" + rb;
                            linkData += HttpUtility.HtmlEncode(listingData.SmallIconUrl);
                            linkData += lb + "/a" + rb;
                        }
                        linkData += lb + "/span" + rb;

                        linkData += lb + "span title=\"_imageurlalttext\"" + rb;
                        linkData += "";
                        linkData += lb + "/span" + rb;

                        linkData += lb + "span title=\"_style\"" + rb;
                        linkData += "Default";
                        linkData += lb + "/span" + rb;

                        linkData += lb + "span title=\"_openinnewwindow\"" + rb;
                        linkData += "False";
                        linkData += lb + "/span" + rb;

                        linkData += lb + "/div" + rb;

                        summaryLinkData += linkData;
                    }
                    // Closes _links. The _view div that follows sets one column with the default
                    // link and group styles.
                    summaryLinkData += lb + "/div" + rb;
                    //end Summary Link Data

                    //start view
                    summaryLinkData += lb + "div title=\"_view\"" + rb;
                    summaryLinkData += lb + "span title=\"_columns\"" + rb;
                    summaryLinkData += "1";
                    summaryLinkData += lb + "/span" + rb;

                    summaryLinkData += lb + "span title=\"_linkstyle\"" + rb;
                    summaryLinkData += "Default";
                    summaryLinkData += lb + "/span" + rb;

                    summaryLinkData += lb + "span title=\"_groupstyle\"" + rb;
                    summaryLinkData += "DefaultHeader";
                    summaryLinkData += lb + "/span" + rb;

                    summaryLinkData += lb + "/div" + rb;
                    //end view

                    summaryLinkData += lb + "/div" + rb;
                    xw.WriteValue(summaryLinkData);
                    xw.WriteEndElement();
                    //end SummaryLinkStore property

                    xw.WriteEndElement();
                    //end properties

                    xw.WriteEndElement();
                    //end data

                    xw.WriteEndElement();
                    //</webPart>

                    xw.WriteEndElement();
                    //</webParts>
                    string webPartData = sb.ToString();

                    try
                    {
                        // The part is added to the target page's URL with shared storage.
                        trgWebPartPageService.AddWebPart(trgWebPartPage.Url, webPartData,
                                                         Brabefen.SharePoint.RPC.WebServices.WebPartPages.Storage.Shared);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }

                    if (trgWebPartPage.UsesChangeControl)
                    {
                        trgWebPartPage.Publish("Checked in by SharePoint Site Migration Manager during portal listing copying");
                    }

                    #endregion

                    // Once the part is added, every listing counts as a success. This includes
                    // listings whose HTML copy failed and was already counted as a failure above.
                    m_iSuccesses += areaListings.Length;
                    m_iTotalSuccesses += areaListings.Length;
                }
                catch (Exception e)
                {
                    // A failure in this branch counts once against failures and failed web parts,
                    // however many listings were involved.
                    ++m_iFailures;
                    ++m_iWebPartsFailed;
                    ++m_iTotalFailures;
                    FireActionStatus(0, 0, "FAILED: Failed to copy portal listing: " + e.Message);
                }
            }
            else
            {
                try
                {
                    // For targets outside the "12" check, the listings are recreated one by one
                    // through the target's area service.
                    AreaService sourceAreaService = new AreaService(sourceWeb.SiteContext);
                    sourceAreaService.Url = sourceWeb.Address + "/_vti_bin/areaservice.asmx";
                    AreaService targetAreaService = new AreaService(targetWeb.SiteContext);
                    targetAreaService.Url = targetWeb.Address + "/_vti_bin/areaservice.asmx";
                    Guid sourceId = new Guid(sourceWeb.GUID);
                    Guid targetId = new Guid(targetWeb.GUID);
                    // targetAreaId receives the ID of each newly created listing.
                    Guid targetAreaId = Guid.Empty;
                    // check target area
                    targetAreaService.GetAreaData(targetId);
                    // When targetId is empty, an area is created with the source area's name, and
                    // its returned ID becomes the parent for the new listings.
                    if (targetId == Guid.Empty)
                    {
                        AreaData sourceAreaData = null;
                        try
                        {
                            sourceAreaData = sourceAreaService.GetAreaData(sourceId);
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        try
                        {
                            targetId = targetAreaService.CreateArea(new Guid(targetWeb.GUID), sourceAreaData.AreaName, "");
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                    Guid[] areaListings = null;
                    try
                    {
                        areaListings = sourceAreaService.GetAreaListings(sourceId);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                    // cnt is 1-based and advances after each create, so messages read "Adding
                    // 1/5", then "Adding 2/5", and so on.
                    int cnt = 1;
                    foreach (Guid areaListing in areaListings)
                    {
                        AreaListingData listingData = null;
                        try
                        {
                            listingData = sourceAreaService.GetAreaListingData(areaListing);
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        FireActionStatus(0, 1, "Adding " + cnt + "/" + areaListings.Length + " portal listing: " + listingData.Title);
                        try
                        {
                            // CreateAreaListing receives only the title, description, type and
                            // URL. SetAreaListingData then applies the full source data to the new
                            // listing.
                            targetAreaId = targetAreaService.CreateAreaListing(targetId, listingData.Title,
                                                                               listingData.Description,
                                                                               listingData.Type,
                                                                               listingData.url);
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        ++cnt;
                        try
                        {
                            targetAreaService.SetAreaListingData(targetAreaId, listingData);
                        }
                        catch (Exception e)
                        {
                            // Failing to apply the full data is only a warning; the listing was
                            // created and still counts as a success.
                            FireActionStatus(0, 0, "WARNING: Unable to completely migrate portal listing " + listingData.Title + ": " + e.Message);
                        }
                    }
                    // Reached only if every listing was fetched and created.
                    m_iSuccesses += areaListings.Length;
                    m_iTotalSuccesses += areaListings.Length;
                }
                catch (Exception e)
                {
                    ++m_iFailures;
                    ++m_iTotalFailures;
                    FireActionStatus(0, 0, "FAILED: Failed to copy portal listings: " + e.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Copies one text listing's HTML from the source into a new web part page in library and
        /// returns that page's URL. On failure it reports and counts the error itself and returns
        /// null instead of passing the exception to the caller.
        /// </summary>
        private string AddPortalListingContentToLibrary(SPWeb sourceWeb, SPList library, Guid listingID, AreaListingData listingData, IMLSharePointService mlService)
        {
            string url;
            try
            {
                FireActionStatus(0, 0, "Fetching listing data");
                string fetchError = null;
                // The HTML blob comes from the extensions service, keyed by the source web's
                // address and ID plus the listing ID. A non-null fetchError takes precedence over
                // any returned data.
                string data = mlService.GetAreaListingHtmlBlob(sourceWeb.Address, sourceWeb.ID, listingID.ToString(), out fetchError);
                if (fetchError != null)
                {
                    throw new Exception(fetchError);
                }
                if (data == null)
                {
                    throw new Exception("Failed to locate portal listing '" + listingID.ToString() + "'");
                }
                FireActionStatus(0, 0, "Creating new web part page");
                // The page name is the listing title passed through RPCUtil.ValidSPSDocName, and
                // the page is created in library as a HomePage type.
                SPWebPartPage wpp = new SPWebPartPage(library, RPCUtil.ValidSPSDocName(listingData.Title), SPWebPartPageType.HomePage, true);

                // The HTML goes unchanged inside a CDATA section of a v2 Content Editor web part,
                // while the title is HTML-encoded. A CDATA section cannot contain "]]>", so HTML
                // containing it makes LoadXml throw, which ends in the outer catch with a null
                // URL.
                string wpText = "<WebPart xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://schemas.microsoft.com/WebPart/v2\" ID=\"4d8fac36-5677-43a8-8315-ed42fe501d65\"><Height /><AllowHide>false</AllowHide><HelpMode>Modeless</HelpMode><Width /><Title>" + HttpUtility.HtmlEncode(listingData.Title) + "</Title><Description>Created my SharePoint Site Migration Manager to hold content copied during a portal listings copy.</Description><MissingAssembly>Cannot import this Web Part.</MissingAssembly><AllowConnect>false</AllowConnect><AllowEdit>true</AllowEdit><AllowZoneChange>false</AllowZoneChange><AllowMinimize>false</AllowMinimize><FrameType>Default</FrameType><IsIncluded>true</IsIncluded><ZoneID>FullPage</ZoneID><PartOrder>0</PartOrder><FrameState>Normal</FrameState><AllowRemove>false</AllowRemove><IsVisible>true</IsVisible><DetailLink /><HelpLink /><Dir>Default</Dir><PartImageSmall /><PartImageLarge>/_layouts/images/mscontl.gif</PartImageLarge><IsIncludedFilter /><ExportControlledProperties>true</ExportControlledProperties><ConnectionID>00000000-0000-0000-0000-000000000000</ConnectionID><ID>g_4d8fac36_5677_43a8_8315_ed42fe501d65</ID><Assembly>Microsoft.SharePoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c</Assembly><TypeName>Microsoft.SharePoint.WebPartPages.ContentEditorWebPart</TypeName><ContentLink xmlns=\"http://schemas.microsoft.com/WebPart/v2/ContentEditor\" /><Content xmlns=\"http://schemas.microsoft.com/WebPart/v2/ContentEditor\"><![CDATA[" + data + "]]></Content><PartStorage xmlns=\"http://schemas.microsoft.com/WebPart/v2/ContentEditor\" /></WebPart>";

                XmlDocument doc = new XmlDocument();
                // Parsing yields the element that SPWebPartV2 is built from.
                doc.LoadXml(wpText);

                // As with the target page in CopyPortalListing, a page under change control is
                // checked out before the add and published after it.
                if (wpp.UsesChangeControl)
                {
                    wpp.CheckOut();
                }

                FireActionStatus(0, 0, "Creating content editor web part");
                SPWebPartV2 newWP = new SPWebPartV2(doc.DocumentElement, null);
                Guid getOut = Guid.Empty;
                try
                {
                    wpp.AddWebPart(newWP, ref getOut);
                }
                catch (Exception e)
                {
                    // A WarningException from AddWebPart counts as a warning, and the page is
                    // still published and its URL returned. Any other exception goes to the outer
                    // catch.
                    if (e is WarningException)
                    {
                        FireActionStatus(0, 0, "WARNING: " + e.Message);
                        ++m_iWarnings;
                    }
                    else
                    {
                        throw e;
                    }
                }
                if (wpp.UsesChangeControl)
                {
                    wpp.Publish("Checked in by SharePoint Site Migration Manager during portal listing copying");
                }
                url = wpp.Url;
            }
            catch (Exception e)
            {
                FireActionStatus(0, 0, "Error: Failed to upload portal listing data: " + e.Message);
                ++m_iFailures;
                ++m_iTotalFailures;
                // A null result makes CopyPortalListing fall back to the listing's original URL.
                url = null;
            }
            return url;
        }
        #endregion

        #region Convert Multi Page Tabs to Web Part Page Navigation Items

        /// <summary>
        /// Always returns true. A failure creating the library or copying pages is rethrown with
        /// context and ends in the outer catch, which only reports it and changes no counter.
        /// Navigation failures count as warnings.
        /// </summary>
        private bool ConvertMultipageTabsToNavigationItems(SPWeb sourceWeb, SPWeb targetWeb, SPCopyWebPartPageOperation operation)
        {
            try
            {
                FireActionStatus(0, 0, "Converting Multipage Tabs to Navigation Items");

                // Names are collected once, before the loop. The Contains check below is
                // case-sensitive, unlike the name check in CopyPortalListing.
                List<string> listNames = new List<string>();
                foreach (SPList targetWebList in targetWeb.Lists)
                {
                    listNames.Add(targetWebList.Name);
                }

                string newWebPartPagesFolder = "NavPages";
                // If "NavPages" is taken, the name becomes a new GUID with its hyphens removed, 32
                // hex digits, retried until unused.
                while (listNames.Contains(newWebPartPagesFolder))
                    newWebPartPagesFolder = Guid.NewGuid().ToString().Replace("-", String.Empty);

                FireActionStatus(0, 0, "Creating document library named '" + newWebPartPagesFolder + "' to hold source pages");
                try
                {
                    ListRpcWeb.AddList(targetWeb.SiteContext, newWebPartPagesFolder, "This library holds the pages that represent tabs in a meeting workspace", new SPListTemplate(newWebPartPagesFolder, ListType.DocumentLibrary, ServerTemplate.DocumentLibrary, null));
                    // Children must be refreshed so the lookup by name below finds the new
                    // library.
                    targetWeb.FetchChildren();

                }
                catch (Exception e)
                {
                    throw new Exception("Failed to create list: " + e.Message);
                }
                string newWebPartPagesFolderUrl;
                try
                {
                    FireActionStatus(0, 0, "Copying contense of source 'pages' folder into '" + newWebPartPagesFolder + "'");
                    // The library's relative address is the destination folder passed to
                    // CopyWebPartsInPagesFolder.
                    newWebPartPagesFolderUrl = targetWeb.Lists[newWebPartPagesFolder].RelativeAddress;
                    CopyWebPartsInPagesFolder(sourceWeb, targetWeb, operation, newWebPartPagesFolderUrl);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to copy contense of source 'pages' folder: " + e.Message);
                }

                FireActionStatus(0, 0, "Adding contense of '" + newWebPartPagesFolder + "' to the navigation bar");
                try
                {

                    // Every item now in the new library becomes one top navigation node.
                    foreach (SPListItem item in targetWeb.Lists[newWebPartPagesFolder].ListItems)
                    {
                        try
                        {
                            // ServerUrl is cut at the first occurrence of the library name, so
                            // "/sites/x/NavPages/Tab1.aspx" becomes "NavPages/Tab1.aspx". If the
                            // name is absent, IndexOf returns -1 and Substring throws; the catch
                            // records this as a warning for that item only.
                            string pageUrl = item.Properties["ServerUrl"].Value.ToString();
                            pageUrl = pageUrl.Substring(pageUrl.IndexOf(newWebPartPagesFolder));
                            string webPartPageName = item.Properties["FileLeafRef"].Value.ToString();
                            // The node title is the file name without its last extension:
                            // "Tab1.aspx" gives "Tab1", and a name with no period is kept whole.
                            int lastPeriodIndex = webPartPageName.LastIndexOf(".");

                            if (lastPeriodIndex != -1)
                            {
                                webPartPageName = webPartPageName.Substring(0, lastPeriodIndex);
                            }

                            FireActionStatus(0, 0, "Adding '" + webPartPageName + "' to Navigation Bar");
                            // The node has type "page", no child nodes and an empty property
                            // table.
                            SPWebStructureNode webStructureNode = new SPWebStructureNode(webPartPageName, pageUrl, "page", new SPWebStructureNode[0], new Hashtable());
                            targetWeb.Navigation.TopNavigationBarNode.ChildNodes.Add(webStructureNode);
                            // Commit runs after each item, so a failing item is reported and the
                            // loop moves on to the next one.
                            targetWeb.Navigation.Commit();

                        }
                        catch (Exception e)
                        {
                            FireActionStatus(0, 0, "WARNING: Failed to add item " + item.ID + " from '" + newWebPartPagesFolder + "' to the Navigation Bar: " + e.Message);
                            m_iWarnings++;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reached when the library or its items cannot be enumerated, and counted as a
                    // single warning.
                    FireActionStatus(0, 0, "WARNING: Failed to add the contense of the '" + newWebPartPagesFolder + "' to the Navigation Bar: " + e.Message);
                    m_iWarnings++;
                }
            }
            catch (Exception e)
            {
                FireActionStatus(0, 0, "Failed to convert meeting workspace tabs to navigation items: " + e.Message);

            }
            return true;
        }

        /// <summary>
        /// True only when the source and target site templates differ by name and at least one
        /// source list has MultipleDataList set.
        /// </summary>
        private bool ShouldConvertMultipageTabsToNavigationItems(SPWeb sourceWeb, SPWeb targetWeb)
        {
            if (sourceWeb.SiteTemplate.Name != targetWeb.SiteTemplate.Name)
            {
                foreach (SPList list in sourceWeb.Lists)
                {
                    if (list.Properties.MultipleDataList)
                        return true;
                }
            }
            return false;
        }

        #endregion

        #region Alerts
        /// <summary>
        /// Copies alerts list by list, pairing each source list with the target list of the same
        /// name. When bRecursive is set, it repeats this for each source subweb that has a matching
        /// target subweb.
        /// </summary>
        private void CopyAlerts(SPWeb sourceWeb, SPWeb targetWeb, bool bRecursive, bool bCopyItemLevel)
        {
            foreach (SPList sourceList in sourceWeb.Lists)
            {
                // Aborting is checked before each list and each subweb. Returning here ends only
                // this level, and each enclosing level checks again before its next subweb.
                if (Aborting())
                {
                    return;
                }
                try
                {
                    // Lists are matched by name. A missing target list is skipped with a status
                    // message and is not counted as a failure.
                    SPList targetList = targetWeb.Lists[sourceList.Name];
                    if (targetList != null)
                    {
                        FireActionStatus(0, 0, "Copying alerts from " + sourceList.Address + " to " + targetList.Address);
                        // This call passes true as the fourth argument, whereas the three-argument
                        // overload below passes false.
                        CopyAlerts(sourceList, targetList, bCopyItemLevel, true);
                    }
                    else
                    {
                        FireActionStatus(0, 0, "Skipping " + sourceList.Address + ": Could not find matching list");
                    }
                }
                catch (Exception e)
                {
                    // An error on one list counts as a failure, and the loop continues with the
                    // next list.
                    FireActionStatus(0, 0, "Error: Could not copy alerts for list " + sourceList.Name + ": " + e.Message);
                    m_iFailures++;
                }
            }
            if (bRecursive)
            {
                foreach (SPWeb sourceSubWeb in sourceWeb.SubWebs)
                {
                    if (Aborting())
                    {
                        return;
                    }
                    // Subwebs are matched by URL name and name. A subweb without a match is
                    // skipped together with all of its own subwebs.
                    SPWeb targetSubWeb = targetWeb.GetSubWebByName(sourceSubWeb.URLName, sourceSubWeb.Name, null, false, null);
                    if (targetSubWeb != null)
                    {
                        FireActionStatus(0, 0, "Copying alerts on " + sourceSubWeb.Address + " to " + targetSubWeb.Address);
                        CopyAlerts(sourceSubWeb, targetSubWeb, bRecursive, bCopyItemLevel);
                    }
                    else
                    {
                        FireActionStatus(0, 0, "Skipping subsite " + sourceSubWeb.URLName + ": Could not find matching subsite");
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to the four-argument form with false as the last argument.
        /// </summary>
        private void CopyAlerts(SPList sourceList, SPList targetList, bool copyItemLevel)
        {
            CopyAlerts(sourceList, targetList, copyItemLevel, false);
        }
        #endregion  
    }
}
