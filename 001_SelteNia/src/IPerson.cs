/// <summary>
/// A character's titles, name, voice pitch, avatar, gender prefix and random insults.
/// </summary>
public interface IPerson
{
    string GetFormalTitle();
    string GetInformalTitle();
    string GetName();
    float GetVoicePitch();
    string GetAvatar();
    string GetGenderPrefix();
    string RandomShortInsult(int amountOfPeopleBeingInsulted);
}
