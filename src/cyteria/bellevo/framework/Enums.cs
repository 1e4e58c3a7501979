namespace cyteria.bellevo.framework
{
	public enum Authenticator
	{
		ANONYMOUS,
		ORIGIN,
		FACEBOOK,
		WAITING,
		NONE
	}

	/// <summary>
	/// base views are associated with one of these layers
	/// </summary>
	public enum CanvasLayer
	{
		/// <summary>
		/// Values are spaced by 100, which leaves room for layers like PriorityPopupViewLayer (250)
		/// to fit between existing ones.
		/// </summary>
		UnknownLayer				= 0,
		ModalViewLayer				= 100,
		PopupViewLayer				= 200,
		PriorityPopupViewLayer		= 250,
		WaiterViewLayer				= 300,
		HUDViewLayer				= 400,
		SystemConsoleLayer			= 900,
	};
}
