/// <summary>
/// Rewired action ids of the menu controls, cast to int for the Rewired calls. They sit with the
/// other menu actions the code uses by number: 8 UI horizontal, 13-15 navigation, 16 back.
/// </summary>
public enum Actions
{
	/// <summary>
	/// Shows the tutorial from a menu (in a race the pause action does it).
	/// </summary>
	ShowTutorial = 12,

	/// <summary>
	/// The vertical navigation axis: up is positive, down negative.
	/// </summary>
	UIUp = 13,
	UILeft = 14,
	UIRight = 15
}
