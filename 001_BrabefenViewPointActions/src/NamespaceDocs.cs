// Namespaces that the program's files import and that hold none of the types they use.

namespace Brabefen.CodePlex.SharePoint.Solutions
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.CodePlex.SharePoint.Solutions.SPItems
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.CodePlex.SharePoint.Solutions.Scanning
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.ComponentModel
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.ContentDatabases
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.ContentDatabases.ApplicationStates
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.ContentDatabases.SharePoint20072010
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.DataMappings.Logical
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.DataStructures
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.DataStructures.Generic
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Events
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Formatters
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Interfaces
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Metabase
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Migration
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Migration.Options
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Migration.SharePoint
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Options
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Passport
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Permissions
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Permissions.SharePoint
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Search
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Search.SharePoint
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Security
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Security.Permissions
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.Adapters
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.Collections
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.Common
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.ConnectionLimits
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.ControlHelpers
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.ControlHelpers.ManagementGroup
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.EnterpriseFarmTypes
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.Events
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.Filters
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.History
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.Migration
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.Mutators
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.RPC.ContentTypes
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.RPC.SOAP
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.RPC.SPDataTransferService
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.RPC.Users
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.RPC.WebServices.Portal
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.RPC.WebServices.UserProfileService
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.RPC.WebServices.WPListView
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.RPC.WebServices.WebPartPages.Faults
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.Tools.Migration
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.User101
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.SharePoint.Wizards
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Transfer
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.UI.WinForms
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.UI.WinForms.ControlPanel.Selection
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.UI.WinForms.Dialogs
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.UI.WinForms.Widgets
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Validations
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.ViewPoint.Actions.Modules
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.ViewPoint.Actions.Options
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.ViewPoint.Actions.Properties
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.ViewPoint.Controls
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.ViewPoint.UserControls.SPUserControls.Modeling
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}

namespace Brabefen.Web.Services
{
	/// <summary>Imported by the actions and dialogs; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}
namespace SP
{
	/// <summary>Imported by SPEditListFiltersDialog; none of its types is used.</summary>
	public static class NamespaceDoc
	{
	}
}
