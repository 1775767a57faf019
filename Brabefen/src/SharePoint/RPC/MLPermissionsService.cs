using System.Xml;

namespace Brabefen.SharePoint.RPC
{
	/// <summary>
	/// Whether a web or list inherits its permissions: the node's &lt;Permissions&gt; element (Permissions.asmx),
	/// whose attribute Inherited is "true" or "false".
	/// </summary>
	public static partial class MLPermissionsService
	{
		public static XmlNode GetSitePermissions( SPNode node )
		{
			return node.ReadPermissions();
		}

		/// <summary>The same for a sub-web of a SharePoint Portal Server 2003 portal (its areas are webs).</summary>
		public static XmlNode GetSitePermissionsSPS2003( SPNode node )
		{
			return node.ReadPermissions();
		}
	}
}
