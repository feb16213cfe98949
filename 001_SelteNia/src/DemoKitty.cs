/*
 * Runs a kitty character that slides onto the screen on a timer to advertise the full game and
 * shows a dialogue panel with store, website and cancel buttons. Start wires the panel's buttons,
 * hides the panel and schedules the first timed appearance. Update slides the kitty in once that
 * time has passed and no dialog, loading screen or track generation is busy. The panel itself
 * opens only through the two show messages; the welcome message slides in first and opens the
 * panel when the tween completes. Each button closes the flow and slides the kitty out with
 * EnqueueNextSlideout as the completion callback, so the next timer starts only after it has left.
 */
using UnityEngine;
using UnityEngine.Events;

public class DemoKitty : MonoBehaviour
{
    /// <summary>
    /// Bounds in seconds for the wait between appearances. They go to the int overload of
    /// Random.Range, whose upper bound is exclusive, so the wait is a whole number from 300 to 599.
    /// </summary>
    private const int MinShowupDelay = 300;
    private const int MaxShowupDelay = 600;

    /// <summary>
    /// ShowDialogue joins random picks from these pools with blank lines, and the trailing digit is
    /// the paragraph slot each pool fills. This pool opens the dialogue when DaysSinceLaunch is
    /// zero or negative.
    /// </summary>
    private readonly string[] kittyLinesSummoned1 = new [] {
        "Thank you so much for calling me!",
        "I'm here at your service",
        "Please let me tell you about the benefits of full version...",
        "Kitty reporting for duty!",
        "Thank you for your interest!",
        "May I come in?"
    };

    /// <summary>
    /// Opening paragraph when DaysSinceLaunch is positive. It is also the welcome greeting when no
    /// player name is available.
    /// </summary>
    private readonly string[] kittyLinesSelfShow1 = new [] {
        "Excuse me...",
        "I'm sorry, could I have a moment of your time...",
        "Excuse me",
        "Dear player...",
        "Please...",
        "Excuse me, Could I have a moment of your time...",
    };

    /// <summary>
    /// Second paragraph in both the pre-launch and post-launch variants.
    /// </summary>
    private readonly string[] kittyLinesBeforeLaunch2 = new [] {
        "There will be Proced.. Preceed... Frocedural... I forgot the word, but they say there will be soooo many different tracks you could play for the rest of your life...",
        "There will be a Car Battle mode where you can fight other cars... Like with weapons and stuff...",
        "Did you know that there is a storyline in the full game? It is also very random, and different every time you play... I don't know if you would like it... There is a skip button, but it is too high and I cannot reach it...",
        "If you add this game to your wishlist, you would make me so happy, because then you would not miss the launch discount...",
        "In full version of the game the soundtrack will contain many more songs...",
        "I'm so sorry, I got a little scared and now I forgot what I wanted to say... Maybe next time...",
        "Did you know how many hours were spent building this game? Many, many many many many hours... I don't have enough paws to count them...",
        "In the full game there will be leaderboards and achievements... You will get medals, some of them may be golden... You know how much cat food you could get for those medals?",
        "One of the benefits of full version of the game is that you can eat pizza while you play it... No, you cannot eat pizza when you play the demo... Well ok, you can... Sigh...",
        "The full game will be so much better than this demo... It will have at least three more buttons that would work! Or maybe even more...",
        "Did you know that in full version there will be more cars... And they would go much faster... I don't have a driver's license, and I cannot reach the pedals, but I bet you would enjoy those faster cars...",
    };

    /// <summary>
    /// Third paragraph, used only when DaysSinceLaunch is positive.
    /// </summary>
    private readonly string[] kittyLinesAfterLaunch2 = new [] {
        "If you enjoy this game, please consider buying it...",
        "If you buy this game, I will be able to build more...",
        "You should support indie game developers...",
        "If you cannot afford this game, I could give you a personal discount, just ask for it on the Discord",
        "You seem to like this game. Maybe you could buy it...",
        "There is so much more in the full version of the game... Please consider purchasing it...",
        "Did you know that full version has procedurally generated campaigns?",
        "If you are playing this demo instead of Fortnite, you could just buy it...",
        "Don't forget to support the developer who spent two years to build this game...",
    };

    /// <summary>
    /// Closing paragraph when DaysSinceLaunch is zero or negative. Picking the empty entry leaves
    /// the text ending in the two line breaks from the format.
    /// </summary>
    private readonly string[] kittyLinesBeforeLaunch3 = new [] {
        "Thank you for your time!",
        "Thank you so much for your attention!",
        "Thank you for hearing me out...",
        "Please call me again anytime...",
        ""
    };

