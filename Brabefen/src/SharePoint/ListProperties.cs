/*
 * Copies a list's settings into read-only properties once, at construction, reading the boolean
 * flags from attribute text. Only EnableVersioning and EnableModeration can be set afterwards, so
 * a clone can be changed without touching the original.
 */
using System;
using System.Globalization;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A snapshot of a list's settings, as GetList gives them.
	/// </summary>
	public partial class ListProperties
	{
		internal ListProperties( SPList list )
		{
			Title = list.DisplayName;
			GUID = list.GUID;
			BaseType = list.BaseType;
			ServerTemplate = list.ServerTemplate;
			// A missing DocTemplateUrl becomes "" rather than null.
			TemplateName = list.Attribute( "DocTemplateUrl" ) ?? "";
			AllowDelete = IsTrue( list.Attribute( "AllowDeletion" ) );
			EnableVersioning = IsTrue( list.Attribute( "EnableVersioning" ) );
			EnableModeration = IsTrue( list.Attribute( "EnableModeration" ) );
			MultipleDataList = IsTrue( list.Attribute( "MultipleDataList" ) );
			// ParseExact throws when Modified is missing or does not match "yyyyMMdd HH:mm:ss"
			// exactly.
			DateModified = DateTime.ParseExact( list.Attribute( "Modified" ), "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture );
		}

		private static bool IsTrue( string sValue )
		{
			// Ignores case, so "TRUE" counts as true. Null, "1" or any other text is false.
			return String.Equals( sValue, "True", StringComparison.OrdinalIgnoreCase );
		}

		public string Title { get; private set; }

		public string GUID { get; private set; }

		public ListType BaseType { get; private set; }

		public ServerTemplate ServerTemplate { get; private set; }

		/// <summary>URL of the list's document template, below the list ("Forms/template.doc").</summary>
		public string TemplateName { get; private set; }

		public bool AllowDelete { get; private set; }

		public bool MultipleDataList { get; private set; }

		public DateTime DateModified { get; private set; }

		public bool EnableVersioning { get; set; }

		public bool EnableModeration { get; set; }

		/// <summary>
		/// A shallow copy is enough because every property holds a string, enum, bool or DateTime.
		/// </summary>
		public ListProperties Clone()
		{
			return (ListProperties)MemberwiseClone();
		}
	}
}
