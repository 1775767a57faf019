/*
 * Declares a contract for IXmlable types that can create objects from XML.
 */
namespace Brabefen.Data
{
    public interface IXmlableFactory : IXmlable
    {
        /// <summary>
        /// Returns object, so callers cast the result to the type they expect.
        /// </summary>
        object InstanceFromXml ( string sXml );
    }
}
