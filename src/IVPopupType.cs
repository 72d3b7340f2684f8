/// <summary>
/// Popup presentation modes; OverlayPopup is 0 and therefore the default.
/// </summary>
public enum IVPopupType
{
	OverlayPopup,
	CameraPopup,
	Auto
}
