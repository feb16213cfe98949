/// <summary>
/// Parameterless delegate that returns nothing, for any matching action.
/// </summary>
internal delegate void VoidCallback();
