/// <summary>
/// Named <see cref="Const"/> keys of runtime flags read with <c>GameRuntime.GetBool</c>.
/// </summary>
public static class const_bool
{
	/// <summary>
	/// Time is stopped for photo mode. PedestrianInput waits on it exactly where CarInput waits on
	/// <see cref="Const.R_PHOTO_MODE"/>.
	/// </summary>
	public const Const ON_PAUSE = Const.R_PHOTO_MODE;
}
