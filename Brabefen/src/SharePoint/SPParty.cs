using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Brabefen.SharePoint
{
	/// <summary>A user or a group of a site.</summary>
	public abstract partial class SPParty
	{
		protected SPParty( XmlNode xml )
		{
			ID = xml.Attributes["ID"].Value;
			Name = xml.Attributes["Name"].Value;
		}

		public string ID { get; private set; }

		/// <summary>A user's display name, a group's name.</summary>
		public string Name { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>A user, from a &lt;User ID Name LoginName …/&gt; element of UserGroup.asmx.</summary>
	public partial class SPUser : SPParty
	{
		internal SPUser( XmlNode xml ) : base( xml )
		{
			LoginName = xml.Attributes["LoginName"].Value;
			Email = xml.Attributes["Email"] == null ? "" : xml.Attributes["Email"].Value;
		}

		public string LoginName { get; private set; }

		public string Email { get; private set; }
	}

	/// <summary>A group of a site, from a &lt;Group ID Name …/&gt; element of UserGroup.asmx.</summary>
	public partial class SPGroup : SPParty
	{
		internal SPGroup( XmlNode xml ) : base( xml )
		{
		}
	}

	/// <summary>The users of a web, by login.</summary>
	public partial class SPUserCollection : IEnumerable
	{
		private List<SPUser> m_users = new List<SPUser>();

		/// <param name="users">the &lt;Users&gt; element</param>
		internal SPUserCollection( XmlNode users )
		{
			foreach ( XmlNode user in users.ChildNodes )
			{
				if ( user is XmlElement ) m_users.Add( new SPUser( user ) );
			}
		}

		public int Count
		{
			get { return m_users.Count; }
		}

		/// <summary>The user with that login, or null.</summary>
		public SPUser this[string sLoginName]
		{
			get { return m_users.Find( user => String.Equals( user.LoginName, sLoginName, StringComparison.OrdinalIgnoreCase ) ); }
		}

		public IEnumerator GetEnumerator()
		{
			return m_users.GetEnumerator();
		}
	}

	/// <summary>The groups of a web.</summary>
	public partial class SPGroupCollection : IEnumerable
	{
		private List<SPGroup> m_groups = new List<SPGroup>();

		/// <param name="groups">the &lt;Groups&gt; element</param>
		internal SPGroupCollection( XmlNode groups )
		{
			foreach ( XmlNode group in groups.ChildNodes )
			{
				if ( group is XmlElement ) m_groups.Add( new SPGroup( group ) );
			}
		}

		public int Count
		{
			get { return m_groups.Count; }
		}

		/// <summary>The group of this web with the name of another site's group, or null.</summary>
		public SPGroup MapGroup( SPGroup group )
		{
			return m_groups.Find( own => String.Equals( own.Name, group.Name, StringComparison.OrdinalIgnoreCase ) );
		}

		public IEnumerator GetEnumerator()
		{
			return m_groups.GetEnumerator();
		}
	}
}
