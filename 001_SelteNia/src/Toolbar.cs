/*
 * Builds the track editor toolbar at startup. It loads the editor menu data and, for each menu
 * group, creates a button under this object and labels it with the group's shortcut and name. It
 * then wires the button's toggle and second-level menu components to the group's message, icon and
 * items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class Toolbar : MonoBehaviour {

	public GameObject MenuItemButtonPrefab;

	void Start () {
		GameResources.Instance.LoadTrackEditorData();

		foreach ( var mg in GameResources.Instance.TrackEditorData.MenuGroups ) {
			AddMenuGroup(mg);
		}
	}

	private void AddMenuGroup(TrackMenuGroupData menuGroup)
	{
		var btn = GameObject.Instantiate(MenuItemButtonPrefab);
		btn.name = "Btn_" + menuGroup.Name;
		btn.transform.SetParent(transform);
		btn.transform.localScale = Vector3.one;

		var comp = btn.GetComponent<TrackEditorToggleButton>();
		var l2menu = btn.GetComponent<TrackEditorL2MenuButton>();
		// A shortcut of "Alpha3" on a group named Roads shows as "[3] Roads".
		btn.GetComponentInChildren<TMP_Text>().text = string.Format("[{0}] {1}", menuGroup.Shortcut.Replace("Alpha", ""), menuGroup.Name);

		comp.Message = "msg.on_ed_" + menuGroup.Id;
		comp.SwitchCollider = menuGroup.SwitchCollider;
		comp.Icon.sprite = Resources.Load<Sprite>(menuGroup.Image);
		comp.Shortcut = menuGroup.Shortcut;
		comp.enabled = true;

		if ( menuGroup.NoSubMenu ) {
			// Groups without a submenu lose their second-level menu component entirely.
			Destroy(l2menu);
		} else {
			l2menu.Message = "msg.on_ed_" + menuGroup.Id;
			l2menu.SubscribeAction();
			l2menu.MenuItems = new List<TrackMenuItemData>(menuGroup.MenuItems);
			l2menu.enabled = true;
		}

		btn.SetActive(true);
		comp.Initialize();
	}
}
