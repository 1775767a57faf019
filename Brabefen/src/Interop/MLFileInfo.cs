using System;
using System.IO;

namespace Brabefen.Interop
{
	/// <summary>
	/// Path-based file information that is built from Windows find data rather than from FileInfo.
	/// </summary>
	public class MLFileInfo : MLFileSystemObjectInfo
	{
		private long m_size;
        private MLDirectoryInfo m_directory;
                
        /// <summary>
        /// Returns an MLDirectoryInfo object representing the current directory.
        /// </summary>
		public MLDirectoryInfo Directory
		{
			get
			{
                if ( m_directory == null )
                {
                    string dirName = FullName;
                    // The directory is found by removing the name and one separator character from
                    // the full path. For example, "C:\a\b.txt" with Name "b.txt" gives "C:\a".
                    m_directory = new MLDirectoryInfo( dirName.Substring( 0, dirName.Length - ( Name.Length + 1 ) ) );
                }
				return m_directory; 
			}
		}
		
		/// <summary>
        /// Returns the file extension for the file defined in this instance of MLFileInfo.
		/// </summary>
		public string Extension
		{
			get
			{
                // The text after the last dot becomes the extension. A name with no dot returns
                // "." plus the whole name, for example "README" gives ".README".
                string[] tokens = Name.Split( new char[] { '.' } );
                return "." + tokens[tokens.Length - 1];
			}
		}

        /// <summary>
        /// Returns the size of the file defined in this instance of MLFileInfo.
        /// </summary>
        public long Length
		{
			get{ return m_size; }
		}

		/// <summary>
        /// Overloaded Constructor.  Initializes an instance of MLFileInfo.  If file exists, 
        /// file name and full path are filled.
		/// </summary>
		/// <param name="fullName">full path of file</param>
		public MLFileInfo( string fullName )
		{
			FullPath = fullName;
			
            DirAccess.WIN32_FIND_DATA data = DirAccess.GetData( FullPath );
            // An empty cFileName means the lookup found nothing. Length then stays 0 and Exists is
            // false.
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
        /// Constructor to initialize an MLFileInfo directly from Windows API Find Data.
		/// </summary>
        /// <param name="fullName">full path of File</param>
        /// <param name="data">Windows API Find Data for File needed to populate MLFileInfo object</param>
        public MLFileInfo( string fullName, DirAccess.WIN32_FIND_DATA data )
		{
			FullPath = fullName;
            m_bExists = true;
            LoadData( data );
        }

        /// <summary>
        /// Returns a System.IO.FileStream object representing the file defined in 
        /// the current instance of MLFileInfo.
        /// </summary>
        /// <returns>FileStream to File</returns>
        public FileStream Open()
        {
           return DirAccess.OpenFile( this );
        }

		/// <summary>
		/// This function will delete the actual file from disk.
		/// </summary>
		public void Delete()
		{
			DirAccess.Delete( this );
		}
        

        /// <summary>
        /// Returns an instance of System.IO.FileStream and CREATES the file defined in this 
        /// instance of MLFileInfo on disk.
        /// </summary>
        /// <returns>FileStream to newly created file</returns>
        public FileStream CreateAndOpen()
        {
            return DirAccess.CreateAndOpen( this );
        }


        /// <summary>
        /// Clears existing data and loads provided Windows API Find Data into the current instance of MLFileInfo.
        /// </summary>
        /// <param name="data">Windows API Find Data to load into current object</param>
        protected override void LoadData( DirAccess.WIN32_FIND_DATA data )
        {
            base.LoadData( data );
            // The high word holds the upper 32 bits of the size.
            m_size = ( ( long ) data.nFileSizeHigh << 32 ) + data.nFileSizeLow;
        }
	}

}
