using System;
using System.Xml;

namespace Brabefen.Data
{
	/// <summary>
	/// Object implements IXmlable if it can output a Xml representation of the object and/or populate the object's 
	/// data from an Xml stream.
	/// </summary>
	public interface IXmlable
	{
		/// <summary>
		/// This function must be implemented by an object which supports serialization via the IXmlable interface.
		/// </summary>
		/// <returns>an string hold the serialized obejct.</returns>
		string ToXml();

		/// <summary>
		/// This function must be implemented by an object which supports serialization via the IXmlable interface.
		/// </summary>
		/// <param name="writer"></param>
		void ToXml( XmlWriter writer );	

		/// <summary>
		/// This function must be implemented by an object which supports serialization via the IXmlable interface.
		/// </summary>
		/// <param name="sXml">The string holding the Xml value.</param>
		void FromXml( string sXml );

		/// <summary>
		/// This function must be implemented by an object which supports serialization via the IXmlable interface.
		/// </summary>
		/// <param name="node"></param>
		void FromXml( XmlNode node );

		/// <summary>
		/// This function must be implemented by an object which supports the IXmlable interface.  This function 
		/// allows the objects to compare themselves for a "deep" compare rather than just checking if they are the 
		/// same object in memory.
		/// </summary>
		/// <param name="xmlable">the IXmlable object compare this object to.</param>
		/// <returns>boolean indicating if the objects are equal or not.</returns>
		bool IsEqual( IXmlable xmlable );
	}
}
