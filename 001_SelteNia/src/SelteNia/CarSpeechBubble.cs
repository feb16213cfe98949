/*
 * Shows a car's speech bubble with either an icon picked by name or a line of text, optionally
 * with the speaker's avatar, then hides it after about four seconds. Each Show/Say call first
 * passes the random, time-ramped canShow gate, picks a camera to face, activates the object and
 * calls PunchIn. PunchIn registers the bubble in a static count shared by all bubbles, restacks
 * its sorting order and plays a scale punch. Update counts the display time down, releases the
 * count and deactivates the object, while turning the bubble to match the camera's rotation.
 */
using TMPro;
using UnityEngine;

namespace SelteNia {
    public class CarSpeechBubble : MonoBehaviour {
        /// <summary>
        /// Shared by every bubble: PunchIn raises it once per shown bubble and Update lowers it
        /// when that bubble hides.
        /// </summary>
        private static int CurrentlyShowingBubbles = 0;
        private const int MaxConcurrentBubbles = 3;
        private Camera targetCamera;
        public SpriteRenderer FullBubble;
        public SpriteRenderer HalfBubble;
        public TextMeshPro Text;
        public SpriteRenderer IconRenderer;
        public SpriteRenderer AvatarRenderer;
        public float PunchInScale = 1.05f;
        public float PunchInTime = 0.5f;
        private float showDuration;
        /// <summary>
        /// Icons and IconNames are parallel arrays: ShowTo finds a name's index in IconNames and
        /// uses the sprite at that index in Icons.
        /// </summary>
        public Sprite[] Icons;
        public string[] IconNames;
        /// <summary>
        /// These mood lists hold names that must appear in IconNames; anything else logs "Icon not
        /// found".
        /// </summary>
        public string[] HappyIcons;
        public string[] SadIcons;
        public string[] ScaredIcons;
        public string[] AngryIcons;
        public string[] TauntIcons;
        private static int indexStart = 4520;
        private static int indexCycle = 0;
        /// <summary>
        /// PunchIn advances indexCycle by 3 modulo this length, so bubble sorting orders stay
        /// within 4520..4817.
        /// </summary>
        private static int indexCycleLength = 300;
        private Vector3 originalScale;
        public float Probability = 0.2f;
        public float RandomTimeoutMin = -1;
        public float RandomTimeoutMax = -1;
        private float canShowAt;
        /// <summary>
        /// Stays 0 unless RandomTimeoutMin &gt; 0, so by default the chance ramp in canShow runs
        /// from level load.
        /// </summary>
        private float lastShownAt;
        private bool disabled;
        private bool isCounted;

        private bool canShow {
            get {
                // Probability is scaled by InverseLerp(-1, 7, elapsed): at 3 s elapsed that is
                // (3+1)/8 = 0.5, so with Probability 0.2 the chance is 0.1; from 7 s on it is the
                // full 0.2. A new Random.value is drawn on every read.
                return ConfigurationState.ShowSpeechBubbles == 1 &&
                    !disabled &&
                    Time.timeSinceLevelLoad >= canShowAt &&
                    Random.value < Probability * Mathf.InverseLerp(-1, 7, Time.timeSinceLevelLoad - lastShownAt);
            }
        }

        private void Awake() {
            originalScale = transform.localScale;
            // Starts inactive so Update does not run until a Show or Say call activates it.
            gameObject.SetActive(false);
            if (ConfigurationState.ShowSpeechBubbles == 0) {
                disabled = true;
            }
            if (GameRuntime.GetInt(Const.NUMBER_OF_CURRENT_PLAYERS) > 30) {
                // With more than 30 players this replaces the earlier value: roughly 90% of
                // bubbles end up disabled and 10% enabled.
                disabled = Random.value > 0.1f;
            }
        }

        public void SetPerson(IPerson person) {
            // A non-null person with a blank avatar leaves the bubble's current layout untouched.
            if (person != null && string.IsNullOrWhiteSpace(person.GetAvatar())) {
                return;
            }
            // A person selects the full bubble with avatar; null selects the half bubble without
            // one.
            bool shouldShow = person != null;
            FullBubble.gameObject.SetActive(shouldShow);
            HalfBubble.gameObject.SetActive(!shouldShow);
            AvatarRenderer.gameObject.SetActive(shouldShow);
            if (shouldShow) {
                AvatarRenderer.sprite = CachedResources.LoadAvatar(person.GetAvatar(), true);
            }
        }

        public void ShowHappy(Car otherCar) {
            if (!canShow) {
                return;
            }
            // ShowTo checks canShow again with a fresh random draw, so passing this check does not
            // guarantee the bubble appears.
            ShowTo(otherCar, Arrays.RandomFrom(HappyIcons));
        }

