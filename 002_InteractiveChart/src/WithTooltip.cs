using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// Shows its Tooltip text in one shared tooltip box while the pointer is over it or it is selected,
/// and hides the box after.
public class WithTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
    public string Tooltip;

    private static GameObject box;
    private static TMP_Text boxText;
    private static WithTooltip shown;

    /// Hides whatever tooltip is showing.
    public static void EnsureNoTooltip() {
        shown = null;
        if (box != null) {
            box.SetActive(false);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) { Show(); }
    public void OnPointerExit(PointerEventData eventData) { Hide(); }
    public void OnSelect(BaseEventData eventData) { Show(); }
    public void OnDeselect(BaseEventData eventData) { Hide(); }

    void OnDisable() { Hide(); }

    void Show() {
        if (string.IsNullOrWhiteSpace(Tooltip)) {
            return;
        }
        if (box == null) {
            box = new GameObject("Tooltip", typeof(RectTransform), typeof(CanvasGroup));
            box.GetComponent<CanvasGroup>().blocksRaycasts = false;
            boxText = new GameObject("Text", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            boxText.transform.SetParent(box.transform, false);
        }
        var canvas = GetComponentInParent<Canvas>();
        box.transform.SetParent(canvas != null ? canvas.transform : null, false);
        box.transform.position = transform.position;
        box.transform.SetAsLastSibling();
        boxText.text = Tooltip;
        box.SetActive(true);
        shown = this;
    }

    void Hide() {
        if (shown == this) {
            EnsureNoTooltip();
        }
    }
}
