/*
 * Maps a 0 to 1 weapon fill onto the bar image's visible fill range.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponBar : MonoBehaviour
{
    public Image FilledImage;

    /** Fill range is approx: 0.077-0.83 */
    public void SetFill(float fill)
    {
        FilledImage.fillAmount = Mathf.Lerp(0.077f, 0.830f, fill);
    }
}
