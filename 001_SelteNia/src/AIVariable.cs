/// <summary>
/// The conditions an AI driving state can be asked about.
/// </summary>
public enum AIVariable
{
    HAS_HIT_TARGET,
    CLOSE_TO_TARGET_TOO_LONG,
    NEED_AMMO_FOR_PED_CANNON
}
