using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A folder of a list. The folder classes are lists themselves (of the same list), narrowed to the
	/// folder's content.
	/// </summary>
	public interface IFolder
	{
		string Name { get; }

		/// <summary>The folder's path below the list's root folder ("A/B").</summary>
		string FolderPath { get; }

		/// <summary>The node of the folder.</summary>
		SPNode Node { get; }

		ServerTemplate ServerTemplate { get; }

		SPFolderCollection SubFolders { get; }

		/// <summary>The approval status of the folder's item (_ModerationStatus), "" when it has none.</summary>
		string ModerationStatus { get; }

		string ModerationComment { get; }

		/// <summary>Who made and last changed the folder, and when.</summary>
		RPC.Documents.DocumentEditInfo EditInfo { get; }
	}

	/// <summary>A folder of a generic list.</summary>
	public partial class SPFolder : SPList, IFolder
	{
		internal SPFolder( SPList parent, XmlNode row ) : base( parent, row )
		{
		}

		public override SPNodeType Type
		{
			get { return SPNodeType.SPFolder; }
		}

		public string FolderPath
		{
			get { return FolderUrl.Substring( RootList.FolderUrl.Length ).TrimStart( '/' ); }
		}

		public SPNode Node
		{
			get { return this; }
		}

		public string ModerationStatus
		{
			get { return FolderValue( "_ModerationStatus" ); }
		}

		public string ModerationComment
		{
			get { return FolderValue( "_ModerationComments" ); }
		}
	}

	/// <summary>A folder of a document library.</summary>
	public partial class SPLibraryFolder : SPLibrary, IFolder
	{
		internal SPLibraryFolder( SPList parent, XmlNode row ) : base( parent, row )
		{
		}

		public override SPNodeType Type
		{
			get { return SPNodeType.SPFolder; }
		}

		public string FolderPath
		{
			get { return FolderUrl.Substring( RootList.FolderUrl.Length ).TrimStart( '/' ); }
		}

		public SPNode Node
		{
			get { return this; }
		}

		public string ModerationStatus
		{
			get { return FolderValue( "_ModerationStatus" ); }
		}

		public string ModerationComment
		{
			get { return FolderValue( "_ModerationComments" ); }
		}
	}

	/// <summary>The folders directly in a list or folder, by name.</summary>
	public partial class SPFolderCollection : IEnumerable
	{
		private List<IFolder> m_folders;

		internal SPFolderCollection( List<IFolder> folders )
		{
			m_folders = folders;
		}

		public int Count
		{
			get { return m_folders.Count; }
		}

		/// <summary>The folder with that name, or null.</summary>
		public IFolder this[string sName]
		{
			get { return m_folders.Find( folder => String.Equals( folder.Name, sName, StringComparison.OrdinalIgnoreCase ) ); }
		}

		public IEnumerator GetEnumerator()
		{
			return m_folders.GetEnumerator();
		}
	}
}
