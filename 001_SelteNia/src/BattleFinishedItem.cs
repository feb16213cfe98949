/*
 * Fills one row of the battle results list from a racer and its stage result: a background sprite
 * picked by whether the racer is human, then the position, frags, name, avatar and damage given.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleFinishedItem : MonoBehaviour
{
    public Sprite PlayerBG, NPCBG;
    public Image[] BGImages;
    public Image RacerAvatarImage;
    public TMP_Text POSText;
    public TMP_Text NameText;
    public TMP_Text KillsText;
    public TMP_Text DamageText;
    public Racer Racer;

    public void SetData(Racer r, StageResult sr)
    {
        Racer = r;
        // A null racer gets the NPC background, an empty name and a null avatar key.
        var spr = r != null && r.IsHuman ? PlayerBG : NPCBG;
        for(int i=0;i<BGImages.Length;i++) 
            BGImages[i].sprite = spr;
        POSText.SetText(TextUtils.Position(sr.Position));
        KillsText.SetText(sr.Frags.ToString());
        NameText.SetText(r != null ? r.Name : string.Empty);
        RacerAvatarImage.sprite = CachedResources.LoadAvatar(r?.Avatar, true);
        DamageText.SetText("{0:2}", sr.CarDamageGiven);
    }
}
