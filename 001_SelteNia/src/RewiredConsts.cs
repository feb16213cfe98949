namespace RewiredConsts
{
	/// <summary>
	/// Rewired action ids of the track editor's object controls. Placing is the action the editor's
	/// controller placement uses (11); the two modifiers are the buttons EditorColliderSwitch
	/// listens to (42, 43).
	/// </summary>
	public static class Action
	{
		public const int PlaceObject = 11;
		public const int ObjectRotation = 41;
		public const int CopyObjectModifier = 42;
		public const int DeleteObjectModifier = 43;
	}
}
