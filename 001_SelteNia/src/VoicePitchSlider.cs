/*
 * Labels the voice-pitch slider and plays a throttled voice preview as it moves.
 */
using UnityEngine;

public class VoicePitchSlider : FloatTogglerSlider
{
  private const float PreviewInterval = 0.1f;
  private float lastPreviewTime = -1f;
  private bool wasFirstAttemptSkipped;

  protected override void OnValueChanged(float value)
  {
    // Values of 0.55 and above read as low, 0.45 and below as high, and anything in between as
    // MID. For example, 0.3 reads "70% HIGH".
    if (value >= 0.55f)
      this.ValueText.SetText("{0:0}% LOW", value * 100f);
    else if (value <= 0.45f)
      this.ValueText.SetText("{0:0}% HIGH", 100f - value * 100f);
    else
      this.ValueText.SetText("MID");
    float time = Time.time;
    // The first change only starts the clock, and the next change at least 0.1 s later is skipped.
    // After that, previews restart at most every 0.1 s.
    if (this.lastPreviewTime == -1f)
    {
      this.lastPreviewTime = time;
    }
    else
    {
      if (this.lastPreviewTime + PreviewInterval > time)
        return;
      this.lastPreviewTime = time;
      if (!this.wasFirstAttemptSkipped)
      {
        this.wasFirstAttemptSkipped = true;
      }
      else
      {
        this.StopAllCoroutines();
        this.StartCoroutine(AudioResources.PlayVoicePreview(value));
      }
    }
  }
}
