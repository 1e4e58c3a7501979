using Network;


/// <summary>
/// Denotes the type of User Interface Test Automation (UITA) capability
/// being executed.
/// </summary>
public enum UIAutomationMode
{
	None = 0,
	Save = 1,
	Execute = 2
	
}

/// <summary>
/// Denotes the target device type.
/// </summary>
public enum UITADeviceType
{
	/// <summary>
	/// No member is 0, so an unset value is neither Undefined (-1) nor a real type; the other UITA
	/// enums below share this.
	/// </summary>
	Undefined = -1,
	iPad = 1,
	Other = 2
}

/// <summary>
/// Denotes the possible UITA event types.
/// </summary>
public enum UITAEventType
{
	Undefined = -1,
	ButtonClick = 1,
	ViewOpened = 2,
	TextInput = 3,
	SliderInput = 4,
	ScreenRotation = 5
}

/// <summary>
/// Denotes the possible UITA orientation types.
/// </summary>
public enum UITAOrientationType
{
	Undefined = -1,
	Landscape = 1,
	Portrait = 2
}
