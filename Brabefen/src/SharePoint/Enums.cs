namespace Brabefen.SharePoint
{
	/// <summary>
	/// What a node of the explorer tree is.
	/// </summary>
	public enum SPNodeType
	{
		SPServer,
		SPSite,
		SPWeb,
		SPArea,
		SPMySites,
		SPGenericList,
		SPFolder,
		List,
		ListView
	}

	/// <summary>
	/// Kinds of list. The first values are SharePoint's list base types (0 generic list, 1 document
	/// library, 3 discussion board, 4 survey, 5 issue); the others are kinds that the program tells
	/// apart by template.
	/// </summary>
	public enum ListType
	{
		GenericList = 0,
		DocumentLibrary = 1,
		DocLib = DocumentLibrary,
		DiscussionBoard = 3,
		Discussion = DiscussionBoard,
		Survey = 4,
		Issue = 5,
		Calendar = 100,
		FolderList,
		DataSources,
		XSurvey,
		WebPageLibrary,
		Custom
	}

	/// <summary>
	/// The server templates of lists, with SharePoint's template numbers.
	/// </summary>
	public enum ServerTemplate
	{
		Any = -1,
		GenericList = 100,
		DocumentLibrary = 101,
		Survey = 102,
		Links = 103,
		Announcements = 104,
		Contacts = 105,
		Events = 106,
		Tasks = 107,
		DiscussionBoard = 108,
		PictureLibrary = 109,
		DataSources = 110,
		XMLForm = 115,
		FormLibrary = XMLForm,
		MasterPageCatalog = 116,
		WikiPageLibrary = 119,
		BlogPosts = 301,
		BlogComments = 302,
		BlogCategories = 303,
		IssueTracking = 1100
	}

	/// <summary>
	/// How a field value is given: Raw/Original/Serialized/Serialization/IDRaw the wire form
	/// ("3;#Name" for lookups and users), Native the typed value (DateTime, double, bool, int),
	/// String/Text the text a user reads (lookup IDs left out), Url the address of a URL value.
	/// </summary>
	public enum SPValueType
	{
		Raw,
		Original,
		Serialized,
		Serialization,
		IDRaw,
		Native,
		String,
		Text,
		Url
	}
}
