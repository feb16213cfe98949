/*
 * Fills one row of the race results from a racer and its stage result. Every BGImages entry gets
 * the human or NPC background, and the row shows position, name, avatar, total and fastest lap
 * times, and drift count with the longest drift. The {0:2} format gives two decimals, so 83.456
 * shows as "83.46s".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaceFinishedItem : MonoBehaviour {
    public Sprite PlayerBG;
    public Sprite NPCBG;
    public Image[] BGImages;
    public Image RacerAvatarImage;
    public TMP_Text POSText;
    public TMP_Text NameText;
    public TMP_Text TimeText;
    public TMP_Text BestLapText;
    public TMP_Text PrizeText;
    public Racer Racer;
    public int Position;

    public void SetData(Racer r, StageResult sr) {
        Racer = r;

        var bgSprite = r.IsHuman ? PlayerBG : NPCBG;

        for (var i = 0; i < BGImages.Length; i++) {
            BGImages[i].sprite = bgSprite;
        }

        POSText.SetText(TextUtils.Position(sr.Position));
        NameText.SetText(r.Name);
        RacerAvatarImage.sprite = CachedResources.LoadAvatar(r.Avatar, true);
        TimeText.SetText("{0:2}s", sr.TotalTime);
        BestLapText.SetText("{0:2}s", sr.FastestLapTime);
        PrizeText.SetText("{0} / {1:2}s", sr.Drifts, sr.LongestDriftTime);
    }
}
