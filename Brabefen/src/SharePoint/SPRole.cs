using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint
{
	public abstract partial class SPNode
	{
		/// <summary>The role definitions of the node's web, through which parties get roles on this node.</summary>
		public SPRoleCollection Roles
		{
			get { return new SPRoleCollection( this ); }
		}

		/// <summary>The web a node's users, groups and roles are asked of: itself when it is one.</summary>
		internal SPWeb OwnWeb
		{
			get { return this is SPWeb ? (SPWeb)this : ParentWeb; }
		}

		/// <summary>The Permissions.asmx object type and name of the node: a web by its title, a list by its id.</summary>
		internal void PermissionObject( out string sType, out string sName )
		{
			if ( this is SPList )
			{
				sType = "List";
				sName = ( (SPList)this ).GUID;
			}
			else
			{
				sType = "Web";
				sName = ( (SPWeb)this ).DisplayName;
			}
		}

		/// <summary>The node's role assignments (Permissions.asmx GetPermissionCollection): a &lt;Permissions Inherited&gt;
		/// element with one &lt;Permission MemberID MemberIsUser UserLogin|GroupName RoleName/&gt; per party and role.</summary>
		internal XmlNode ReadPermissions()
		{
			string sType, sName;
			PermissionObject( out sType, out sName );
			return new PermissionsService( OwnWeb.SiteContext ).GetPermissionCollection( sName, sType ).SelectSingleNode( "*[local-name()='Permissions']" );
		}
	}

	/// <summary>A role (permission level) of a web, as given to parties on one node (web or list).</summary>
	public partial class SPRole
	{
		private SPNode m_node;

		internal SPRole( SPNode node, string sName )
		{
			m_node = node;
			Name = sName;
		}

		public string Name { get; private set; }

		/// <summary>The node the role is given on.</summary>
		public SPNode Node
		{
			get { return m_node; }
		}

		/// <summary>
		/// Gives the user or group this role on the node (Permissions.asmx AddPermission). A user unknown to
		/// the target site is added to it; a group must exist there by name.
		/// </summary>
		public void AddParty( SPParty party )
		{
			string sType, sName;
			m_node.PermissionObject( out sType, out sName );
			SPUser user = party as SPUser;
			SPGroup group = party as SPGroup;
			if ( group != null && m_node.OwnWeb.Groups.MapGroup( group ) == null )
			{
				throw new ArgumentOutOfRangeException( null, "This user cannot be added." );
			}
			new PermissionsService( m_node.OwnWeb.SiteContext ).AddPermission( sName, sType, user != null ? user.LoginName : party.Name, user != null ? "user" : "group", Name );
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>The roles of a node's web (UserGroup.asmx GetRoleCollectionFromWeb), by name.</summary>
	public partial class SPRoleCollection : IEnumerable
	{
		private SPNode m_node;
		private List<SPRole> m_roles;

		internal SPRoleCollection( SPNode node )
		{
			m_node = node;
		}

		private List<SPRole> Items
		{
			get
			{
				if ( m_roles == null )
				{
					m_roles = new List<SPRole>();
					XmlNode answer = new UserGroupService( m_node.OwnWeb.SiteContext ).GetRoleCollectionFromWeb();
					foreach ( XmlNode role in answer.SelectNodes( "*/*[local-name()='Role']" ) )
					{
						m_roles.Add( new SPRole( m_node, role.Attributes["Name"].Value ) );
					}
				}
				return m_roles;
			}
		}

		public int Count
		{
			get { return Items.Count; }
		}

		/// <summary>The role with that name, or null.</summary>
		public SPRole this[string sName]
		{
			get { return Items.Find( role => String.Equals( role.Name, sName, StringComparison.OrdinalIgnoreCase ) ); }
		}

		/// <summary>Removes every role assignment of the node (Permissions.asmx RemovePermissionCollection of
		/// &lt;Members&gt;&lt;Member ID IsUser/&gt;…: users and groups are numbered apart).</summary>
		public void ClearMembership()
		{
			XmlNode permissions = m_node.ReadPermissions();
			XmlDocument doc = new XmlDocument();
			XmlElement members = doc.CreateElement( "Members" );
			List<string> ids = new List<string>();
			foreach ( XmlNode permission in permissions.SelectNodes( "*[local-name()='Permission']" ) )
			{
				string sId = permission.Attributes["MemberID"].Value;
				string sIsUser = permission.Attributes["MemberIsUser"].Value;
				if ( ids.Contains( sIsUser + sId ) ) continue;
				ids.Add( sIsUser + sId );
				XmlElement member = doc.CreateElement( "Member" );
				member.SetAttribute( "ID", sId );
				member.SetAttribute( "IsUser", sIsUser );
				members.AppendChild( member );
			}
			string sType, sName;
			m_node.PermissionObject( out sType, out sName );
			new PermissionsService( m_node.OwnWeb.SiteContext ).RemovePermissionCollection( sName, sType, members );
		}

		public IEnumerator GetEnumerator()
		{
			return Items.GetEnumerator();
		}
	}

	/// <summary>A party's role on the source node and the role it is to get on the target node.</summary>
	public partial class SPRoleMapping
	{
		public SPRoleMapping( SPRole source, SPRole target )
		{
			Source = source;
			Target = target;
		}

		public SPRole Source { get; private set; }

		public SPRole Target { get; set; }
	}

	/// <summary>The role mappings of one party.</summary>
	public partial class SPRoleMappingCollection : List<SPRoleMapping>
	{
		private SPPartyMappingCollection m_owner;

		internal SPRoleMappingCollection( SPPartyMappingCollection owner )
		{
			m_owner = owner;
		}

		/// <summary>Maps a role of the source node to a role of the target node, both by name.</summary>
		public void Add( string sSourceRole, string sTargetRole )
		{
			Add( new SPRoleMapping( new SPRole( m_owner.Source, sSourceRole ), m_owner.TargetRole( sTargetRole ) ) );
		}
	}

	/// <summary>A user or group of the source node with its role mappings.</summary>
	public partial class SPPartyMapping
	{
		internal SPPartyMapping( SPParty party, SPRoleMappingCollection roleMappings )
		{
			Party = party;
			RoleMappingCollection = roleMappings;
		}

		public SPParty Party { get; private set; }

		public SPRoleMappingCollection RoleMappingCollection { get; private set; }
	}

	/// <summary>
	/// The parties of a source node (web or list) and, for each, which role of the target node each of its
	/// source roles becomes. Indexed by a user's login or a group's name; enumerates SPPartyMapping.
	/// </summary>
	public partial class SPPartyMappingCollection : IEnumerable
	{
		/// <summary>The target role of a source role that the target does not have: the party is left out there.</summary>
		public const string DoNotMigrate = "Do Not Migrate";

		private List<SPPartyMapping> m_mappings = new List<SPPartyMapping>();

		public SPPartyMappingCollection( SPNode source, SPNode target )
		{
			Source = source;
			Target = target;
		}

		public SPNode Source { get; private set; }

		public SPNode Target { get; private set; }

		public int Count
		{
			get { return m_mappings.Count; }
		}

		/// <summary>The parties (SPParty) mapped.</summary>
		public ICollection Keys
		{
			get { return m_mappings.ConvertAll( mapping => mapping.Party ); }
		}

		/// <summary>
		/// The role mappings of the party with that login or group name; a party of the source web that is not
		/// mapped yet is added with none.
		/// </summary>
		public SPRoleMappingCollection this[string sMember]
		{
			get
			{
				SPPartyMapping mapping = m_mappings.Find( m => String.Equals( Key( m.Party ), sMember, StringComparison.OrdinalIgnoreCase ) );
				if ( mapping == null )
				{
					SPWeb web = Source.OwnWeb;
					SPParty party = web.Users[sMember];
					if ( party == null )
					{
						foreach ( SPGroup group in web.Groups )
						{
							if ( String.Equals( group.Name, sMember, StringComparison.OrdinalIgnoreCase ) ) party = group;
						}
					}
					if ( party == null ) throw new ArgumentOutOfRangeException( "sMember", "There is no user or group " + sMember + " on " + web.Address );
					mapping = new SPPartyMapping( party, new SPRoleMappingCollection( this ) );
					m_mappings.Add( mapping );
				}
				return mapping.RoleMappingCollection;
			}
		}

		private static string Key( SPParty party )
		{
			return party is SPUser ? ( (SPUser)party ).LoginName : party.Name;
		}

		/// <summary>The target's role of that name, else one named DoNotMigrate.</summary>
		internal SPRole TargetRole( string sName )
		{
			return Target.Roles[sName] ?? new SPRole( Target, DoNotMigrate );
		}

		/// <summary>
		/// Reads the role assignments of the source node and maps each party's role to the target's role of the
		/// same name.
		/// </summary>
		public void BuildMappingFromSource()
		{
			m_mappings.Clear();
			foreach ( XmlNode permission in Source.ReadPermissions().SelectNodes( "*[local-name()='Permission']" ) )
			{
				bool bUser = String.Equals( permission.Attributes["MemberIsUser"].Value, "True", StringComparison.OrdinalIgnoreCase );
				string sMember = permission.Attributes[bUser ? "UserLogin" : "GroupName"].Value;
				string sRole = permission.Attributes["RoleName"].Value;
				SPRoleMappingCollection roles = this[sMember];
				if ( !roles.Exists( r => r.Source.Name == sRole ) ) roles.Add( sRole, sRole );
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_mappings.GetEnumerator();
		}
	}
}
