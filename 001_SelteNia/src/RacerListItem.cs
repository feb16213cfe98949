/*
 * Builds one row of the racer list and handles its edit and delete buttons. Edit stores the racer
 * as Racer.Selected and switches menus. Delete asks for confirmation, then rebuilds the campaign's
 * racer array without this racer and renumbers the players. It then broadcasts the list-update
 * message, which RacerListMenu uses to rebuild every row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class RacerListItem : MonoBehaviour {
	public PlayerIcon PlayerIcon;
	public Button EditBtn;
	public Button DeleteBtn;
	public TMP_Text Name;
	public Image AvatarImage;
	public WithTooltip PlayerTooltip;
	Racer racer;
	public void Load(Racer r) {
		PlayerIcon.Load(r);
		// Sets the GameObject's name to include the racer name, which makes the row easy to find
		// in the hierarchy.
		name = "RacerListItem_" + r.Name;
		racer = r;
		AvatarImage.sprite = CachedResources.LoadAvatar(r.Avatar, true);
		Name.SetText(r.Name);
		EditBtn.onClick.AddListener(EditRacer);
		DeleteBtn.onClick.AddListener(DeleteRacer);
		// The first racer in the campaign list cannot be deleted from this row.
		if (r == Campaign.Current.Racers[0]) {
			DeleteBtn.interactable = false;
		}
	}

	void EditRacer() {
		Racer.Selected = racer;
		Msg.Trigger("msg.on_switch_menu", "Add Racer Menu");
	}

	void DeleteRacer() {
		DialogInput.Instance.ShowConfirmationDialog($"Are you sure you want to remove {racer.Name}?", OnDeleteConfirm, null);
	}

	void OnDeleteConfirm(string a) {
		// The racer array is copied into a list, the racer is removed, and the list is written
		// back as a new array.
		var racers = new List<Racer>(Campaign.Current.Racers);
		racers.Remove(racer);
		Campaign.Current.Racers = racers.ToArray();
		// Player numbers are compacted after the removal, before the update message makes the rows
		// reload.
		Campaign.Current.CompactPlayerNumbers();
		Msg.Trigger("msg.on_campaign_racer_list_update");
	}
}
