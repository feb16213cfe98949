/// <summary>
/// A track object that is flagged as pending addition and has a radius.
/// </summary>
public interface ITrackObject
{
    void SetPendingAddition(bool pending);
    float GetRadius();
}
