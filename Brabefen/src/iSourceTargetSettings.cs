using System.Xml;
using System.ComponentModel;

namespace Brabefen
{
	/// <summary>
	/// This class is the base for a source/target dependancy encapsulator.  It contains 2 string[] members which describe 
	/// properties that can be bound to the mappings.  It also contains the Mappings object and the STMapper.
	/// </summary>
	public abstract class iSourceTargetSettings
	{
		#region Private Members
		/// <summary>
		/// Backing delegate for MappingsChanged. The add and remove accessors change it under a
		/// lock on this instance.
		/// </summary>
		private CollectionChangeEventHandler m_collectionChanged;

		protected string[] m_srcData;
		protected string[] m_tgtData;
        private STMappingCollection m_mappings;
		protected STMapperControl m_mapperControl;

        #endregion //Private Members

        #region Public Members

		/// <summary>
		/// Returns the source array of values.
		/// </summary>
        /// <value>The source array of values.</value>		
        /// <remarks>MUST be treated as and considered READ ONLY.</remarks>
        public abstract string[] SourceData
        { get; }

		/// <summary>
		/// Returns the target array of values.
		/// </summary>
		/// <value>The target array of values.</value>	
        /// <remarks>MUST be treated as and considered READ ONLY.</remarks>
        public abstract string[] TargetData
        { get; }

		/// <summary>
		/// Raised when the mappings changes.
		/// </summary>
		public event CollectionChangeEventHandler MappingsChanged
		{
			// Synchronized locks on the instance, so subscribing and unsubscribing from different
			// threads cannot lose a handler.
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add
			{
				m_collectionChanged += value;
			}

			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove
			{
				m_collectionChanged -= value;
			}
		}                   
        
		/// <summary>
        /// Contains the core STMapping objects (grouped by TYPE) representing the connection (the line in the middle)
        /// between source and target dependancies.
        /// </summary>
        /// <value>The mappings associated with this object.</value>
        public STMappingCollection Mappings
        {
            get
            {
                // Created lazily on first access, so Mappings never returns null, even before
                // FromXml or AddMapping runs.
                if ( m_mappings == null ) m_mappings = new STMappingCollection();
                return m_mappings;
			}
        }
		
		/// <summary>
		/// This control is used for configuring the mappings associated with this object
		/// </summary>
        /// <value>The mapper object associated with this object.</value>
        public virtual STMapperControl Mapper
        {
            get
            {
				// The control is created lazily and receives this object. After DisposeControl
				// sets it to null, the next access builds a fresh control.
				if( m_mapperControl == null ) 
                        m_mapperControl = new STMapperControl( this );
                return m_mapperControl;
            }            
        }
		#endregion //Public Members

        #region Abstract Methods

		/// <summary>
		/// This function will look at the source and target keys provided and return 
		/// an STMapping derived instance.
		/// </summary>
		/// <param name="sourceKey">The source value on the mapping.</param>
		/// <param name="targetKey">The target value on the mapping.</param>
		/// <returns>STMapping derived instance</returns>
		protected abstract STMapping GetMapping( string sourceKey, string targetKey );

        /// <summary>
        /// Sets all of the properties values for this class.
        /// </summary>
        public abstract void InitializeMappings();
        #endregion //Abstract Methods

        #region XML Serialization        

		/// <summary>
		/// Writes the settings and their mappings to an XmlWriter.
		/// </summary>
		/// <param name="writer">The writer to write the xml to.</param>
		public virtual void ToXml( XmlWriter writer )
		{
			// The element name comes from XmlNames.Settings, so the written element is "Mappings"
			// with a Type attribute holding ToString().
			writer.WriteStartElement( XmlNames.Settings );			
			writer.WriteAttributeString( XmlNames.Type, this.ToString() );			
			Mappings.ToXml( writer );
			writer.WriteEndElement();
		}

