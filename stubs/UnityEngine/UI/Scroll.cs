// Stand-in for UnityEngine.UI.ScrollRect and Scrollbar (the Unity engine is not available here): they keep the scroll
// position that is set; nothing scrolls on its own.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class Scrollbar : Selectable
    {
    }
}
