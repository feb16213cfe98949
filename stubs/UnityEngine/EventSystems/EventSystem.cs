// Stand-in for UnityEngine.EventSystems.EventSystem (the Unity engine is not available here): the first enabled
// EventSystem is current; it holds the selected GameObject and sends OnDeselect to the old selection's and OnSelect to
// the new selection's active handlers. Nothing is drawn, so the pointer is never over a UI object.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;
        bool selecting;

        static EventSystem() { Engine.resetHooks.Add(systems.Clear); }

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;
        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject => selected;
        internal bool alreadySelecting => selecting;

        protected override void OnEnable() { systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }

        public bool IsPointerOverGameObject() => false;

        public void SetSelectedGameObject(GameObject selection)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + (selection != null ? selection.name : "null") + " while already selecting an object.");
                return;
            }
            selecting = true;
            try
            {
                if (selection == selected) return;
                var data = new BaseEventData(this);
                Send<IDeselectHandler>(selected, h => h.OnDeselect(data));
                selected = selection;
                Send<ISelectHandler>(selected, h => h.OnSelect(data));
            }
            finally { selecting = false; }
        }

        // Calls the handler on each component of the target that implements it and is active and enabled; an exception is logged.
        internal static void Send<T>(GameObject target, Action<T> call) where T : class
        {
            if (target == null) return;
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!(c is T handler) || c is Behaviour b && !b.isActiveAndEnabled) continue;
                try { call(handler); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
