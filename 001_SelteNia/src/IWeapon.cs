/// <summary>
/// A car weapon's ammo, fire input, collision handling, dropping, target sighting and graphics
/// scaling.
/// </summary>
public interface IWeapon
{
    float ShotsLeft { get; }
    int ShotsMax { get; }
    string Title { get; }
    bool CanFire { get; }
    bool OnCarCollision(UnityEngine.Collision col);
    void FirePressed();
    void FireReleased();
    void Drop();
    bool TargetInSightFor();
    void SetGraphicsScale(int sortingOrder);
    void RestoreGraphicsScale();
}
