/*
 * Stuck paper sprite that picks a random look, counts down its TTL, then fades out over its last
 * second and destroys itself.
 */
using UnityEngine;
using UnityEngine.Scripting;

public class WeaponMadFaxPaper : MonoBehaviour
{
	public Sprite[] PaperSprites;

	private SpriteRenderer sr;

	public float TTL;

	private void Start()
	{
		sr = GetComponent<SpriteRenderer>();
		sr.sprite = PaperSprites[Random.Range(0, PaperSprites.Length)];
	}

	private void Update()
	{
		TTL -= Time.deltaTime;
		if (TTL <= 1f)
		{
			// Disabling stops Update, so the fade tween is started only once.
			base.enabled = false;
			LeanTween.alpha(base.gameObject, 0f, 1f).setOnComplete((System.Action)delegate
			{
				Object.Destroy(base.gameObject);
			});
		}
	}
}