    /// <summary>
    /// Fourth and last paragraph, used only when DaysSinceLaunch is positive.
    /// </summary>
    private readonly string[] kittyLinesAfterLaunch3 = new [] {
        "Please think about it...",
        "Thank you for your time!",
        "Thank you so much for your attention!",
        "Just look into my eyes...",
        "Please...",
        "How can you say no to me..."
    };

    /// <summary>
    /// Appended after the greeting line in the one-time welcome panel.
    /// </summary>
    private const string WelcomeDialogue =
        "Thank you for downloading Bloody Rally Show Demo!\n\n" +
        "If you have any issues or feedback, please visit Steam forums or BRS Discord server. You can find links to them in bottom right corner, just below the news panel.\n\n" +
        "Please summon me whenever you want to hear about the benefits of full version!\n\n" +
        "I hope you enjoy this demo! Meow!";

    /// <summary>
    /// Static, so it is shared by all instances and the welcome slide-in happens at most once while
    /// the value lives.
    /// </summary>
    private static bool seenWelcome;
    [SerializeField]
    private RandomKittyMotion motion;

    [SerializeField]
    private DemoInfoPanel demoInfoPanel;

    [SerializeField]
    private Sprite kittyAvatar;
    /// <summary>
    /// Time.timeSinceLevelLoad value after which Update may slide the kitty in. EnqueueNextSlideout
    /// and the pre-launch branch of Update move it.
    /// </summary>
    private float showUpAfter;

    private float pendingTime;
    /// <summary>
    /// True from ShowDialogue until a button handler runs. While it is set, Update keeps the
    /// website button selected whenever the cursor is hidden.
    /// </summary>
    private bool isPanelVisible;

    private void Awake()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Reparenting onto the enclosing Canvas makes the zero anchoredPosition set in ShowDialogue
    /// relative to that canvas.
    /// </summary>
    private void Start()
    {
        demoInfoPanel.WebsiteButton.onClick.AddListener(OpenWebsite);
        demoInfoPanel.SteamButton.onClick.AddListener(OpenSteam);
        demoInfoPanel.CancelButton.onClick.AddListener(OnCancel);
        demoInfoPanel.Rekt.SetParent(GetComponentInParent<Canvas>().transform);
        demoInfoPanel.gameObject.SetActive(false);
        // The first appearance is 300 to 599 seconds after level load.
        EnqueueNextSlideout();
    }

    private void EnqueueNextSlideout()
    {
        // Example: at 120 s since level load with a roll of 450, the kitty may appear from 570 s
        // on.
        showUpAfter = Time.timeSinceLevelLoad + Random.Range(MinShowupDelay, MaxShowupDelay);
    }

    private void Update()
    {
        if (!Cursor.visible && isPanelVisible)
        {
            GameInput.UINavigationCrutch.SelectIfNotSelected(demoInfoPanel.WebsiteButton, true);
        }
        // These checks run in order and all return without touching showUpAfter, so the kitty
        // appears on the first frame they all pass.
        if (motion.IsShowing)
        {
            return;
        }
        if (Time.timeSinceLevelLoad < showUpAfter)
        {
            return;
        }

        if (DialogInput.Instance.IsVisible)
        {
            return;
        }

        if (LoadingScreen.Instance.IsVisible)
        {
            return;
        }

        if (GenerateTrack.IsGeneratingOrLoading)
        {
            return;
        }

        // For negative DaysSinceLaunch the timed appearance is pushed back 600 seconds instead,
        // and the checks repeat then.
        if (MiscUtils.DaysSinceLaunch < 0)
        {
            showUpAfter = Time.timeSinceLevelLoad + 10 * 60;
            return;
        }

        // Slides in without opening the panel. On the following frames IsShowing stops Update from
        // triggering again.
        motion.SlideIn(1);
    }

