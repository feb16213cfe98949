using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// A Button that also tells its listeners when it gets and loses the selection.
public class ButtonWithSelectCallback : Button {
    public UnityEvent onSelected = new UnityEvent();
    public UnityEvent onDeselected = new UnityEvent();

    public override void OnSelect(BaseEventData eventData) {
        base.OnSelect(eventData);
        onSelected.Invoke();
    }

    public override void OnDeselect(BaseEventData eventData) {
        base.OnDeselect(eventData);
        onDeselected.Invoke();
    }
}
