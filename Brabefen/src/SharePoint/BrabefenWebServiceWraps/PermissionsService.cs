using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>
	/// Permissions.asmx of a web: the role assignments of the web or of one of its lists (objectType "Web"
	/// or "List", objectName the web's title or the list's id). Roles are named, not given as masks.
	/// </summary>
	public partial class PermissionsService : WebServiceWrap
	{
		public PermissionsService( SiteContext context ) : base( context, "Permissions.asmx", UserGroupService.DirectoryNamespace )
		{
		}

		/// <summary>&lt;GetPermissionCollection&gt;&lt;Permissions Inherited&gt;&lt;Permission …/&gt;…</summary>
		public XmlNode GetPermissionCollection( string objectName, string objectType )
		{
			return InvokeResult( "GetPermissionCollection", "objectName", objectName, "objectType", objectType );
		}

		/// <summary>Gives a user (permissionType "user", by login) or a group ("group", by name) a role.</summary>
		public void AddPermission( string objectName, string objectType, string permissionIdentifier, string permissionType, string roleName )
		{
			Invoke( "AddPermission", "objectName", objectName, "objectType", objectType, "permissionIdentifier", permissionIdentifier,
				"permissionType", permissionType, "roleName", roleName );
		}

		/// <summary>Removes every role of the members of &lt;Members&gt;&lt;Member ID/&gt;…&lt;/Members&gt;.</summary>
		public void RemovePermissionCollection( string objectName, string objectType, XmlNode memberIdsXml )
		{
			Invoke( "RemovePermissionCollection", "objectName", objectName, "objectType", objectType, "memberIdsXml", memberIdsXml );
		}
	}

	public partial class UserGroupService
	{
		/// <summary>&lt;GetRoleCollectionFromWeb&gt;&lt;Roles&gt;&lt;Role ID Name Description/&gt;…</summary>
		public XmlNode GetRoleCollectionFromWeb()
		{
			return InvokeResult( "GetRoleCollectionFromWeb" );
		}
	}
}
