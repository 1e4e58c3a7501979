
namespace Network
{
	/// <summary>
	/// Payload information for backend json data model.
	/// </summary>
	public interface ICollectionElement
	{
		/// <summary>
		/// ID is the only member a backend collection element must supply.
		/// </summary>
		string ID{ get;}
	}
}
