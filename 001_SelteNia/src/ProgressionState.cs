/*
 * Serializable save data that Progression writes as JSON; its public fields are what gets stored.
 * The private version constants are compared against the stored InputVersion and ConfigVersion, so
 * raising either constant makes Progression reset that part on the next load.
 */
using System.Collections.Generic;

[System.Serializable]
public class ProgressionState
{
	public const int CurrentStatsVersion = 1;
	private const int CurrentInputVersion = 0;
	private const int CurrentConfigVersion = 1;
	public long UpdatedAt;
	public int MaxRacerLevel = 1;

	public string LastUsedAvatarForP1;
	public string LastUsedNameForP1;
	public float LastUsedVoicePitchForP1 = 0.5f;
	
	public int InputVersion;
	public int ConfigVersion;

	public List<TutorialItemId> SeenTutorials = new List<TutorialItemId>();
	public long DailyChallengeLastAttemptedAt;
	
	public bool MigratedDemoDirectory;

	public bool VerifyInputVersion()
	{
		return InputVersion == CurrentInputVersion;
	}

	public bool VerifyConfigVersion()
	{
		return ConfigVersion == CurrentConfigVersion;
	}
	
	public void SetCurrentInputVersion()
	{
		InputVersion = CurrentInputVersion;
	}

	public void SetCurrentConfigVersion()
	{
		ConfigVersion = CurrentConfigVersion;
	}
}
