using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The editor's second-level toolbar: one EditorAction button per item of the group that is toggled
/// on in the first-level Toolbar. Hidden while no group fills it.
/// </summary>
public class ToolbarL2 : MonoBehaviour
{
	public static ToolbarL2 Instance;

	/// <summary>
	/// The buttons shown now, keyed by their action name; items that add an object are keyed by the
	/// object they add (their click value, e.g. "HayBale03" or "ObjectGroup").
	/// </summary>
	public static Dictionary<string, EditorAction> CurrentActionsByName = new Dictionary<string, EditorAction>();

	public static bool IsVisible => Instance != null && Instance.gameObject.activeInHierarchy;

	/// <summary>
	/// A button with an EditorAction, its Button, Image and title text.
	/// </summary>
	public EditorAction ActionPrefab;

	void Awake()
	{
		Instance = this;
		CurrentActionsByName.Clear();
	}

	void Start()
	{
		if (CurrentActionsByName.Count == 0)
			gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			CurrentActionsByName.Clear();
		}
	}

	public void ClearItems()
	{
		for (int i = 0; i < transform.childCount; i++)
			Destroy(transform.GetChild(i).gameObject);
		CurrentActionsByName.Clear();
	}

	public void SetItems(List<TrackMenuItemData> items)
	{
		foreach (var item in items)
		{
			var action = Instantiate(ActionPrefab, transform);
			action.transform.localScale = Vector3.one;
			action.gameObject.SetActive(true);
			action.Initialize(item);
			var key = item.EditorAction == "AddObject" ? item.ClickEventValue : item.EditorAction;
			if (!string.IsNullOrEmpty(key))
				CurrentActionsByName[key] = action;
		}
	}
}
