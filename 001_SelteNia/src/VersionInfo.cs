/*
 * On Awake, reads the version resource into the static VERSION and shows the version and build on
 * the label; VERSION is null until that runs.
 */
using TMPro;
using UnityEngine;

public class VersionInfo : MonoBehaviour
{
    public static string VERSION;

    void Awake()
    {
        var buildver = Resources.Load<TextAsset>("Text/version");
        string ver = buildver.text.Trim();
        VERSION = ver;
        ver += "\nBuild: " + Resources.Load<TextAsset>("Text/build").text;
        GetComponent<TMP_Text>().SetText(ver);
    }
}
