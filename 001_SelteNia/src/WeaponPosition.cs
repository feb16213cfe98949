/// <summary>
/// Mount points on a car where a weapon can sit.
/// </summary>
public enum WeaponPosition
{
    CENTER_TOP,
    FRONT_BOTTOM,
    FRONT_TOP,
    REAR_BOTTOM,
    REAR_TOP
}
