using System;
using System.IO;
using System.Collections;

namespace Brabefen.Interop
{
	/// <summary>
	/// Encapsulates the System.IO.DirectoryInfo class to avoid limitations on path length 
	/// of 255 characters.
	/// </summary>
	public class MLDirectoryInfo : MLFileSystemObjectInfo
	{
		/// <summary>
		/// Overloaded Constructor.  Intializes the MLDirectoryInfo 
		/// object and, if the directory exists, builds the fully 
		/// qualified path of the directory and the directory name.
		/// </summary>
		/// <param name="fullName">Directory path</param>
		public MLDirectoryInfo( string fullName )
		{
			FullPath = fullName;
            DirAccess.WIN32_FIND_DATA data = DirAccess.GetData( FullPath );
            // An empty cFileName from GetData is treated as "not found", and the object is then
            // left with only its path set.
            if ( data.cFileName != "" )
            {
                LoadData( data );
                m_bExists = true;
            }
            else
            {
                m_bExists = false;
            }
		}

        /// <summary>
        /// Constructor to initialize an MLDirectoryInfo directly from Windows API Find Data.
        /// </summary>
        /// <param name="fullName">full path of Directory</param>
        /// <param name="data">Windows API Find Data for Directory needed to populate MLDirectoryInfo object</param>
        public MLDirectoryInfo( string fullName, DirAccess.WIN32_FIND_DATA data )
		{
			FullPath = fullName;
            // Existence is assumed because the find data came from an enumeration that already
            // located this entry.
            m_bExists = true;
            LoadData( data );
        }


        /// <summary>
        /// Returns array of MLDirectoryInfos representing the subdirectories in the current directory 
        /// defined in this instance of MLDirectoryInfo.
        /// </summary>
        /// <returns>Array of MLDirectoryInfos representing subdirectories</returns>
	    public MLDirectoryInfo[] GetDirectories()
		{
            MLDirectoryInfo[] directories = null;
            try
            {
                // The standard DirectoryInfo is tried first. DirAccess is used only when it throws
                // PathTooLongException.
                DirectoryInfo info = new DirectoryInfo( FullName );
                DirectoryInfo[] dInfos = info.GetDirectories();
                directories = new MLDirectoryInfo[dInfos.Length];
                int i = 0;
                foreach ( DirectoryInfo dInfo in dInfos )
                {
                    // Each child gets its own GetData lookup through the single-argument
                    // constructor.
                    directories[i] = new MLDirectoryInfo( dInfo.FullName);
                    i++;
                }
            }
            catch ( PathTooLongException )
            {
                //we've got a path length issue
                ArrayList dirs = DirAccess.GetDirectories( this );
                directories = new MLDirectoryInfo[dirs.Count];
                int i = 0;
                foreach ( object dir in dirs )
                {
                    // DirAccess.GetDirectories returns an untyped ArrayList, so each element must
                    // be an MLDirectoryInfo or the cast throws.
                    directories[i] = ( MLDirectoryInfo ) dir;
                    i++;
                }
            }
            return directories;
		}


        /// <summary>
        /// Returns an array of MLFileInfo objects representing the files in the current directory 
        /// defined in this instance of MLDirectoryInfo.
        /// </summary>
        /// <returns>Array of MLFileInfos representing files</returns>
		public MLFileInfo[] GetFiles()
		{
            MLFileInfo[] files = null;
            try
            {
                // Same approach as GetDirectories: the standard classes are tried first and the
                // path-length fallback is used only on PathTooLongException.
                DirectoryInfo info = new DirectoryInfo( FullName );
                FileInfo[] fInfos = info.GetFiles();
                files = new MLFileInfo[fInfos.Length];
                int i = 0;
                foreach ( FileInfo fInfo in fInfos )
                {
                    files[i] = new MLFileInfo( fInfo.FullName );
                    i++;
                }
            }
            catch ( PathTooLongException )
            {
                //we've got a path length issue
                ArrayList fileInfos = DirAccess.GetFiles( this );
                files = new MLFileInfo[fileInfos.Count];
                int i = 0;
                foreach ( object file in fileInfos )
                {
                    // Each element of the ArrayList must be an MLFileInfo or the cast throws.
                    files[i] = ( MLFileInfo ) file;
                    i++;
                }
                return files;
            }
            return files;
        }


    }
}
