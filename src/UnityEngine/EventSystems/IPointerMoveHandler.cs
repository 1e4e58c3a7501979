namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Produces event when the pointer been moved over existing game object.
	/// </summary>
	public interface IPointerMoveHandler : IEventSystemHandler
	{
		/// <summary>
		/// This method is called when the pointer is moved on this object.
		/// </summary>
		/// <param name="eventData">Current event data.</param>
		void OnPointerMove(PointerEventData eventData);
	}
}
