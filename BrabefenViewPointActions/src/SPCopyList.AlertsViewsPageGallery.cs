using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;

using Brabefen.Actions;
using Brabefen.Data;
using Brabefen.DataStructures.Generic;
using Brabefen.Events;
using Brabefen.Licensing;
using Brabefen.Permissions;
using Brabefen.Passport;
using Brabefen.SharePoint;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.Service;
using Brabefen.ViewPoint;
using Brabefen.ViewPoint.Actions;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	/// Performs a list copy operation to the target SharePoint Server
	/// </summary>
#if SPCOPYLIST_REPEATED // the attribute stands in SPCopyList.cs
	[LicenseProvider(typeof(Brabefen.Licensing.MLLicenseProvider))]
#endif
	public partial class SPCopyList : ViewPointAction
	{
#if SPCOPYLIST_REPEATED // these fields and properties stand in SPCopyList.cs, with their initializers
		private int m_iViewsCopied;
		private int m_iTotalSuccesses;
		private int m_iTotalFailures;
		private int m_iAlertsCopied;
		private int m_iAlertsFailed;

		private SPCopyListOperation m_currentOperation;

		private Hashtable ViewPageTable;

		/// <summary>
		/// Returns the type of the current plug-in as an Action.ActionType
		/// </summary>
		public override Action.ActionType Type
		{
			get { return Action.ActionType.Copy; }
		}

		/// <summary>
		/// Returns the name of the current plug-in
		/// </summary>
		public override string Name
		{
			get { return "Copy List"; }
		}
#endif

		#region Private Methods: Support

		// bSkipWarning lets the calling method decide when to show the alert warning to the user.
		private void CopyAlerts(SPList sourceList, SPList targetList, bool copyItemLevel, bool bSkipWarning)
		{
			if( !bSkipWarning )
			{
				DialogResult dialogResult = MessageBox.Show( "Warning:\nIf the target list has been modified in the last 5 minutes, copying alerts may cause users to receive email notifications about those recent modifications. \n\nWarning:\nCopying alerts will send email notifications to affected users notifying them alerts have been created on their behalf. \n\nDo you wish to proceed with copying alerts?", "Copy Alerts Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation );
				if( dialogResult == DialogResult.Cancel )
				{
					this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Copy alerts operation aborted by user." );
					return;
				}
			}

			IMLSharePointService oService = MLSharePointServiceProxy.GetService( sourceList.SiteContext.Machine );
			this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Fetching source alerts..." );

			XmlDocument oAlertDoc = new XmlDocument();
			string strAlertXml = oService.GetAlertCollection( sourceList.ParentSite.Address, sourceList.ParentWeb.Address );
			if( strAlertXml == null )
			{
				this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "No alerts found to copy." );
				return;
			}
			bool bSourceIsMatchingDestList = false;

			// In document libraries, item alerts are matched to target items by file name
			// (FileLeafRef). In other lists they are matched by the numeric item ID, so the target
			// items must keep their source IDs.
			if( targetList.BaseType == ListType.DocumentLibrary )
				bSourceIsMatchingDestList = true;

			oAlertDoc.LoadXml( strAlertXml );
			XmlNodeList oAlertNodeList = oAlertDoc.SelectNodes( "//Alert" );
			StringBuilder oAlertBuilder = new StringBuilder();
			oAlertBuilder.Append( "<AlertCollection>" );

			int iAlertCount = 0;

			// cache target list site users
			targetList.ParentSite.ResetUsers();

			targetList.InvalidateViews();
			string strCamlQuery = "";
			List<string> targetListItemTitles = new List<string>();
			List<string> targetListItemIDs = new List<string>();
			if( oAlertNodeList != null && oAlertNodeList.Count > 0 )
			{
				strCamlQuery = "<Where>";
				int iCounter2 = 0;
				foreach( XmlNode tmpAlertNode in oAlertNodeList )
				{
					if( tmpAlertNode.Attributes[ "AlertType" ].Value == "Item" && tmpAlertNode.Attributes[ "ListID" ].Value.Contains( sourceList.GUID.ToLower() )
						&& ( !bSourceIsMatchingDestList || ( tmpAlertNode.Attributes[ "LinkFilename" ] != null && tmpAlertNode.Attributes[ "LinkFilename" ].Value != string.Empty ) ) )
						iCounter2++;
				}

				// Item alerts are joined into one nested Or per pair, so n item alerts need n-1
				// opening Or tags. For example, 3 item alerts give "<Or><Or>", and the second and
				// third Eq each close one Or. The count covers only the item alerts that add an
				// Eq term below, so the opening and closing tags match in number.
				for( int i = 0; i < iCounter2 - 1; i++ )
				{
					strCamlQuery += "<Or>";
				}

				for( int iCounter = 0; iCounter < oAlertNodeList.Count; iCounter++ )
				{
					XmlNode tmpAlertNode = oAlertNodeList[ iCounter ];
					if( tmpAlertNode.Attributes[ "AlertType" ].Value == "Item" && tmpAlertNode.Attributes[ "ListID" ].Value.Contains( sourceList.GUID.ToLower() ) )
					{
						if( bSourceIsMatchingDestList )
						{
							if( tmpAlertNode.Attributes[ "LinkFilename" ] != null &&
								tmpAlertNode.Attributes[ "LinkFilename" ].Value != string.Empty )
							{
								string filename = System.Security.SecurityElement.Escape( tmpAlertNode.Attributes[ "LinkFilename" ].Value );
								// The first Eq term is written without a closing Or. Every later
								// term closes one of the Or tags opened above.
								if( !strCamlQuery.Contains( "<Eq>" ) )
								{
									strCamlQuery += "<Eq><FieldRef Name=\"FileLeafRef\" /><Value Type=\"Text\">" + filename + "</Value></Eq>";
								}
								else
								{
									strCamlQuery += "<Eq><FieldRef Name=\"FileLeafRef\" /><Value Type=\"Text\">" + filename + "</Value></Eq></Or>";
								}
							}
						}
						else
						{
							string itemIntID = System.Security.SecurityElement.Escape( tmpAlertNode.Attributes[ "ItemIntID" ].Value );
							if( !strCamlQuery.Contains( "<Eq>" ) )
							{
								strCamlQuery += "<Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + itemIntID + "</Value></Eq>";
							}
							else
							{
								strCamlQuery += "<Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + itemIntID + "</Value></Eq></Or>";
							}
						}
					}
				}

				string fieldSection = "<FieldRef Name=\"ID\" />";

				if( bSourceIsMatchingDestList )
				{
					strCamlQuery += "</Where><OrderBy><FieldRef Name=\"FileLeafRef\" /></OrderBy>";
					fieldSection += "<FieldRef Name=\"FileLeafRef\" />";
				}
				else
				{
					strCamlQuery += "</Where><OrderBy><FieldRef Name=\"ID\" /></OrderBy>";
				}

				// Fetch target items only when at least one Eq term was added. Otherwise the Where
				// clause is empty and no lookup lists are built.
				if( strCamlQuery.Contains( "</Value>" ) )
				{
					targetList.ListItems.FetchData( strCamlQuery, fieldSection );

					SPListItemCollection targetListItemCollection = targetList.ListItems;

					if( targetListItemCollection != null )
					{
						foreach( SPListItem targetItem in targetListItemCollection )
						{
							if( targetItem.Properties[ "FileLeafRef" ] == null || targetItem.Properties[ "FileLeafRef" ].Value == null
								|| targetItem.Properties[ "FileLeafRef" ].Value.ToString() == string.Empty )
							{
								// A placeholder keeps this list the same length as
								// targetListItemIDs. Line 267 uses an index found in one list to
								// read the other.
								targetListItemTitles.Add( targetItem.ID + " does not exist" );
							}
							else
							{
								targetListItemTitles.Add( targetItem.Properties[ "FileLeafRef" ].Value.ToString() );
							}
							// targetListItemIDs and targetListItemTitles are filled in step, so
							// the same index points to the same target item in both.
							targetListItemIDs.Add( targetItem.ID.ToString() );
						}
					}
					targetListItemCollection = null;
				}
				strCamlQuery = "";
			}
			XmlNode alertNode = null;

			foreach( XmlNode alertNode2 in oAlertNodeList )
			{
				if( alertNode2.Attributes[ "AlertType" ].Value == "Item" )
				{
					if( bSourceIsMatchingDestList )
					{
						if( alertNode2.Attributes[ "LinkFilename" ] == null || alertNode2.Attributes[ "LinkFilename" ].Value == null )
						{
							this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Normal, "Warning: does not exist on target list" );
							continue;
						}
					}

					if( bSourceIsMatchingDestList && !targetListItemTitles.Contains( alertNode2.Attributes[ "LinkFilename" ].Value.ToString() ) )
					{
						this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Normal, "Warning: item," + alertNode2.Attributes[ "LinkFilename" ].Value + ", does not exist on target list" );
						continue;
					}
					if( !bSourceIsMatchingDestList && !targetListItemIDs.Contains( alertNode2.Attributes[ "ItemIntID" ].Value.ToString() ) )
					{
						string itemInt = alertNode2.Attributes[ "ItemIntID" ].Value.ToString();
						this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Normal, "Warning: item id," + alertNode2.Attributes[ "ItemIntID" ].Value + ", does not exist on target list" );
						continue;
					}
				}

				// Alerts for other lists in the same web are skipped. The item checks above run
				// before this test, so they can report a warning about an alert that belongs to
				// another list.
				if( alertNode2.Attributes[ "ListID" ].Value != sourceList.GUID.ToLower() )
					continue;

				if( !copyItemLevel && alertNode2.Attributes[ "AlertType" ].Value == "Item" )
				{
					this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, alertNode2.Attributes[ "Title" ].Value + ": Item-level alerts cannot be copied independantly from their lists at this time." );
					continue;
				}

				alertNode = alertNode2.Clone();

				string strUser = alertNode.Attributes[ "User" ].Value;
				string strError = null;

				string strMappedUser = RPCUtil.MapUser( strUser, sourceList.ParentSite, targetList.ParentSite, ref strError );
				strMappedUser = strMappedUser.Substring( strMappedUser.LastIndexOf( "#" ) + 1 );
				if( strError != null )
				{
					this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Cannot find user: " + strMappedUser + " on target site." );
					continue;
				}

				// iAlertCount counts only the alerts passed to AddAlerts. Failure totals below are
				// worked out from it.
				iAlertCount++;
				this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, alertNode.Attributes[ "Title" ].Value + ": Copying alert information." );

				alertNode.Attributes[ "User" ].Value = strMappedUser;
				string strTempTitle = alertNode.Attributes[ "Title" ].Value;
				// The title keeps the text from the first ':' onward and puts the target list name
				// in front. For example, "Tasks: My view" sent to target list "Work" becomes
				// "Work: My view". A title with no ':' becomes just the target list name.
				if( strTempTitle.Contains( ":" ) )
				{
					strTempTitle = strTempTitle.Substring( strTempTitle.IndexOf( ':' ) );
					strTempTitle = targetList.Name + strTempTitle;
				}
				else
				{
					strTempTitle = targetList.Name;
				}
				alertNode.Attributes[ "Title" ].Value = strTempTitle;


				if( alertNode.Attributes[ "AlertType" ].Value == "Item" )
				{
					if( bSourceIsMatchingDestList )
					{
						string bestTarget = alertNode.Attributes[ "LinkFilename" ].Value;
						// Switches the alert to the target item's ID, found by looking up its file
						// name in the fetched titles.
						alertNode.Attributes[ "ItemIntID" ].Value = targetListItemIDs[ targetListItemTitles.IndexOf( bestTarget ) ].ToString();
					}
				}

				alertNode.Attributes[ "ListID" ].Value = targetList.GUID;



				// An alert with a ViewQuery is bound to a view. It is added only when a target
				// view with the same Query XML can be found; otherwise it is skipped with a
				// warning.
				if( !alertNode.InnerXml.Contains( "ViewQuery" ) )
				{
					oAlertBuilder.Append( alertNode.OuterXml );
				}
				else
				{
					bool alertAdded = false;
					if( m_currentOperation.CopyListSettings.AlertOptions.MatchViews )
					{
						SPView sourceView = sourceList.Views[ alertNode.SelectSingleNode( ".//ViewName" ).InnerXml ];
						XmlNode viewQueryNode = null;
						if( sourceView != null )
						foreach( XmlNode node in sourceView.GetXml().ChildNodes )
						{
							if( node.Name == "Query" )
							{
								viewQueryNode = node;
								break;
							}
						}

						XmlNode tempNode = null;

						foreach( SPView tempView in targetList.Views )
						{
							// Views whose XML cannot be read are skipped, so they are left out of
							// the query match.
							try
							{
								XmlNodeList testNodes = tempView.GetXml().ChildNodes;
							}
							catch
							{
								continue;
							}

							foreach( XmlNode node in tempView.GetXml().ChildNodes )
							{
								if( node.Name != "Query" )
									continue;
								tempNode = node;
								break;
							}

							if( tempNode != null && viewQueryNode != null && tempNode.InnerXml == viewQueryNode.InnerXml )
							{
								// The view ID is cut from character 1 for 36 characters. This
								// takes a braced GUID such as "{...}" down to its bare
								// 36-character form.
								alertNode.SelectSingleNode( ".//PropertyBag" ).Attributes[ "viewid" ].Value = tempView.ID.Substring( 1, 36 );
								alertAdded = true;
								oAlertBuilder.Append( alertNode.OuterXml );
								break;
							}
						}

					}

					if( ! alertAdded )
					{
						FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, ( "Warning: Could not copy alert \"" + alertNode.Attributes[ "Title" ].Value + "\" --Could not find corresponding view: " + alertNode.SelectSingleNode( ".//ViewName" ).InnerXml ) );
						// The alert was already counted in iAlertCount, so it also shows up in the
						// AddAlerts failure total, which is worked out from that count.
						m_iWarnings++;
						continue;
					}
				}
				alertNode = null;
			}

			oAlertBuilder.Append( "</AlertCollection>" );

			oService = MLSharePointServiceProxy.GetService( targetList.SiteContext.Machine );
			// Nothing is sent when every alert was filtered out. The AlertCollection built so far
			// is thrown away.
			if( iAlertCount <= 0 )
			{
				this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "No alerts found to copy." );
				return;
			}

			string strResult = "0";
			this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Creating alerts on target..." );
			strResult = oService.AddAlerts( targetList.ParentSite.Address, targetList.ParentWeb.Address, oAlertBuilder.ToString() );
			// A null result is reported as a SharePoint 2003 target. Any other result that is not
			// the fixed alerts-off message must be a number: int.Parse throws on anything else.
			if( strResult != null )
			{
				if( strResult == "Alerts have been turned off on the target site/server. Cannot create alerts." )
				{
					this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, strResult );
					m_iAlertsFailed += iAlertCount;
					m_iFailures++;
					m_iTotalFailures++;
					return;
				}
				else
				{
					this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Alerts Copied: " + int.Parse( strResult ) );
					m_iAlertsCopied += int.Parse( strResult );
					m_iTotalSuccesses += int.Parse( strResult );
					// Alerts that were sent but not created count as failures. For example, if 5
					// are sent and "3" comes back, 3 count as copied and 2 as failed.
					m_iAlertsFailed += iAlertCount - int.Parse( strResult );
					m_iTotalFailures += iAlertCount - int.Parse( strResult );
				}
			}
			else
			{
				this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Cannot copy alerts to SharePoint 2003. Alerts copied: 0" );
				m_iAlertsFailed += iAlertCount;
				m_iTotalFailures += iAlertCount;
				m_iFailures++;
			}

			targetListItemIDs = null;
			targetListItemTitles = null;
			oAlertNodeList = null;
			oAlertBuilder = null;
		}

		private void CopyViews(SPList sourceList, SPList targetList)
		{
			this.CopyViews(sourceList, targetList, new string[0]);
		}

		private void CopyViews( SPList sourceList, SPList targetList, string[] invalidFields )
		{
			if( !m_currentOperation.CopyListSettings.ViewOptions.CopyViews )
				return;

			// Value 0 means the target view has not been matched yet, and 1 means it was updated
			// from the source. Views still at 0 can be deleted later. All-columns views are never
			// added, so they are never deleted.
			Hashtable targetViews = new Hashtable( 8 );
			foreach( SPView targetView in targetList.Views )
			{
				if( targetView.IsAllColumns )
					continue;
				targetViews[ targetView.Name ] = 0;
			}
			List<SPView> processedViews = new List<SPView>();
			foreach( SPView oView in sourceList.Views )
			{
				// All-columns views and web part views are never copied. A view with no element
				// children is skipped as well.
				if( oView.IsAllColumns || oView.IsWebPartView )
				{
					continue;
				}

				XmlNode viewXml = oView.GetXml();
				if( viewXml.ChildNodes.Count == 0 )
				{
					continue;
				}

				bool bChildElement = false;
				foreach( XmlNode node in viewXml.ChildNodes )
				{
					if( node.NodeType == XmlNodeType.Element )
					{
						bChildElement = true;
						break;
					}
				}
				if( !bChildElement )
				{
					continue;
				}

				this.CleanViewXml( viewXml, invalidFields );
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(viewXml.OwnerDocument.NameTable);
				nsmgr.AddNamespace("sp", "http://schemas.microsoft.com/sharepoint/soap/");
				// On targets whose version starts with "12", the FieldRef for
				// "Last_x0020_Modified" is renamed to "Modified". Only the first one found is
				// renamed.
				if( targetList.ParentSite.SharePointVersion.StartsWith("12") )
				{
					XmlNode modifiedNode = viewXml.SelectSingleNode(".//sp:FieldRef[@Name='Last_x0020_Modified']", nsmgr);
					if( modifiedNode != null)
						modifiedNode.Attributes["Name"].Value = "Modified";
				}
				if( m_currentOperation as SPCopyViewsOperation != null && (m_currentOperation as SPCopyViewsOperation).CopyListSettings != null
					&& (m_currentOperation as SPCopyViewsOperation).CopyListSettings.PropertyMapper != null
					&& (m_currentOperation as SPCopyViewsOperation).CopyListSettings.PropertyMapper.MappedProperties != null )//handle column name mapping
				{
					foreach( PropertyMapping pMapping in (m_currentOperation as SPCopyViewsOperation).CopyListSettings.PropertyMapper.MappedProperties )
					{
						//handle view xml
						if( pMapping.SourceProperty != null && pMapping.DestProperty != null )
						{
							XmlNode sourceRef = viewXml.SelectSingleNode( ".//sp:FieldRef[@Name=\"" + pMapping.SourceProperty.Name + "\"]", nsmgr );
							// A source field is renamed to its mapped name only when the view does
							// not already reference that name. This avoids two FieldRef entries
							// with the same name.
							if( sourceRef != null )
							{
								XmlNode destRef = viewXml.SelectSingleNode( ".//sp:FieldRef[@Name=\"" + pMapping.DestProperty.Name + "\"]", nsmgr );
								if( destRef == null )
									sourceRef.Attributes[ "Name" ].Value = pMapping.DestProperty.Name;
							}
						}
					}
				}
				// Discussion board views sent to a version 12 target use Threading in place of
				// Ordering and drop ThreadID.
				if( sourceList.BaseType == ListType.DiscussionBoard
					&& targetList.ParentSite.SharePointVersion.StartsWith("12") )
				{
					XmlNodeList orderingChildren = viewXml.SelectNodes( "//sp:FieldRef[@Name='Ordering']", nsmgr );
					foreach( XmlNode child in orderingChildren )
					{
						child.Attributes[ "Name" ].Value = "Threading";
					}
					XmlNodeList threadIDChildren = viewXml.SelectNodes( "//sp:FieldRef[@Name='ThreadID']", nsmgr );
					foreach( XmlNode child in threadIDChildren )
					{
						child.ParentNode.RemoveChild( child );
					}
				}

				// remove any view fields that the target doesn't know about
				XmlNodeList fieldNodes = viewXml.SelectNodes( "//sp:FieldRef[@Name]", nsmgr );
				foreach( XmlNode fieldRef in fieldNodes )
				{
					// remove the field if the destination list doesn't have a corresponding field
					if( ((PropertyDescriptorCollection) targetList.Fields)[ fieldRef.Attributes[ "Name" ].Value ] == null )
					{
						fieldRef.ParentNode.RemoveChild( fieldRef );
					}
				}

				if( targetViews.Contains( oView.Name ) )
				{
					SPView targetView = targetList.Views[ oView.Name ];
					this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Updating view: " + oView.Name );
					try
					{
						Lists.UpdateView( targetList, viewXml, targetView );
						processedViews.Add( oView );
						m_iViewsCopied ++;
						m_iTotalSuccesses ++;
					}
					catch( Exception exc )
					{
						m_iWarnings ++;
						this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Cannot update view: " + exc.Message );
					}
					// This is set even when the update throws, so a view that failed to update is
					// still never deleted as unused.
					targetViews[ targetView.Name ] = 1; // mark target view as still being in use
				}
				else
				{
					if( this.Aborting() )
						return;
					this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Creating new view: " + oView.Name );

					// iTargetViewCount is read but not used after this point.
					int iTargetViewCount = targetList.Views.Length;
					try
					{
						Lists.AddView( targetList, viewXml );
						m_iViewsCopied ++;
						m_iTotalSuccesses ++;
					}
					catch( Exception exc )
					{
						m_iFailures ++;
						m_iTotalFailures ++;
						string strErrorMessage = null;
						if( exc as System.Web.Services.Protocols.SoapException != null )
						{
							strErrorMessage = RPCUtil.GetSoapError( (exc as System.Web.Services.Protocols.SoapException).Detail );
						}
						else
						{
							strErrorMessage = exc.Message;
						}
						this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Info, "Error creating new view: " + strErrorMessage );
					}
					// Views are added to processedViews even when AddView fails. The web part step
					// below tolerates this because it looks up the target view and skips it when
					// it is null.
					processedViews.Add( oView );
				}
			}

			if( m_currentOperation.CopyListSettings.ViewOptions.RemoveUnUsedViews )
			{
				foreach( object name in targetViews.Keys )
				{
					int bFlag = (int) targetViews[ name ];
					if( bFlag == 0 )
					{
						SPView oView = targetList.Views[ name.ToString() ];
						if( oView != null )
						{
							Lists.DeleteView( targetList, oView );
						}
					}
				}
			}

			// This step uses the source site's version, which needs a "12." prefix. Only pages
			// with more than one web part are queued.
			if( m_currentOperation.CopyListSettings.ViewOptions.CopyViewWebParts && sourceList.ParentSite.SharePointVersion.StartsWith( "12." ) )
			{
				targetList.InvalidateViews();
				foreach( SPView sourceView in processedViews )
				{
					SPView targetView = targetList.Views[ sourceView.Name ];
					if( targetView != null )
					{
						SPWebPartPage sourceSPWebPartPage = new SPWebPartPage( (SPWeb) sourceList.ParentWeb, sourceView.Address );
						if( sourceSPWebPartPage.WebParts.Count > 1 )
						{
							SPWebPartPage targetSPWebPartPage = new SPWebPartPage( (SPWeb) targetList.ParentWeb, targetView.Address );
							// Hashtable.Add throws if the same source page object is queued twice.
							// The table is emptied only by FlushViewPageTable.
							ViewPageTable.Add( sourceSPWebPartPage, targetSPWebPartPage );
						}
					}
				}
			}

			// For a views-only operation the queue is flushed right away. Other operations leave
			// the queued pages for a later flush.
			if( m_currentOperation as SPCopyViewsOperation != null )
			{
				this.FlushViewPageTable();
			}
		}

		private void FlushViewPageTable()
		{
			if( ViewPageTable.Count > 0 )
			{
				this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Normal, "Copying view page web parts" );
				if( m_currentOperation.CopyListSettings.ViewOptions.CopyViewWebParts )
				{
					foreach( object key in ViewPageTable.Keys )
					{
						SPWebPartPage sourceWPP = (SPWebPartPage) key;
						SPWebPartPage targetWPP = (SPWebPartPage) ViewPageTable[ key ];

						this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Normal, "Copying web parts from '" + sourceWPP.Url + "'" );

						this.CopyWebPartsPage( sourceWPP, targetWPP, m_currentOperation.CopyListSettings.CopyWebPartPageOperation );
					}
				}
				// The queue is cleared even when copying web parts is turned off, so queued pages
				// are dropped without being copied.
				ViewPageTable.Clear();
			}
		}

		private void CleanViewXml(XmlNode viewXml, string[] invalidFields)
		{
			XmlNamespaceManager nsmgr = new XmlNamespaceManager( viewXml.OwnerDocument.NameTable );
			nsmgr.AddNamespace( "sp", "http://schemas.microsoft.com/sharepoint/soap/" );

			foreach( string fieldName in invalidFields )
			{
				// Only the first FieldRef with each invalid name is removed. Field names are put
				// into the XPath literal as they are.
				XmlNode fieldRef = viewXml.SelectSingleNode( ".//sp:FieldRef[@Name=\"" + fieldName + "\"]", nsmgr );
				if( fieldRef != null )
				{
					fieldRef.ParentNode.RemoveChild( fieldRef );
				}
			}
		}

		#endregion

		#region Private Methods: Copying

		private void CopyPageGallery( SPSite sourceSite, SPSite targetSite, SPCopyPagesGalleryOperation operation )
		{

			string strMasterPageTarget = sourceSite.DefaultMasterPageName;
			//Attempt to apply content types
			this.FireActionStarted(sourceSite, "Copying master page gallery from " + String.Format("{0} to {1}", sourceSite.Address, targetSite.Address), 0, 0);
			this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Normal, "Applying content types" );

			foreach( SPContentType sourceSpct in sourceSite.PageLayouts.ContentTypes )
			{
				try
				{
					// A content type is added only when the target gallery lacks it and the target
					// web already defines it. Content types are never created here.
					if( targetSite.PageLayouts.ContentTypes[ sourceSpct.Name ] == null )
					{
						if( targetSite.PageLayouts.ParentWeb.ContentTypes[ sourceSpct.Name ] != null )
						{
							targetSite.PageLayouts.ApplyContentType( sourceSpct.Name );
							this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Normal, "\tApplying content type \"" + sourceSpct.Name + "\"" );
						}
						else
						{
							this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Normal, "\tWarning: Could not find content type\"" + sourceSpct.Name + "\"." );
							m_iWarnings++;
						}
					}
				}
				catch( System.Exception exc )
				{
					m_iWarnings++;
					this.FireActionStatus( OperationStatus.Running, OperationMessageLevel.Normal, "\tWarning: Could not copy \"" + sourceSpct.Name + "\": " + exc.Message );
				}
			}

			if( this.Aborting() )
			{
				return;
			}

			// CopyFolder reads m_currentOperation, so the gallery operation is swapped in for this
			// call only. If CopyFolder throws, the previous operation is not put back.
			SPCopyListOperation prevOperation = m_currentOperation;
			m_currentOperation = operation;
			this.CopyFolder( sourceSite.PageLayouts, targetSite.PageLayouts );
			m_currentOperation = prevOperation;

			if( this.Aborting() )
			{
				return;
			}

			this.CopyPageGalleryFolder( sourceSite.PageLayouts, targetSite.PageLayouts, operation );

			// Releases the gallery children loaded on both sites. This is skipped when the copy
			// stops early on abort.
			sourceSite.PageLayouts.ReleaseChildren();
			targetSite.PageLayouts.ReleaseChildren();
		}



		#endregion
	}
}
