// Stand-in for Rewired's RewiredStandaloneInputModule (the Rewired input library is not available here): the UI input
// module keeps whether mouse input is allowed; it sends no UI events.
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : UIBehaviour
    {
        public bool allowMouseInput { get; set; } = true;
    }
}
