/*
 * Shows a start or finish flag outside battle mode, or while the menu demo runs. The flag gets a
 * random sprite once and is sized to the trigger box. A car entering the trigger is reported as
 * crossing the finish, or is reset when its checkpoint check penalizes it.
 */
using UnityEngine;
using SelteNia;

public class StartFinish : MonoBehaviour {

	public bool IsStartForOpenTrack;
	public bool IsFinishForOpenTrack;

	public SpriteRenderer FlagImage;
	public BoxCollider BoxCollider;
	private bool spriteChosen = false;
	public Sprite[] PossibleSprites; 

	void Start ()
	{
		FlagImage.enabled = MenuDemoLogic.IsRunning || !RaceMode.IsBattle;
	}

	public void AdjustSprite() {
		if ( !spriteChosen) {
			FlagImage.sprite = PossibleSprites[UnityEngine.Random.Range(0, PossibleSprites.Length)];
			spriteChosen = true;
		}
		// The flag is 2 units wider than the collider, at a fixed height of 1.5. For example, a
		// collider width of 10 gives a flag width of 12.
		FlagImage.size = new Vector2(BoxCollider.size.x + 2f, 1.5f);

		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -1f);
	}

	void OnTriggerEnter ( Collider other )
	{
		if ( IsStartForOpenTrack )
			return;
		if (RaceMode.IsBattle && !MenuDemoLogic.IsRunning)
			return;
		if ( other.CompareTag ( "Car" ) ) {
			var car = other.GetComponent<Car>();
			if ( car.IsPsycho )
				return;
			// A true result from PenalizeCheat resets the car instead of counting the crossing.
			if (!car.Checkpoints.PenalizeCheat(0)) {
				Msg.Trigger ( "msg.on_cross_finish", other.gameObject );
			} else {
				Msg.Trigger ( "msg.on_reset_car", other.gameObject );
			}
		}
	}
}
