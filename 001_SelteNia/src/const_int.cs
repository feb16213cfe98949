/// <summary>
/// Integer constants: Rewired action ids of the on-foot (pedestrian) controls and setting values.
/// </summary>
/// <remarks>
/// Action ids must match the Rewired input configuration. The ids the code uses elsewhere are:
/// 0 steer, 1 throttle, 2 brake, 4 camera, 5 handbrake, 6 reset, 8 UI horizontal, 11 place,
/// 16 back, 17 camera zoom, 18 nitro, 26 fast forward, 27 fire, 28-37 photo mode, 39/40 undo/redo,
/// 42/43 collider switch, 44 drop weapon. The pedestrian ids other than fast forward appear
/// nowhere else, so they take free ids next to fast forward (19-23).
/// </remarks>
public static class const_int
{
	/// <summary>
	/// The fast-forward action; PedestrianInput checks its binding as
	/// FAST_FORWARD_BINDING_ACTION = 26 and reads the button with this id.
	/// </summary>
	public const int ACTION_RACE_FAST_FORWARD = 26;

	public const int ACTION_PEDESTRIAN_MOVE_HORIZONTAL = 19;
	public const int ACTION_PEDESTRIAN_MOVE_VERTICAL = 20;
	public const int ACTION_PEDESTRIAN_TAKE_PHOTO = 21;
	public const int ACTION_PEDESTRIAN_WAVE = 22;
	public const int ACTION_PEDESTRIAN_CAMERA_ZOOM = 23;

	/// <summary>
	/// Value of ConfigurationState.Vibration when vibration is on (CarInput tests
	/// <c>Vibration != 1</c>).
	/// </summary>
	public const int VIBRATION_ENABLE = 1;
}
