// Stand-in for UnityEngine.UI.Selectable, Navigation and SpriteState (the Unity engine is not available here):
// interactable state, selection through EventSystem.current, explicit and automatic navigation; no visual transitions.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler, IPointerExitHandler
    {
        static readonly List<Selectable> enabledSelectables = new List<Selectable>();
        bool interactableValue = true;
        Graphic targetGraphic;

        static Selectable() { Engine.resetHooks.Add(enabledSelectables.Clear); }

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public SpriteState spriteState { get; set; }
        public Image image => targetGraphic as Image;

        // Turning it off while it is selected clears the selection.
        public bool interactable
        {
            get => interactableValue;
            set
            {
                if (interactableValue == value) return;
                interactableValue = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        protected override void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }
        protected override void OnEnable() { enabledSelectables.Add(this); }
        protected override void OnDisable() { enabledSelectables.Remove(this); }

        // Interactable unless it, or an enabled CanvasGroup above it, is not.
        internal bool IsInteractable()
        {
            if (!interactableValue) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }

        public Selectable FindSelectableOnLeft() => FindNeighbour(navigation.selectOnLeft, Navigation.Mode.Horizontal, -Vector3.right);
        public Selectable FindSelectableOnRight() => FindNeighbour(navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        public Selectable FindSelectableOnUp() => FindNeighbour(navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public Selectable FindSelectableOnDown() => FindNeighbour(navigation.selectOnDown, Navigation.Mode.Vertical, -Vector3.up);

        Selectable FindNeighbour(Selectable explicitTarget, Navigation.Mode axisMode, Vector3 direction)
        {
            Navigation.Mode mode = navigation.mode;
            if (mode == Navigation.Mode.Explicit) return explicitTarget;
            if (mode != Navigation.Mode.Automatic && mode != axisMode) return null;
            return FindSelectable(transform.rotation * direction);
        }

        // Automatic navigation: the nearest interactable, navigable selectable lying in the given direction;
        // one straight ahead beats one off to the side at the same distance.
        Selectable FindSelectable(Vector3 direction)
        {
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = float.PositiveInfinity;
            foreach (Selectable s in enabledSelectables)
            {
                if (s == this || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 offset = s.transform.position - from;
                float along = Vector3.Dot(direction, offset);
                if (along <= 0f) continue;
                float score = offset.sqrMagnitude / along;
                if (score < bestScore) { bestScore = score; best = s; }
            }
            return best;
        }
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite selectedSprite { get; set; }
    }
}
