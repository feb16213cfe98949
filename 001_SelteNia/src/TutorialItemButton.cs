/*
 * A list button for one tutorial. Load sets the title from the first header and picks seen or
 * unseen sprites from saved progress. A click requests the tutorial on demand and switches to the
 * seen look, and while enabled the button returns to unseen when tutorials are reset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialItemButton : MonoBehaviour
{
	public TMP_Text TitleText;

	TutorialItemId itemId;

	public Image Icon;
	public Image Background;

	public Sprite SeenIcon;
	public Sprite UnseenIcon;

	public Sprite SeenBackground;
	public Sprite UnseenBackground;

	public void Load(TutorialItemSO item)
	{
		TitleText.SetText(item.Header[0]);
		itemId = item.Id;

		if (Progression.IsTutorialSeen(itemId))
			SetSeenSprites();
		else
			SetUnseenSprites();

		this.GetComponent<Button>().onClick.AddListener(ButtonClicked);
	}

	void SetSeenSprites()
	{
		Icon.sprite = SeenIcon;
		Background.sprite = SeenBackground;
	}

	void SetUnseenSprites()
	{
		Icon.sprite = UnseenIcon;
		Background.sprite = UnseenBackground;
	}

	void ButtonClicked()
	{
		Msg.Trigger("msg.on_tutorial_show_on_demand", (int)itemId);
		SetSeenSprites();
	}

	private void OnEnable()
	{
		Msg.Subscribe("msg.on_tutorials_reset", this.SetUnseenSprites);
	}
	private void OnDisable()
	{
		Msg.Unsubscribe("msg.on_tutorials_reset", this.SetUnseenSprites);
	}
}
