// Stand-in for Rewired's ControlMapper (the Rewired input library is not available here): the rebinding screen has no
// UI here; opening it only marks it open.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        public bool isOpen { get; private set; }

        public void Open() => isOpen = true;
    }
}
