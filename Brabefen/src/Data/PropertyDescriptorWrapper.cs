using System;
using System.ComponentModel;

namespace Brabefen.Data
{
	/// <summary>
	/// This is a temporary wrapper class.  Sometimes a DisplayName comes from the base data with not enough 
	/// information in it for the user ... for instance a column from a text file will need to be in the 
	/// form "ColumnXXX" ... this wrapper class is to give a DisplayName which is more readable.
	/// </summary>
	public class PropertyDescriptorWrapper : PropertyDescriptor
	{
		private PropertyDescriptor m_pd;
		private string m_sDisplayName;

        /// <summary>
        /// Constructor.  Initializes a PropertyDescriptorWrapper from a PropertyDescriptor and a display name.
        /// </summary>
        /// <param name="pd">The property descriptor.</param>
        /// <param name="sDisplayName">The display name.</param>
		public PropertyDescriptorWrapper( PropertyDescriptor pd, string sDisplayName ) : base( pd )
		{
			// The null check runs only after base(pd) has already received pd.
			if( pd == null ) throw new Exception( "Property Descriptor cannot be null" );

			m_pd = pd;
			m_sDisplayName = sDisplayName;
		}

        /// <summary>
        /// Gets the display name for this property.
        /// </summary>
        public override string DisplayName
		{
			get
			{
				// A null display name falls back to the wrapped descriptor's name. An empty string
				// is returned as it is.
				if( m_sDisplayName == null ) return m_pd.DisplayName;
				return m_sDisplayName;
			}
		}

		/// <summary>
		/// All members except DisplayName pass straight through to the wrapped descriptor, so
		/// reading, writing and resetting values behave as they do on the original.
		/// </summary>
		public override Type ComponentType
		{
			get{ return m_pd.ComponentType; }
		}		
		
		public override bool IsReadOnly
		{
			get{ return m_pd.IsReadOnly; }
		}

		public override Type PropertyType
		{
			get{ return m_pd.PropertyType; }
		}
		
		public override bool CanResetValue(object component)
		{
			return m_pd.CanResetValue( component );
		}

		public override object GetValue(object component)
		{
			return m_pd.GetValue( component );
		}

		public override void ResetValue(object component)
		{
			m_pd.ResetValue( component );
		}
		
		public override void SetValue(object component, object value)
		{
			m_pd.SetValue( component, value );
		}

		public override bool ShouldSerializeValue(object component)
		{
			return m_pd.ShouldSerializeValue( component );
		}
	}
}
