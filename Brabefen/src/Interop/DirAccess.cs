using System;
using System.IO;
using System.Collections;

namespace Brabefen.Interop
{
	/// <summary>
	/// File system access for MLFileInfo and MLDirectoryInfo, answering in the shape of the Windows
	/// find data. Written over System.IO so that it runs on every platform.
	/// </summary>
	public sealed class DirAccess
	{
		private DirAccess()
		{
		}

		/// <summary>
		/// What a find operation says of one entry.
		/// </summary>
		public struct WIN32_FIND_DATA
		{
			public FileAttributes dwFileAttributes;
			public long ftCreationTime;
			public long ftLastAccessTime;
			public long ftLastWriteTime;
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
			public string cFileName;
		}

		/// <summary>
		/// Returns the find data of a file or directory; cFileName is "" when there is none.
		/// </summary>
		public static WIN32_FIND_DATA GetData( string fullPath )
		{
			WIN32_FIND_DATA data = new WIN32_FIND_DATA();
			data.cFileName = "";
			FileSystemInfo info;
			if ( File.Exists( fullPath ) )
			{
				info = new FileInfo( fullPath );
			}
			else if ( Directory.Exists( fullPath ) )
			{
				info = new DirectoryInfo( fullPath );
			}
			else
			{
				return data;
			}
			data.cFileName = info.Name;
			data.dwFileAttributes = info.Attributes;
			data.ftCreationTime = info.CreationTime.ToFileTime();
			data.ftLastAccessTime = info.LastAccessTime.ToFileTime();
			data.ftLastWriteTime = info.LastWriteTime.ToFileTime();
			FileInfo file = info as FileInfo;
			if ( file != null )
			{
				data.nFileSizeHigh = ( uint ) ( file.Length >> 32 );
				data.nFileSizeLow = ( uint ) ( file.Length & 0xFFFFFFFF );
			}
			return data;
		}

		/// <summary>
		/// Returns the subdirectories of a directory as MLDirectoryInfo objects.
		/// </summary>
		public static ArrayList GetDirectories( MLDirectoryInfo directory )
		{
			ArrayList list = new ArrayList();
			foreach ( string path in Directory.GetDirectories( directory.FullName ) )
			{
				list.Add( new MLDirectoryInfo( path, GetData( path ) ) );
			}
			return list;
		}

		/// <summary>
		/// Returns the files of a directory as MLFileInfo objects.
		/// </summary>
		public static ArrayList GetFiles( MLDirectoryInfo directory )
		{
			ArrayList list = new ArrayList();
			foreach ( string path in Directory.GetFiles( directory.FullName ) )
			{
				list.Add( new MLFileInfo( path, GetData( path ) ) );
			}
			return list;
		}

		public static FileStream OpenFile( MLFileInfo file )
		{
			return new FileStream( file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read );
		}

		public static FileStream CreateAndOpen( MLFileInfo file )
		{
			return new FileStream( file.FullName, FileMode.Create, FileAccess.ReadWrite, FileShare.None );
		}

		public static void Delete( MLFileInfo file )
		{
			File.Delete( file.FullName );
		}
	}
}
