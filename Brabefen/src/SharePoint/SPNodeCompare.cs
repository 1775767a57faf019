using System;
using System.IO;

namespace Brabefen.SharePoint
{
	/// <summary>What a comparison writes to its report.</summary>
	public enum SPNodeCompareLogOptions
	{
		/// <summary>Only what differs or is missing.</summary>
		Differences,
		/// <summary>Every comparison.</summary>
		All
	}

	public partial class SPNodeCompareOptions
	{
		public SPNodeCompareOptions()
		{
			LoggingOptions = SPNodeCompareLogOptions.Differences;
		}

		/// <summary>Whether the sub-webs of webs are compared too.</summary>
		public bool Recurse { get; set; }

		public SPNodeCompareLogOptions LoggingOptions { get; set; }
	}

	/// <summary>The counts of a comparison; results of several comparisons add up with +.</summary>
	public partial class SPNodeCompareResults
	{
		public int Same { get; set; }

		public int Different { get; set; }

		/// <summary>Lists and sub-webs of the source that the target does not have.</summary>
		public int Missing { get; set; }

		public bool AreSame
		{
			get { return Different == 0 && Missing == 0; }
		}

		public static SPNodeCompareResults operator +( SPNodeCompareResults a, SPNodeCompareResults b )
		{
			SPNodeCompareResults sum = new SPNodeCompareResults();
			sum.Same = ( a == null ? 0 : a.Same ) + ( b == null ? 0 : b.Same );
			sum.Different = ( a == null ? 0 : a.Different ) + ( b == null ? 0 : b.Different );
			sum.Missing = ( a == null ? 0 : a.Missing ) + ( b == null ? 0 : b.Missing );
			return sum;
		}

		public override string ToString()
		{
			return Same + " same, " + Different + " different, " + Missing + " missing";
		}
	}

	public abstract partial class SPNode
	{
		/// <summary>
		/// Compares this node with a copy of it, one report line (ending in CR LF, as SPCompare splits them) each: a web's title, lists (by name) and, with
		/// Recurse, sub-webs (by URL name); a list's title, fields (by name) and item count.
		/// </summary>
		public SPNodeCompareResults CompareTo( SPNode target, SPNodeCompareOptions options, StringWriter writer )
		{
			SPNodeCompareResults results = new SPNodeCompareResults();
			Compare( "Name of " + Address, Name, target.Name, results, options, writer );
			if ( this is SPWeb && target is SPWeb )
			{
				SPWeb web = (SPWeb)this, other = (SPWeb)target;
				foreach ( SPList list in web.Lists )
				{
					SPList copy = other.Lists[list.Name];
					if ( copy == null ) Missing( "List " + list.Name, results, writer );
					else results += list.CompareTo( copy, options, writer );
				}
				if ( options.Recurse )
				{
					foreach ( SPWeb sub in web.SubWebs )
					{
						SPWeb copy = other.SubWebs[sub.URLName];
						if ( copy == null || !String.Equals( copy.URLName, sub.URLName, StringComparison.OrdinalIgnoreCase ) ) Missing( "Site " + sub.URLName, results, writer );
						else results += sub.CompareTo( copy, options, writer );
					}
				}
			}
			else if ( this is SPList && target is SPList )
			{
				SPList list = (SPList)this, other = (SPList)target;
				foreach ( SPPropertyDescriptor field in list.Fields )
				{
					if ( other.Fields.ByName( field.Name ) == null ) Missing( "Field " + field.Name + " of " + list.Name, results, writer );
				}
				Compare( "Items of " + list.Name, list.ListItems.Count.ToString(), other.ListItems.Count.ToString(), results, options, writer );
			}
			return results;
		}

		private static void Compare( string sWhat, string sSource, string sTarget, SPNodeCompareResults results, SPNodeCompareOptions options, StringWriter writer )
		{
			bool bSame = sSource == sTarget;
			if ( bSame ) results.Same++;
			else results.Different++;
			if ( !bSame || options.LoggingOptions == SPNodeCompareLogOptions.All )
			{
				writer.Write( sWhat + ": " + sSource + " | " + sTarget + ( bSame ? " [Same]" : " [Different]" ) + "\r\n" );
			}
		}

		private static void Missing( string sWhat, SPNodeCompareResults results, StringWriter writer )
		{
			results.Missing++;
			writer.Write( sWhat + ": missing on the target\r\n" );
		}
	}
}
