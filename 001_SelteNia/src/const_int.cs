/// <summary>
/// Integer constants: Rewired action ids of the on-foot (pedestrian) controls and setting values.
/// </summary>
/// <remarks>
/// Action ids must match the Rewired input configuration. The ids the code uses elsewhere are:
/// 0 steer, 1 throttle, 2 brake, 3 pause, 4 camera, 5 handbrake, 6 reset, 7/9/10 editor zoom and
/// pan, 8 UI horizontal, 11 place, 12-16 menu (16 back), 17 camera zoom, 18 nitro, 26 on-foot
/// pause (UINavigationCrutch pauses on 3 and 26; PedestrianInput checks 26 is bound as CarInput
/// checks 3), 27 fire, 28-37 photo mode, 39/40 undo/redo, 41-43 editor objects, 44 drop weapon.
/// The on-foot ids appear nowhere else by number, so they take free ids (19-24).
/// </remarks>
public static class const_int
{
	/// <summary>
	/// The on-foot fast-forward button (held to speed time up).
	/// </summary>
	public const int ACTION_RACE_FAST_FORWARD = 24;

	public const int ACTION_PEDESTRIAN_MOVE_HORIZONTAL = 19;
	public const int ACTION_PEDESTRIAN_MOVE_VERTICAL = 20;
	public const int ACTION_PEDESTRIAN_TAKE_PHOTO = 21;
	public const int ACTION_PEDESTRIAN_WAVE = 22;
	public const int ACTION_PEDESTRIAN_CAMERA_ZOOM = 23;

	/// <summary>
	/// Value of ConfigurationState.Vibration when vibration is on (CarInput and PedestrianInput
	/// test against it).
	/// </summary>
	public const int VIBRATION_ENABLE = 1;
}
