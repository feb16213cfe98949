/*
 * Scrolls one news entry across its parent and then fades it out and destroys it. Load has to run
 * before Unity calls Start, because Start reads the stored parent width to start the scroll tween.
 * When the scrolled x first goes negative, UpdatePosition starts a single fade. After a 5 second
 * delay the fade takes 3 seconds, and its completion removes the object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class NewsTickerItem : MonoBehaviour {
	public Image AvatarImage;
	public TMP_Text NewsText;
	public float ScrollSpeed = 10;
	CanvasGroup cg;
	RectTransform rekt;
	private float parentWidth;
	public bool IsFadingOut;
	/// <summary>
	/// Stores parentWidth for Start to use. Calling Load after Start has run changes the sprite and
	/// text but does not restart the scroll.
	/// </summary>
	public void Load(NewsTicker.Item item, float parentWidth) {
		AvatarImage.sprite = item.Avatar;
		this.parentWidth = parentWidth;
		NewsText.SetText(item.Text);
	}

	private void Start() {
		cg = GetComponent<CanvasGroup>();
		cg.alpha = 1;
		rekt = GetComponent<RectTransform>();
		rekt.anchoredPosition = new Vector2(-parentWidth, 0);
		// The tween runs from parentWidth to three parent widths left of zero. Example: a width of
		// 400 moves x from 400 to -1200, and setSpeed ties its pace to ScrollSpeed.
		LeanTween.value(gameObject, parentWidth, -parentWidth * 3, 10)
			.setSpeed(ScrollSpeed)
			.setOnUpdate(UpdatePosition);
	}

	private void UpdatePosition(float x) {
		rekt.anchoredPosition = new Vector2(x, 0);
		// IsFadingOut makes sure only one fade tween is started, even though this runs on every
		// scroll update.
		if (!IsFadingOut && x < 0) {
			IsFadingOut = true;
			LeanTween.value(gameObject, 1f, 0f, 3f)
				.setDelay(5)
				.setOnUpdate(UpdateAlpha)
				.setOnComplete(Finish);
		}
	}

	private void UpdateAlpha(float a) {
		cg.alpha = a;
	}

	private void Finish() {
		// Cancels the scroll tween, which may still be running, so that it stops calling
		// UpdatePosition on an object that is being destroyed.
		LeanTween.cancel(gameObject);
		Destroy(gameObject);
	}
}
