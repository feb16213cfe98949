/*
 * String helpers for UI text. They mask words, fill {Action.Name} placeholders with input
 * bindings, split lines, abbreviate names, format XP and positions, and tidy sentence spacing,
 * punctuation and capitals. Only FillInActionButtons reads input state: it takes player 0's
 * bindings through Rewired and calls GetButtonName for each placeholder.
 */
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class TextUtils {
    /// <summary>
    /// Captures the action name after "Action.", made of letters and spaces only, so {Action.Jump}
    /// gives Jump.
    /// </summary>
    private static readonly Regex ActionRegex = new Regex(@"\{Action\.([a-zA-Z ]+)\}", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.CultureInvariant);
    /// <summary>
    /// Returns one '*' per character, so "word" becomes "****".
    /// </summary>
    public static string Censor(string word) {
        var sb = new StringBuilder();
        for (int i = 0; i < word.Length; i++) {
            sb.Append('*');
        }

        return sb.ToString();
    }

    public static string FillInActionButtons(string text) {
        if (text == null) {
            return "";
        }

        // A quick check that skips the regex and the player lookup when the text has no
        // placeholder.
        if (!text.Contains("{Action.")) {
            return text;
        }

        var matches = ActionRegex.Matches(text);

        var player = Rewired.ReInput.players.GetPlayer(0);
        if (player == null) {
            Debug.LogError("Player1 is null!");
            return text;
        }

        foreach (Match match in matches) {
            var action = match.Groups[1].Value;
            Debug.LogWarningFormat("Got the action to replace: {0}", action);
            var currentAction = new StringBuilder();
            currentAction.Append('{');
            currentAction.Append(string.Format("Action.{0}", action));
            currentAction.Append('}');

            var ctrl = player.controllers.GetLastActiveController();
            try {
                var actionReplacement = GetButtonName(player, player.controllers.GetLastActiveController(), action);
                // Replace swaps every occurrence, so the first match handles repeated placeholders
                // and later matches find nothing left.
                text = text.Replace(currentAction.ToString(), actionReplacement);
            } catch (System.Exception e) {
                // On failure, placeholders already replaced stay replaced and the rest are left as
                // written.
                Debug.LogErrorFormat("Falling back to unprocessed text: {0}", e.Message);
                Debug.LogException(e);
                return text;
            }
        }

        return text;
    }

    private static string GetButtonName(Rewired.Player player, Rewired.Controller ctrl, string action) {
        Rewired.ActionElementMap firstElementMapWithAction = null;
        // With no active controller, the first binding of any controller type is used; otherwise
        // only bindings of that controller's type count.
        if (ctrl == null) {
            firstElementMapWithAction = player.controllers.maps.GetFirstElementMapWithAction(action, false);
        } else {
            firstElementMapWithAction = player.controllers.maps.GetFirstElementMapWithAction(ctrl.type, action, false);
        }

        if (firstElementMapWithAction != null) {
            return firstElementMapWithAction.elementIdentifierName;
        }

        return "[NOT BOUND]";
    }

    public static string[] SplitIntoLines(this string text) {
        if (string.IsNullOrWhiteSpace(text)) {
            return new string[0];
        }

        // Handles both CRLF and LF endings and drops empty lines; blank input gives an empty
        // array.
        return text.Split(new string[]{"\r\n", "\n"}, System.StringSplitOptions.RemoveEmptyEntries);
    }

    public static string ShortName(string longName) {
        if (string.IsNullOrWhiteSpace(longName)) {
            return "";
        }

        var words = longName.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 1) { 
            return longName; 
        }

        var builder = new StringBuilder();
        // Every word but the last becomes its capitalised initial and a dot, and one-letter words
        // are kept as they are: "alpha beta gamma" gives "A. B. gamma".
        for (int i = 0; i < words.Length - 1; i++) {
            var word = words[i];
            if (word.Length == 1) {
                builder.Append(word);
                builder.Append(' ');
            } else {
                builder.AppendFormat("{0}. ", word.ToUpper()[0]);
            }
        }
        builder.Append(words[words.Length -1]);

        return builder.ToString();
    }

    public static string XP(int xp) {
        // Values of 10,000 and up show rounded thousands, so 12,345 gives "12K"; smaller values
        // print in full.
        if (xp >= 10_000) {
            return string.Format("{0}K", Mathf.RoundToInt(xp / 1000f));
        }

        return xp.ToString();
    }

    public static string CleanupSentences(string s, bool endWithDot = true) {
        if (string.IsNullOrWhiteSpace(s)) {
            return "";
        }

        // Triple and then double spaces are collapsed, one pass each, followed by fixes for stray
        // commas next to . and !.
        s = s.Replace("   ", " ").Replace("  ", " ");
        s = s.Replace(", .", ".");
        s = s.Replace(" ,", ",");
        s = s.Replace(", !", "!");
        s = s.Replace("!,", "!");
        s = s.Replace(" !,", "!");
        s = s.Replace(".,", ".");
        s = s.Replace(",,", ",");

        // The first letter of the text, and the first letter after each . ! or ?, is upper-cased.
        bool upperCase = true;

        var sb = new StringBuilder(s.Length);
        char c = ' ';
        for (int i = 0; i < s.Length; i++) {
            c = s[i];

            if (upperCase && char.IsLetter(c)) {
                sb.Append(char.ToUpper(c));
                upperCase = false;
            } else {
                sb.Append(c);
            }

            if (c == '.' || c == '!' || c == '?') {
                upperCase = true;
            }
        }

        // c holds the last character, so a dot is added only after a final letter or digit: "hello
        // , world. bye" becomes "Hello, world. Bye.".
        if (char.IsLetterOrDigit(c) & endWithDot) {
            sb.Append('.');
        }

        return sb.ToString();
    }

    public static string Position(int pos) {
        // 0 maps to "DNF", and values above 3 take "th", so 4 gives "4th".
        switch (pos) {
            case 0:
                return "DNF";
            case 1:
                return "1st";
            case 2:
                return "2nd";
            case 3:
                return "3rd";
            default:
                return string.Format("{0}th", pos);
        }
    }
}
