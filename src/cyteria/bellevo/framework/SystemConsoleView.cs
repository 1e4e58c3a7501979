namespace cyteria.bellevo.framework {
	/// <summary>
	/// Console layer. Back is not handled, so the key passes to the views below.
	/// </summary>
	public class SystemConsoleView : BaseView
	{
		#region methods

		public override CanvasLayer CanvasLayer
		{
			get { return CanvasLayer.SystemConsoleLayer; }
		}

		/// <summary>
		/// Defines the console's response on the back key
		/// </summary>
		/// <returns><c>true</c>, if key was handled, <c>false</c> otherwise.</returns>
		public override bool OnBackKey()
		{
            return false;
		}
		#endregion
	}
}
