using System;
using System.IO;

namespace Brabefen.Interop
{
	/// <summary>
	/// Common base of MLFileInfo and MLDirectoryInfo: the path of a file system entry and what its
	/// find data says of it.
	/// </summary>
	public abstract class MLFileSystemObjectInfo
	{
		protected bool m_bExists;
		private string m_fullPath;
		private string m_name;
		private FileAttributes m_attributes;
		private DateTime m_creationTime;
		private DateTime m_lastAccessTime;
		private DateTime m_lastWriteTime;

		/// <summary>
		/// Full path of the entry, without a trailing separator.
		/// </summary>
		public string FullPath
		{
			get { return m_fullPath; }
			set
			{
				m_fullPath = value;
				if ( m_fullPath.Length > 1 )
				{
					m_fullPath = m_fullPath.TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
				}
				m_name = Path.GetFileName( m_fullPath );
			}
		}

		public string FullName
		{
			get { return m_fullPath; }
		}

		public string Name
		{
			get { return m_name; }
		}

		public bool Exists
		{
			get { return m_bExists; }
		}

		public FileAttributes Attributes
		{
			get { return m_attributes; }
		}

		public DateTime CreationTime
		{
			get { return m_creationTime; }
		}

		public DateTime LastAccessTime
		{
			get { return m_lastAccessTime; }
		}

		public DateTime LastWriteTime
		{
			get { return m_lastWriteTime; }
		}

		/// <summary>
		/// Loads the name, attributes and times of the find data.
		/// </summary>
		protected virtual void LoadData( DirAccess.WIN32_FIND_DATA data )
		{
			m_name = data.cFileName;
			m_attributes = data.dwFileAttributes;
			m_creationTime = DateTime.FromFileTime( data.ftCreationTime );
			m_lastAccessTime = DateTime.FromFileTime( data.ftLastAccessTime );
			m_lastWriteTime = DateTime.FromFileTime( data.ftLastWriteTime );
		}
	}
}
