/*
 * Shows the active editor tool as a half-transparent icon that clears the tool when clicked. Each
 * editor action removes the previous Image and WithTooltip. A tool gets a new Image with its
 * sprite and an optional tooltip; any other action, or the no-action message, hides the group and
 * sets EditorAction.Current to null. A click fires msg.on_ed_no_action, which reaches OnNoAction
 * through the subscription.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UI = UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class ShowActiveTool : MonoBehaviour, IPointerClickHandler {
    private UI.Image image;
    private CanvasGroup cg;

    private void Start() {
        cg = GetComponent<CanvasGroup>();
        OnNoAction();
    }

    private void OnEditorAction(MsgObject mso) {
        if (mso.ObjectType != "EditorAction")
            return;

        var ea = (EditorAction)mso;

        if (image != null) {
            // DestroyImmediate is used because a new Image may be added to the same object later
            // in this call, and a deferred Destroy would leave the old Image in place.
            DestroyImmediate(image);
            image = null;
        }

        var twt = GetComponent<WithTooltip>();
        if (twt != null)
            DestroyImmediate(twt);

        if (ea.IsTool ) {
            image = base.gameObject.AddComponent<UI.Image>();
            image.preserveAspect = true;
            image.sprite = ea.image.sprite;
            // Alpha 0.5 and an enabled raycast block make the icon visible and clickable;
            // OnNoAction sets both back to hidden and non-blocking.
            cg.alpha = 0.5f;
            cg.interactable = true;
            cg.blocksRaycasts = true;
            if (!string.IsNullOrWhiteSpace(ea.Tooltip)) {
                base.gameObject.AddComponent<WithTooltip>().Tooltip = ea.Tooltip;
            }
        } else {
            OnNoAction();
        }
    }

    private void OnNoAction() {
        EditorAction.Current = null;
        cg.alpha = 0f;
        cg.interactable = false;
        cg.blocksRaycasts = false;
    }

    private void OnEnable() {
        Msg.Subscribe("msg.on_ed_action", OnEditorAction);
        Msg.Subscribe("msg.on_ed_no_action", OnNoAction);
    }

    private void OnDisable() {
        Msg.Unsubscribe("msg.on_ed_action", OnEditorAction);
        Msg.Unsubscribe("msg.on_ed_no_action", OnNoAction);
    }

    public void OnPointerClick(PointerEventData eventData) {
        Msg.Trigger("msg.on_ed_no_action");
    }
}
