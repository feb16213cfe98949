/*
 * Makes a UI card grow to 1.1 scale, show its shadow and draw above its siblings while it is
 * selected by keyboard, pad or pointer, and shrink back when it is deselected. Selection arrives
 * through the EventSystem handlers and through the Button's select callbacks. Call
 * InitZoomableCard before use, because it wires those callbacks. The card's Canvas is fetched on
 * the first Select, switched to override sorting order 12, then released on Deselect. Each frame,
 * ParentUpdate deselects the card when the cursor disappears. On every tenth frame without a
 * cursor, it also deselects the card when its button is no longer the current selection.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public class ZoomableCard : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler {

    public Image           Shadow;
    public ButtonWithSelectCallback Button;

    protected bool isFlipping;
    private Canvas         Canvas;
    private GraphicRaycaster RayC;

    /// <summary>
    /// When true, Deselect returns at once, so the card stays enlarged until this is cleared.
    /// </summary>
    protected bool KeepSelected;

    private bool wasCursorVisibleWhenSelected = false;
    protected bool isInSelectedState = false;
    /// <summary>
    /// Guards Select against re-entry: a Select triggered during ShowShadow or OnCardSelected
    /// returns immediately.
    /// </summary>
    private bool isBeingSelectedAlready = false;

    protected virtual void OnCardSelected() { }
    protected virtual void OnCardDeselected() { }

    public bool IsSelected { get { return KeepSelected; } }

    void ShowShadow(bool visible) {
        if (Shadow == null) return;
        Shadow.gameObject.SetActive(visible);

    }

    public void AddOnClickListener(UnityEngine.Events.UnityAction act) {
        Button.onClick.AddListener(act);
    }
    
    public void InitZoomableCard() {
        if(Button == null) Button = GetComponent<ButtonWithSelectCallback>();
        Button.onSelected.AddListener(Select);
        Button.onDeselected.AddListener(Deselect);
        gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        ShowShadow(false);
    }

    public void SelectAsButton() {
        if (!Button.interactable) {
            return;
        }
        Debug.LogFormat("Selecting button: {0}", name);
        EventSystem.current.SetSelectedGameObject(Button.gameObject);
        Button.OnSelect(null);
        isInSelectedState = true;
    }

    public void Select() {
        if (isBeingSelectedAlready) {
            return;
        }

        
        // While the pointer is in use, hovering over a flipping card does not select it.
        if (Cursor.visible == true && this.isFlipping == true) {
            return;
        }

        wasCursorVisibleWhenSelected = Cursor.visible;
        isBeingSelectedAlready = true;
        isInSelectedState = true;

        ShowShadow(true);
        OnCardSelected();

        if (Canvas == null) {
            Canvas   = gameObject.GetComponent<Canvas>();
            RayC     = gameObject.GetComponent<GraphicRaycaster>();
        }

        if (Canvas == null) {
            Debug.LogErrorFormat("Canvas still null in ZoomableCard! {0}", name);
        } else {
            Canvas.overrideSorting = true;
            Canvas.sortingOrder = 12;
        }
        this.transform.localScale = new Vector3(1.1f, 1.1f, 1f);


        isBeingSelectedAlready = false;
    }
    public void Deselect() {

        if (KeepSelected) return;

        // Canvas is cached only by Select, so a card that was never selected ignores Deselect.
        if(Canvas == null)  return;
        
        // Short circuit to avoid Should sell UI bugs in FE
        if (Cursor.visible == true && isFlipping == true) { 
            return;
        }


        Canvas.sortingOrder = 11;
        ShowShadow(false);

        OnCardDeselected();

        isInSelectedState = false;
        this.transform.localScale = new Vector3(1f, 1f, 1f);
        OnCompleteScaleDown();
    }

    /// <summary>
    /// Turning off override sorting returns the card to its parent canvas's draw order.
    /// </summary>
    void OnCompleteScaleDown() {
        Canvas.overrideSorting = false;
        Canvas.sortingOrder = 10;
    }

    public void OnSelect(BaseEventData eventData) {
        this.Select();
    }
    public void OnDeselect(BaseEventData eventData) {
        this.Deselect();
    }

    public void OnPointerExit(PointerEventData eventData) {
        this.Deselect();
    }

    public void OnPointerEnter(PointerEventData eventData) {
        this.Select();
    }

    //NOTE: For some reason virtual update methods don't get called, so we do this instead
    protected void ParentUpdate() {

        //NOTE: Added when we switched to using alt menu (using the cursor as consistent state with keyboard/pad)
        if (isInSelectedState && Cursor.visible == false && wasCursorVisibleWhenSelected == true) {
            Button.OnPointerExit(null);
            OnDeselect(null);
        }
        // Updated after the check above, so that check compares this frame's cursor state with the
        // previous frame's.
        wasCursorVisibleWhenSelected = Cursor.visible;
        // Runs on frames 10, 20, 30 and so on while no cursor is shown, and deselects the card if
        // its button became non-interactable or navigation moved elsewhere.
        if (isInSelectedState && Time.frameCount % 10 == 0 && !wasCursorVisibleWhenSelected) {
            if (!Button.interactable || EventSystem.current.currentSelectedGameObject != Button.gameObject) {
                Deselect();
            }
        }
    }

    void Update() {
        ParentUpdate();
    }
}
