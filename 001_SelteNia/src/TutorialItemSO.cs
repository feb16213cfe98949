/*
 * Asset data for one tutorial, with header, text and image arrays indexed by page.
 */
using UnityEngine;

[System.Serializable]
public class TutorialItemSO : ScriptableObject
{
	public TutorialItemId Id;
	public bool IsRequired;
	public string[] Header;
	public string[] WallOfText;
	public Sprite[] TutorialImage;
	public bool IsForEditor = false;
}
