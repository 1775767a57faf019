using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>
	/// UserGroup.asmx of a web: users and groups. Each answer is an element named after the operation
	/// whose first child is &lt;Users&gt; or &lt;Groups&gt; (or &lt;User&gt; for the current user).
	/// </summary>
	public partial class UserGroupService : WebServiceWrap
	{
		public const string DirectoryNamespace = "http://schemas.microsoft.com/sharepoint/soap/directory/";

		public UserGroupService( SiteContext context ) : base( context, "UserGroup.asmx", DirectoryNamespace )
		{
		}

		public XmlNode GetUserCollectionFromWeb()
		{
			return InvokeResult( "GetUserCollectionFromWeb" );
		}

		public XmlNode GetGroupCollectionFromWeb()
		{
			return InvokeResult( "GetGroupCollectionFromWeb" );
		}

		public XmlNode GetGroupCollectionFromSite()
		{
			return InvokeResult( "GetGroupCollectionFromSite" );
		}

		/// <summary>&lt;GetUserInfo&gt;&lt;User ID Name LoginName …/&gt;&lt;/GetUserInfo&gt; of the caller.</summary>
		public XmlNode GetCurrentUserInfo()
		{
			return InvokeResult( "GetCurrentUserInfo" );
		}
	}
}
