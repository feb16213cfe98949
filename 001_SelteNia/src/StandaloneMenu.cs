/*
 * Shows and hides a panel outside the menu switcher by toggling its contents, canvas, CanvasGroup
 * and child MenuObject interaction. Start hides it, and Hide restores the CanvasGroup that Show
 * received.
 */
using UnityEngine;
using UnityEngine.UI;

public class StandaloneMenu : MonoBehaviour
{
	public Button Back;

	[SerializeField]
	private GameObject contents;

	private CanvasGroup cg;
	private CanvasGroup parentCg;
	private Canvas canvas;

#region Unity events
	private void Start()
	{
		cg = GetComponent<CanvasGroup>();
		canvas = GetComponent<Canvas>();
		Hide();
	}

	public void Show(CanvasGroup pCg)
	{
		contents.SetActive(true);

		parentCg = pCg;

		cg.alpha = 1;
		cg.interactable = true;
		cg.blocksRaycasts = true;
		canvas.enabled = true;
		Back.onClick.AddListener(Hide);

		var contr = GetComponentsInChildren<MenuObject>();
		foreach (var c in contr)
			c.RestoreInteraction();
	}

	public void Hide()
	{
		contents.SetActive(false);

		canvas.enabled = false;

		if (cg.alpha > 0)
		{
			cg.alpha = 0;
			cg.interactable = false;
			cg.blocksRaycasts = false;
		}

		// Unity's bool conversion treats an unset or destroyed group as false, so a Hide before
		// any Show skips this block.
		if (parentCg)
		{
			parentCg.interactable = true;
			parentCg.alpha = 1;
		}

		var contr = GetComponentsInChildren<MenuObject>();
		foreach (var c in contr)
			c.DisableInteraction();
	}
#endregion
}
