/// <summary>
/// Value-type IPerson holding a name, avatar, formal and informal titles, voice pitch, and a curse
/// probability and harshness. The getters return the stored fields, the gender prefix is always
/// "Mr.", and insults are built by RandomText from the agent's two curse settings.
/// </summary>
public struct GovernmentAgent : IPerson {
    public string Name;
    public string Avatar;
    public string FormalTitle;
    public string InformalTitle;
    public float VoicePitch;

    public float CurseProbability;
    public float CurseHarshness;

    public float GetVoicePitch() {
        return VoicePitch;
    }

    public GovernmentAgent(string name, string formalTitle, string informalTitle, string avatar, float voicePitch, float curseProb, float curseHarshness) {
        Name = name;
        FormalTitle = formalTitle;
        InformalTitle = informalTitle;
        Avatar = avatar;
        VoicePitch = voicePitch;
        CurseProbability = curseProb;
        CurseHarshness = curseHarshness;
    }

    /// <summary>
    /// Passes true for the singular form only when there is exactly one target.
    /// </summary>
    public string RandomShortInsult(int amountOfTargets) {
        return RandomText.RandomShortInsult(amountOfTargets == 1, CurseProbability, CurseHarshness);
    }

    public string GetName() {
        return Name;
    }

    public string GetAvatar() {
        return Avatar;
    }

    public string GetFormalTitle() {
        return FormalTitle;
    }

    public string GetInformalTitle() {
        return InformalTitle;
    }

    public string GetGenderPrefix() {
        return "Mr.";
    }
}
