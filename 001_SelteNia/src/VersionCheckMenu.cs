/*
 * A menu that asks an update server for the latest game version and shows the result. Update waits
 * for loading to finish, checking every 23rd frame, and then requests the version text once. If a
 * newer version exists, the changelog is fetched, the entries since this build are listed, and the
 * menu is switched to. Once the menu has been shown, the static flag stops all further checks for
 * the session.
 */
using System.Collections;
using System.Diagnostics;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

public class VersionCheckMenu : BaseMenu
{
    private static bool seenNewVersion;
    private bool versionLoadRequested;
    private const string VERSION_URL = "https://game-updates.example/rally/version.txt";
    private const string CHANGELOG_URL = "https://game-updates.example/rally/changelog.txt";
    public TMP_Text NewChangesText;
    public TMP_Text CheckHeaderText;

    string newVersion;

    protected override void OnSwitchedIn()
    {
        seenNewVersion = true;
    }

    void Update()
    {
        if (seenNewVersion)
        {
            return;
        }
        
        if (versionLoadRequested)
        {
            return;
        }
        
        if (Time.frameCount % 23 != 0)
        {
            return;
        }

        if (CachedResources.IsLoading || LoadingScreen.Instance.IsVisible)
        {
            return;
        }

        // Set before the coroutine starts, so only one request is made. OnDisable leaves it set,
        // so this instance never retries.
        versionLoadRequested = true;
        StartCoroutine(CheckVersion());
    }

    IEnumerator CheckVersion()
    {
        yield return ResourceUtils.LoadUrlAsText(VERSION_URL, OnVersionLoaded, OnLoadFail);
    }

    void OnVersionLoaded(string version)
    {
        Debug.LogWarningFormat("Got version: {0}", version);
        newVersion = version;

        // string.Compare orders the strings as text; a positive result means the remote version
        // sorts after this build's, as 1.2.1 does against 1.2.0.
        if (string.Compare(version, VersionInfo.VERSION) > 0)
        {
            CheckHeaderText.SetText("UPDATES AVAILABLE");
            NewChangesText.SetText(string.Format("Trying to load changelog from URL:\n{0}", CHANGELOG_URL));
            // new version available
            StartCoroutine(LoadChangelog());
        }
        else
        {
            Debug.LogFormat("Game version is up to date: {0}", version);
            StringBuilder sb = new StringBuilder();
            string myVersion = VersionInfo.VERSION;
            sb.Append("Latest version: ");
            sb.AppendLine(newVersion);
            sb.Append("This version: ");
            sb.AppendLine(myVersion);
            NewChangesText.SetText(sb.ToString());
            CheckHeaderText.SetText("UP TO DATE");
        }
    }

    IEnumerator LoadChangelog()
    {
        yield return ResourceUtils.LoadUrlAsText(CHANGELOG_URL, OnChangelogLoaded, OnLoadChangelogFail);
    }

    void OnLoadFail(UnityWebRequest req)
    {
        // Only the version request uses this handler. A changelog failure keeps the
        // updates-available header.
        CheckHeaderText.SetText("COULD NOT CHECK FOR UPDATES");
        NewChangesText.SetText(
            string.Format(
                "Could not get version information or changelog.\n\nThere is no network connection, application is firewalled, or server is down.\n\nURL:\n{0}\n\nError details:\n{1}",
                req.url, req.error));
    }

    void OnLoadChangelogFail(UnityWebRequest req)
    {
        NewChangesText.SetText(
            string.Format(
                "There is a newer version: {0}.\n\nHowever downloading changelog has failed.\n\nURL:\n{1}\n\nError details:\n{2}",
                newVersion, req.url, req.error));
    }

    void OnChangelogLoaded(string changelog)
    {
        StringBuilder overrideText = new StringBuilder();
        StringBuilder changes = new StringBuilder();
        string myVersion = VersionInfo.VERSION;
        overrideText.Append("Latest version: ");
        overrideText.AppendLine(newVersion);
        overrideText.Append("This version: ");
        overrideText.AppendLine(myVersion);
        var lines = changelog.Split('\n');
        int newLines = 0;
        int newChanges = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            var line = lines[i];
            // Lines are taken from the top until one contains this build's version, so the newest
            // entries must come first.
            if (line.Contains(myVersion))
            {
                break;
            }

            if (line.StartsWith("-"))
            {
                newChanges++;
            }

            newLines = i;
            changes.AppendLine(line);
        }

        if (newLines == 0)
        {
            overrideText.AppendLine("No new changes, or changelog not updated:");
            overrideText.AppendLine(CHANGELOG_URL);
        }
        else
        {
            overrideText.Append("New Changes: ");
            overrideText.Append(newChanges);
            overrideText.AppendLine();
            overrideText.AppendLine();
            overrideText.Append(changes);
        }

        NewChangesText.SetText(overrideText.ToString());
        SwitchToMenu(MenuName);
    }

    void OnEnable()
    {
        SubscribeMenuEvents();
    }

    void OnDisable()
    {
        CancelInvoke();
        StopAllCoroutines();
        UnsubscribeMenuEvents();
    }
}
