/*
 * Shows queued dialogue lines one at a time and types each out letter by letter. Each letter or
 * digit plays a voice blip, and punctuation adds a longer pause. Callers enqueue lines, then start
 * a run with Play, a coroutine that yields until the queue is used up, or with Begin, which stores
 * a callback to fire at that point. Update takes the next line whenever none is current and
 * switches the cutscene background if the line names one. OnContinue, fired by the button, Space
 * or Escape, first finishes a line that is still typing; the next press hides it so Update can
 * advance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : MonoBehaviour
{
    /// <summary>
    /// Called once when a Begin run empties the queue, then cleared so it cannot fire again.
    /// </summary>
    private System.Action onEndAction;
    private CutsceneMenu cutsceneMenu;
    /// <summary>
    /// Gates Update. Play or Begin sets it, and it is cleared when no line is current and the queue
    /// is empty, which also ends Play's loop.
    /// </summary>
    private bool isRunning;
    private bool isTyping;
    /// <summary>
    /// Null means nothing is on screen, which Update treats as the signal to take the next line or
    /// finish.
    /// </summary>
    private DialogueLine currentLine;
    private Queue<DialogueLine> Lines = new Queue<DialogueLine>();
    public Image AvatarImage;
    public TMP_Text NameText;
    public TMP_Text RankText;
    public TMP_Text MessageText;
    public Button ContinueButton;
    public PulsateScale ButtonPulsation;
    public TMP_Text ButtonText;
    public CanvasGroup CanvasGroup;
    /// <summary>
    /// Scales every per-character wait. At the default of 4, a plain letter waits 0.08 s and a full
    /// stop at the end of a word waits 2 s.
    /// </summary>
    public float DialogueDelayMultiplier = 4;

    public void Enqueue(DialogueLine line)
    {
        Lines.Enqueue(line);
    }

    /// <summary>
    /// A null bg keeps the current background, because Update switches only for a non-null
    /// Background.
    /// </summary>
    public void Enqueue(IPerson who, string saidWhat, string bg = null)
    {
        DialogueLine line = new DialogueLine();
        line.Person = who;
        line.Line = saidWhat;
        line.Background = bg;
        Enqueue(line);
    }

    /// <summary>
    /// Gives control to the dialog box. Begin() would not return control with onEndAction. But Play() will return when we're done here.
    /// </summary>
    /// <returns></returns>
    public IEnumerator Play(CutsceneMenu cutsceneMenu)
    {
        this.cutsceneMenu = cutsceneMenu;
        isRunning = true;
        // Polled once per frame until Update clears isRunning after the last line is dismissed.
        while (isRunning)
        {
            yield return null;
        }
    }

    public void Begin(System.Action endAction)
    {
        onEndAction = endAction;
        isRunning = true;
    }

    private void Start()
    {
        // Starts hidden; ShowLine sets the alpha back to 1.
        CanvasGroup.alpha = 0;
        MessageText.SetText("");
        ContinueButton.onClick.AddListener(OnContinue);
    }

    private void Update()
    {
        if (!isRunning)
        {
            return;
        }

        if (currentLine != null)
        {
            // Space and Escape act like the Continue button, but only while a line is current.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape))
            {
                OnContinue();
            }
        }

        // Checked after the key handling, so a press that dismisses a line lets the next one load
        // in the same frame.
        if (currentLine == null && Lines.Count > 0)
        {
            currentLine = Lines.Dequeue();
            if (currentLine.Background != null)
            {
                cutsceneMenu.SetBackgroundScene(currentLine.Background);
            }
            ShowLine(currentLine);
        }
        else if (currentLine == null && Lines.Count == 0)
        {
            isRunning = false;
            if (onEndAction != null)
            {
                onEndAction();
                onEndAction = null;
            }
        }
    }

    private void ShowLine(DialogueLine line)
    {
        AvatarImage.sprite = CachedResources.LoadAvatar(line.Person.GetAvatar(), false);
        NameText.SetText(line.Person.GetName());
        RankText.SetText(line.Person.GetFormalTitle());
        MessageText.SetText("");
        // While typing, the button shows "..." and stops pulsing. ShowCharByChar or OnContinue
        // restore "Continue".
        ButtonText.SetText("...");
        ButtonPulsation.IsEnabled = false;
        StartCoroutine(ShowCharByChar(line.LineCleaned));
        CanvasGroup.alpha = 1;
    }

    /// <summary>
    /// For each character it sets the whole text: finished words from sb, the typed part of the
    /// current word, and the rest of that word inside a fully transparent color tag. The word's
    /// full width is therefore laid out before it is visible.
    /// </summary>
    private IEnumerator ShowCharByChar(string line)
    {
        this.isTyping = true;
        StringBuilder sb = new StringBuilder();
        yield return new WaitForSecondsRealtime(0.3f);
        string[] words = line
            .Split(' ');
        foreach (string word in words)
        {
            string wordTrimmed = word;
            for (int i = 0; i < wordTrimmed.Length; i++)
            {
                // Example: with sb "Hi " and word "there" at i = 1, the text is "Hi th" followed
                // by "ere" in the transparent tag.
                MessageText.SetText(string.Format("{0}{1}<color=#ff000000>{2}</color>", sb.ToString(), wordTrimmed.Substring(0, i + 1), wordTrimmed.Substring(i + 1, wordTrimmed.Length - i - 1)));
                char c = wordTrimmed[i];
                float delay = 0.02f;
                switch(c)
                {
                    case '.':
                        // A full stop pauses long only as the last character of a word and never
                        // in "Mr."; a stop inside a word keeps the 0.02 default.
                        if (i >= wordTrimmed.Length - 1 && word != "Mr.")
                        {
                            delay = 0.5f;
                        }
                        break;

                    case ':':
                        delay = 0.2f;
                        break;

                    case ';':
                        delay = 0.2f;
                        break;

                    case ',':
                        delay = 0.2f;
                        break;

                    case '!':
                        delay = 0.5f;
                        break;

                    case '?':
                        delay = 0.5f;
                        break;

                    case ' ':
                        delay = 0.04f;
                        break;

                }
                // Only letters and digits make a sound. The pitch comes from currentLine, so the
                // line being typed must still be current.
                if (char.IsLetterOrDigit(c))
                {
                    AudioResources.PlayVoice(currentLine.Person.GetVoicePitch());
                }

                // Realtime waits keep typing going even when Time.timeScale is zero.
                yield return new WaitForSecondsRealtime(delay * DialogueDelayMultiplier);
            }
            sb.Append(word);
            sb.Append(' ');
        }

        this.isTyping = false;
        ButtonText.SetText("Continue");
        ButtonPulsation.IsEnabled = true;
        this.ContinueButton.gameObject.SetActive(true);
    }

    private void Hide()
    {
        CanvasGroup.alpha = 0;
        MessageText.SetText("");
    }

    /// <summary>
    /// Works in two steps. A press during typing stops the coroutine and shows the whole cleaned
    /// line. A press after typing clears currentLine and hides the box so Update moves on.
    /// </summary>
    private void OnContinue()
    {
        Debug.LogFormat("OnContinue: typing: {0}", isTyping);
        if (isTyping)
        {
            StopAllCoroutines();
            if (currentLine != null)
            {
                MessageText.SetText(currentLine.LineCleaned);
                this.isTyping = false;
                ButtonText.SetText("Continue");
                ButtonPulsation.IsEnabled = true;    
            }
        }
        else
        {
                currentLine = null;
                Hide();
        }
    }

    /// <summary>
    /// Empties the queue and the current line but leaves isRunning as it is. If a run was active,
    /// the next Update finds nothing left, ends the run and fires onEndAction.
    /// </summary>
    internal void ClearPendingDialogs()
    {
        Lines.Clear();
        StopAllCoroutines();
        this.isTyping = false;
        CanvasGroup.alpha = 0;
        MessageText.SetText("");
        currentLine = null;
    }

    private void OnDisable()
    {
        CancelInvoke();
        StopAllCoroutines();
    }
}
