/*
 * In debug builds, keeps a persistent text overlay. Any code can append to the static `Builder`,
 * and `LateUpdate` shows and clears the collected text in any frame where something was added.
 * Every 100 frames, `Update` appends Rewired status for each player: the playing flag, the last
 * active controller, and the enabled state of each map category. In other builds the object
 * destroys itself in `Awake`, and `Builder` stays null, so callers must null-check it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using TMPro;
using Rewired;

public class DebugView : MonoBehaviour
{
    private TMP_Text debugText;
    
    private static StringBuilder sb = new StringBuilder();
    private static bool IsDisabled = true;

    public static StringBuilder Builder => IsDisabled ? null : sb;
    
    void Awake ()
    {        
        if (!Debug.isDebugBuild)
        {
            DestroyImmediate (gameObject);
            return;
        }
        DontDestroyOnLoad (gameObject);
        DebugView.IsDisabled = false;
        debugText = GetComponentInChildren<TMP_Text>();
    }

    void Update()
    {
        // Status is sampled only on frames whose count is a multiple of 100.
        if (IsDisabled || Time.frameCount % 100 != 0)
            return;
        if (ReInput.isReady)
        {
            for (int a = 0; a < ReInput.players.playerCount; a++)
            {
                Player p = ReInput.players.GetPlayer(a);
                if (p == null)
                    continue;
                Controller lastActive = p.controllers.GetLastActiveController();
                List<string> maps = new List<string>();
                if (lastActive != null)
                {
                    // Each map becomes "\n{category}->{enabled}", and the lines are then joined
                    // with ";".
                    maps = p.controllers.maps.GetMaps(lastActive).Select(m => string.Format("\n{0}->{1}", ReInput.mapping.GetMapCategory(m.categoryId).descriptiveName, m.enabled)).ToList();
                }
                sb.AppendFormat("Rewired P{3}: Playing: {0}, Ctrl: {1}Maps: {2}\n", p.isPlaying, lastActive?.name, string.Join(";", maps), a);
            }
        }
    }

    void LateUpdate()
    {
        // The overlay text is replaced only when something was appended, so the last status stays
        // visible between samples.
        if (sb.Length > 0)
        {
            debugText.SetText(sb.ToString());
            sb.Clear();
        }
    }
}
