using System.Xml;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A document library: a list whose items are files.
	/// </summary>
	public partial class SPLibrary : SPList
	{
		internal SPLibrary( SPWeb web, XmlNode xmlList ) : base( web, xmlList )
		{
		}

		/// <summary>A folder of a library.</summary>
		protected SPLibrary( SPList parent, XmlNode row ) : base( parent, row )
		{
		}

		protected override IFolder NewFolder( XmlNode row )
		{
			return new SPLibraryFolder( this, row );
		}
	}
}
