/*
 * Serializable toolbar menu definitions. Each group carries an Id, which Toolbar turns into
 * "msg.on_ed_" plus that Id, along with a label, shortcut, icon, collider switch and its items, or
 * a flag for no submenu.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class TrackEditorData {
	public List<TrackMenuGroupData> MenuGroups = new List<TrackMenuGroupData>();
}

[Serializable]
public class TrackMenuGroupData {
	public string Id;
	public string Name;
	public string Shortcut;
	public string Image;
	public string SwitchCollider;
	public List<TrackMenuItemData> MenuItems = new List<TrackMenuItemData>();
	public bool NoSubMenu;
}

[Serializable]
public class TrackMenuItemData {
	public string Name;
	public string Image;
	public string EditorAction;
	public string ClickEvent;
	public string ClickEventValue;
	public bool IsTool;
	public bool Colorize;
	public string Tooltip;
}