    /// <summary>
    /// Opens the panel and locks menu controls until a button handler unlocks them. The text is one
    /// of three variants: the welcome, a three-paragraph text when DaysSinceLaunch is zero or less,
    /// or a four-paragraph text when it is positive.
    /// </summary>
    private void ShowDialogue(bool welcome)
    {
        isPanelVisible = true;
        Msg.Trigger("msg.on_lock_menu_controls", true);
        demoInfoPanel.gameObject.SetActive(true);
        demoInfoPanel.Rekt.anchoredPosition = Vector3.zero;
        if (welcome)
        {
            demoInfoPanel.RandomizeCancelText(true);
            string prefix;
            string playerName = PlatformUtils.GetPlayerName();
            // A null, empty or whitespace player name falls back to a random opener from
            // kittyLinesSelfShow1.
            if (!string.IsNullOrWhiteSpace(playerName))
            {
                prefix = string.Format("Excuse me, {0}...", playerName);
            }
            else
            {
                prefix = Arrays.RandomFrom(kittyLinesSelfShow1);
            }

            demoInfoPanel.PanelText.text =
                string.Format("{0}\n\n{1}", prefix, WelcomeDialogue);
            // Returning here keeps the launch-dependent text below out of the welcome.
            return;
        }

        // Day zero takes the pre-launch text here, but Update postpones the timer only for
        // negative days. On day zero the kitty therefore appears on its timer and shows pre-launch
        // text.
        if (MiscUtils.DaysSinceLaunch > 0)
        {
            demoInfoPanel.RandomizeCancelText(false);
            demoInfoPanel.PanelText.text =
                string.Format("{0}\n\n{1}\n\n{2}\n\n{3}",
                    Arrays.RandomFrom(kittyLinesSelfShow1),
                    Arrays.RandomFrom(kittyLinesBeforeLaunch2),
                    Arrays.RandomFrom(kittyLinesAfterLaunch2),
                    Arrays.RandomFrom(kittyLinesAfterLaunch3));
        }
        else
        {
            demoInfoPanel.RandomizeCancelText(true);
            demoInfoPanel.PanelText.text =
                string.Format("{0}\n\n{1}\n\n{2}",
                    Arrays.RandomFrom(kittyLinesSummoned1),
                    Arrays.RandomFrom(kittyLinesBeforeLaunch2),
                    Arrays.RandomFrom(kittyLinesBeforeLaunch3));
        }
    }

    /// <summary>
    /// Closes the flow: clears the visible flag, unlocks menu controls and slides out with a random
    /// float from 1 to 3. EnqueueNextSlideout is the completion callback, so the next wait is
    /// counted from when the kitty has left.
    /// </summary>
    private void OpenSteam()
    {
        Application.OpenURL("https://store.steampowered.com/app/926860/Bloody_Rally_Show/");
        isPanelVisible = false;
        Msg.Trigger("msg.on_lock_menu_controls", false);
        motion.SlideOut(Random.Range(1f, 3f), EnqueueNextSlideout);
    }

    /// <summary>
    /// Same closing sequence as OpenSteam, for a different page.
    /// </summary>
    private void OpenWebsite()
    {
        Application.OpenURL("https://www.rallystudio.example/bloody-rally-show/");
        isPanelVisible = false;
        Msg.Trigger("msg.on_lock_menu_controls", false);
        motion.SlideOut(Random.Range(1f, 3f), EnqueueNextSlideout);
    }

    /// <summary>
    /// Cancelling slides out with a larger random value than the link buttons: 3 to 5 before launch
    /// and 5 to 15 after.
    /// </summary>
    private void OnCancel()
    {
        int daysSinceLaunch = MiscUtils.DaysSinceLaunch;
        isPanelVisible = false;
        Msg.Trigger("msg.on_lock_menu_controls", false);
        if (daysSinceLaunch > 0)
        {
            // player is ignoring kitty hard these days lol
            motion.SlideOut(Random.Range(5f, 15f), EnqueueNextSlideout);
        }
        else
        {
            motion.SlideOut(Random.Range(3f, 5f), EnqueueNextSlideout);
        }

        // All three motion speeds grow by 0.1 on every cancel and nothing here resets them. After
        // three cancels each is 0.3 above its start.
        motion.MotionSpeed += 0.1f;
        motion.ScaleSpeed += 0.1f;
        motion.RotateSpeed += 0.1f;
    }

    /// <summary>
    /// Opens the regular dialogue directly, without checking whether the kitty is on screen.
    /// </summary>
    private void OnCallKitty()
    {
        ShowDialogue(false);
    }

    private void OnCallKittyWelcome()
    {
        // Skipped while the kitty is already showing, and seenWelcome then stays false so a later
        // message can still trigger it. The flag is set before the tween, so a second message
        // during the slide-in is ignored.
        if (!seenWelcome && !motion.IsShowing)
        {
            seenWelcome = true;
            // setOnComplete is the LeanTween completion hook, so the panel opens only after the
            // slide-in finishes.
            motion
                .SlideIn(0.2f)
                .setOnComplete(() =>
                {
                    ShowDialogue(true);
                });
        }
    }

    /// <summary>
    /// Both show messages are handled only while this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        Msg.Subscribe("msg.on_show_demo_kitty", OnCallKitty);
        Msg.Subscribe("msg.on_show_demo_kitty_welcome", OnCallKittyWelcome);
    }

    private void OnDisable()
    {
        // Cancels LeanTween tweens on this GameObject before the message handlers are removed.
        LeanTween.cancel(gameObject);
        Msg.Unsubscribe("msg.on_show_demo_kitty", OnCallKitty);
        Msg.Unsubscribe("msg.on_show_demo_kitty_welcome", OnCallKittyWelcome);
    }
}
