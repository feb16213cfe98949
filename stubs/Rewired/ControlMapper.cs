// Stand-in for Rewired's ControlMapper (the Rewired input library is not available here): the rebinding screen has no
// UI here; opening and closing it mark it open or closed and fire its screen events (which a scene wires to the game's
// messages); closing with save stores every player's data.
using UnityEngine;
using UnityEngine.Events;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        public UnityEvent onScreenOpened = new UnityEvent();
        public UnityEvent onScreenClosed = new UnityEvent();

        public bool isOpen { get; private set; }

        public void Open()
        {
            isOpen = true;
            onScreenOpened.Invoke();
        }

        public void Close(bool save)
        {
            if (!isOpen) return;
            isOpen = false;
            if (save)
                for (int i = 0; i < ReInput.players.playerCount; i++) ReInput.userDataStore.SavePlayerData(i);
            onScreenClosed.Invoke();
        }
    }
}
