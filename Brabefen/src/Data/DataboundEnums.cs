using System;

namespace Brabefen.Data
{
	/// <summary>
	/// This enum descibe the various DateRange filters, which can be Before, After or Between	
	/// </summary>
	public enum DateRangeOperator
	{
		/// <summary>
		/// None is the first member and so the default value (0), meaning no date filter.
		/// </summary>
		None,
		Before,
		After,
		Between

	}

	/// <summary>
	/// This enum defines the sizes for files and sizes for file filters.
	/// </summary>
	public enum FileSizeUnit
	{
		///<summary>Byte</summary>
		B, 
		///<summary>Kilobyte</summary>
		KB, 
		///<summary>Megabyte</summary>
		MB
	}

	/// <summary>
	/// The various methods for determining that the file satisfies the given storage capacity rules.
	/// </summary>
    public enum FillFactorLevel
    {
        /// <summary>Storage is full.</summary>
        Full,
        /// <summary>Storage is partially full.</summary>
        PartiallyFull,
        /// <summary>Storage is empty.</summary>
        Empty
    }
}