        public void ShowSad(Car otherCar) {
            if (!canShow) {
                return;
            }
            ShowTo(otherCar, Arrays.RandomFrom(SadIcons));
        }

        public void ShowScared(Car otherCar) {
            if (!canShow) {
                return;
            }
            ShowTo(otherCar, Arrays.RandomFrom(ScaredIcons));
        }

        public void ShowAngry(Car otherCar) {
            if (!canShow) {
                return;
            }
            ShowTo(otherCar, Arrays.RandomFrom(AngryIcons));
        }

        public void ShowTaunt(Car otherCar) {
            if (!canShow) {
                return;
            }
            ShowTo(otherCar, Arrays.RandomFrom(TauntIcons));
        }

        public void SayTo(Car otherCar, string text) {
            if (!canShow) {
                return;
            }
            IconRenderer.gameObject.SetActive(false);
            Text.gameObject.SetActive(true);
            Text.SetText(text);
            FindCameraFor(otherCar);
            showDuration = 4f;
            gameObject.SetActive(true);
            PunchIn();
        }

        public void Say(string text) {
            SayTo(null, text);
        }

        private void FindCameraFor(Car car) {
            // Any null link in the chain yields null, which sends the lookup to the fallbacks
            // below.
            targetCamera = car?.CarCameraTarget?.Camera?.Cam;

            // Fallbacks
            if (targetCamera == null) {
                if (CameraFollow.P1Camera != null) {
                    targetCamera = CameraFollow.P1Camera.Cam;
                }
                else if (MenuDemoLogic.IsRunning) {
                    targetCamera = MenuDemoCamera.Instance?.Cam;
                }
                else if (GameRuntime.GetBool(Const.TWO_PLAYERS_IN_GAME)) { // Workaround where I don't have the car assigned
                    // If no branch applies, targetCamera stays null and Update leaves the rotation
                    // alone.
                    targetCamera = Camera.main;
                }
            }
        }

        public void Show(string iconName) {
            ShowTo(null, iconName);
        }

        public void ShowTo(Car otherCar, string iconName) {
            if (!canShow) {
                return;
            }
            bool succeeded = false;
            for (int i = 0; i < IconNames.Length; i++) {
                if (IconNames[i] == iconName) {
                    IconRenderer.gameObject.SetActive(true);
                    IconRenderer.sprite = Icons[i];
                    Text.gameObject.SetActive(false);
                    succeeded = true;
                    break;
                }
            }
            if (!succeeded) {
                // The bubble is still shown, keeping whatever icon or text the previous call set.
                Debug.LogFormat("Icon not found! {0}", iconName);
            }
            showDuration = 4f;
            FindCameraFor(otherCar);
            gameObject.SetActive(true);
            PunchIn();
        }

        private void PunchIn() {
            // At the cap this returns before counting, so the caller's already activated bubble
            // shows uncounted, without the punch or a new sort order.
            if (CurrentlyShowingBubbles >= MaxConcurrentBubbles) {
                return;
            }
            if (!isCounted) {
                CurrentlyShowingBubbles++;
                isCounted = true;
            }
            if (RandomTimeoutMin > 0) {
                lastShownAt = Time.timeSinceLevelLoad;
                // For example, min 5 and max 10 block the next bubble for 5 to 10 seconds and
                // restart the chance ramp from now.
                canShowAt = lastShownAt + Random.Range(RandomTimeoutMin, RandomTimeoutMax);
            }
            // Steps of 3 leave room for the +1 content layer between bubbles; e.g. cycle 297
            // becomes (297+3)%300 = 0, giving bubble 4520 and content 4521.
            indexCycle = (indexCycle + MaxConcurrentBubbles) % indexCycleLength;
            FullBubble.sortingOrder = indexStart + indexCycle;
            HalfBubble.sortingOrder = indexStart + indexCycle;
            Text.sortingOrder = indexStart + indexCycle + 1;
            AvatarRenderer.sortingOrder = indexStart + indexCycle + 1;
            IconRenderer.sortingOrder = indexStart + indexCycle + 1;
            // Resetting the scale first keeps repeated punches from compounding on a half-finished
            // tween.
            gameObject.transform.localScale = originalScale;
            LeanTween.scale(gameObject, originalScale * PunchInScale, PunchInTime).setEasePunch();
        }

        private void Update() {
            showDuration -= Time.deltaTime;
            if (showDuration < 0) {
                // This runs on the same frame the bubble is hidden, so each counted bubble lowers
                // the count once.
                if (isCounted) {
                    CurrentlyShowingBubbles--;
                    isCounted = false;
                }
                gameObject.SetActive(false);
            }
            if (targetCamera != null) {
                // Copying the camera's rotation keeps the bubble's face turned toward the viewer.
                transform.rotation = targetCamera.transform.rotation;
            }
        }
    }
}