        /// <summary>
        /// Initializes the mappings from an XmlNode.
        /// </summary>
        /// <param name="node">The source XmlNode.</param>
        public virtual void FromXml( XmlNode node )
		{
			// The search covers node and its descendants only, not the whole owning document.
			// If node holds no MappingCollection element, mapCollNode is null and the next
			// line throws.
			XmlNode mapCollNode = node.SelectSingleNode( "descendant-or-self::MappingCollection" );
			// ".//Mapping" is relative, so only Mapping elements inside this collection are
			// added. Loading twice adds the entries again, and no MappingsChanged event is
			// raised here.
			foreach ( XmlNode mapping in mapCollNode.SelectNodes( ".//Mapping" ) )
			{
				// Each Mapping element must carry both SourceName and TargetName. A missing
				// attribute makes the indexer return null, and .Value then throws.
				string sourceRep = mapping.Attributes["SourceName"].Value;
				string targetRep = mapping.Attributes["TargetName"].Value;	
                
				Mappings.Add( this.GetMapping( sourceRep, targetRep ) );				
			}
        }   
        #endregion //XML Serialization
        
        #region Utility Functions
		/// <summary>
		/// Adds a mapping to the collection.
		/// </summary>
		/// <param name="source">the source name to map.</param>
		/// <param name="target">the target name to map.</param>
        public void AddMapping( string source, string target )
        {
            // Mappings are keyed by source name. A source that is already mapped gets its target
            // changed rather than a second entry, so each source appears at most once.
            if ( Mappings[ source ] != null )
            {
                UpdateMapping( source, target );
                return;
            }
                        
            // GetMapping decides the concrete STMapping type and how the keys are turned into
            // names and tags.
            STMapping newMapping = this.GetMapping( source, target );
            Mappings.Add( newMapping );            
            FireMappingsChanged( CollectionChangeAction.Add, newMapping );            
        }

        /// <summary>
        /// This function will update the mappings based on entries of source and target.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public void UpdateMapping( string source, string target )
        {
            // AddMapping and UpdateMapping call each other, but each one only forwards in the case
            // the other handles directly, so they cannot loop.
            STMapping existingMapping = Mappings[ source ];
            if ( existingMapping == null )
            {
                AddMapping( source, target );
                return;
            }

            // A throwaway mapping is built only to get the target name and tag that the subclass
            // would derive for this key. The existing instance is kept, so outside references stay
            // valid.
            STMapping tmpMapping = this.GetMapping( source, target );

            existingMapping.ChangeTarget( tmpMapping.TargetName, tmpMapping.TargetTag );
            // Refresh, rather than Add, tells listeners that an existing item changed in place.
            FireMappingsChanged( CollectionChangeAction.Refresh, existingMapping );            
        }

		/// <summary>
		/// This function will fire the MappingsChanged event.
		/// </summary>
		/// <param name="changeType">the change type.</param>
		/// <param name="mapping">the mapping that was affected.</param>
		public void FireMappingsChanged( CollectionChangeAction changeType, STMapping mapping )
		{
            //fire event
            if ( m_collectionChanged != null ) m_collectionChanged( this, new CollectionChangeEventArgs( changeType, mapping ) );
        }
        #endregion //Utility Functions

        #region IDisposable Interface
        /// <summary>
        /// Disposes of the mapper control.
        /// </summary>
        public virtual void DisposeControl()
        {
            // This throws if Mapper was never read or if the control was already disposed, because
            // m_mapperControl is null in both cases.
            m_mapperControl.Dispose();
            m_mapperControl = null;
        }
        #endregion //IDisposable Interface

        #region Overridden Object Class Methods

		/// <summary>
		/// Returns the string representation of this object.
		/// </summary>
		/// <returns>the string representation of this object.</returns>
		public override string ToString()
		{
			return base.ToString ();
		}
		#endregion //Overridden Object Class Methods

        #region XmlNames
        /// <summary>
        /// This class has string definitions in it for creation and 
        /// searching purposes.
        /// </summary>
        private class XmlNames
        { 
            // base mappings
			public const string Settings = "Mappings";

            // attributes
			public const string Type = "Type";
		}
		#endregion //XmlNames
	}
}
