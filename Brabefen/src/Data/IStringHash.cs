namespace Brabefen.Data
{
	/// <summary>
	/// Allows a class to be uniquely identified...
	/// </summary>
	public interface IStringHash
	{        
		//This function will return if the string key is contained in this object
		bool ContainsKey( string strKey ); 
    }
}
