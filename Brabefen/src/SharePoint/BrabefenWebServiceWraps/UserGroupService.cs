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

		/// <summary>&lt;GetGroupCollectionFromUser&gt;&lt;Groups&gt;&lt;Group ID Name/&gt;… of the groups the user is a member of.</summary>
		public XmlNode GetGroupCollectionFromUser( string userLoginName )
		{
			return InvokeResult( "GetGroupCollectionFromUser", "userLoginName", userLoginName );
		}

		/// <summary>Makes the user a member of the group (adding the user to the site when it lacks it).</summary>
		public void AddUserToGroup( string groupName, string userName, string userLoginName, string userEmail, string userNotes )
		{
			Invoke( "AddUserToGroup", "groupName", groupName, "userName", userName, "userLoginName", userLoginName, "userEmail", userEmail, "userNotes", userNotes );
		}

		/// <summary>&lt;GetUserInfo&gt;&lt;User ID Name LoginName …/&gt;&lt;/GetUserInfo&gt; of the caller.</summary>
		public XmlNode GetCurrentUserInfo()
		{
			return InvokeResult( "GetCurrentUserInfo" );
		}
	}
}
