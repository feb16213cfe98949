// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextMeshPro (TMPro is not available here): they keep their
// text and settings; SetText with numbers formats them as TMP does ("{0}" rounded to a whole number, "{0:2}" with two
// decimals); nothing is drawn.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = "";

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText.ToString();
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0, 0f, 0f);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1, 0f);

        // "{n}" or "{n:d}": argument n written with d decimals (none when d is not given).
        static string Format(string format, float arg0, float arg1, float arg2)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                int close = format[i] == '{' ? format.IndexOf('}', i) : -1;
                if (close > i + 1 && format[i + 1] >= '0' && format[i + 1] <= '2')
                {
                    float arg = format[i + 1] == '0' ? arg0 : format[i + 1] == '1' ? arg1 : arg2;
                    string spec = format.Substring(i + 2, close - i - 2);
                    int decimals = 0;
                    if (spec.Length == 0 || spec[0] == ':' && int.TryParse(spec.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out decimals))
                    {
                        double rounded = Math.Round((double)arg, decimals, MidpointRounding.AwayFromZero);
                        if (rounded == 0) rounded = 0;
                        sb.Append(rounded.ToString("F" + decimals, CultureInfo.InvariantCulture));
                        i = close;
                        continue;
                    }
                }
                sb.Append(format[i]);
            }
            return sb.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }
}
