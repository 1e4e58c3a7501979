namespace Game
{
	/// <summary>
	/// Overlay type to be used with the loading screens.
	/// </summary>
	public enum LoadingOverlayCaptionType
	{
		loadingCaptionType = 0,
		resigningCaptionType, 
        forceForfeitingCaptionType,
        forfeitingCaptionType,
        nudgingCaptionType,

		/// <summary>
		/// Count of caption types (5), not a caption type itself.
		/// </summary>
		loadingOverlayCaptionTypeCount
	};
}
