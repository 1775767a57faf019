namespace Brabefen.SharePoint
{
	/// <summary>A named place of a server that pages and items are told apart by: a site collection.</summary>
	public partial interface IBrabefenName
	{
	}

	public partial class SPSite : IBrabefenName
	{
	}
}
