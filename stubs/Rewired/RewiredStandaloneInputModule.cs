// Stand-in for Rewired's RewiredStandaloneInputModule (the Rewired input library is not available here): the UI input
// module on the event system's object. Each frame, for each playing player, a UI direction pressed (its action, asked by
// the names the module's settings hold, crossing half way: UIHorizontal, UIVertical) moves the event system's selection
// to the selectable found that way (FindSelectableOnLeft/Right/Up/Down; none found keeps it), and UISubmit and UICancel
// send submit and cancel to the selected object. It keeps whether mouse input is allowed; nothing is drawn, so it sends
// no pointer events.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : UIBehaviour
    {
        public bool allowMouseInput { get; set; } = true;

        void Update()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.gameObject != gameObject) return;
            int horizontal = ReInput.mapping.Action("UIHorizontal").id, vertical = ReInput.mapping.Action("UIVertical").id;
            int submit = ReInput.mapping.Action("UISubmit").id, cancel = ReInput.mapping.Action("UICancel").id;
            var data = new BaseEventData(system);
            foreach (Player player in ReInput.players.Players)
            {
                if (!player.isPlaying) continue;
                Selectable from = system.currentSelectedGameObject != null ? system.currentSelectedGameObject.GetComponent<Selectable>() : null;
                Selectable to = from == null ? null
                    : Pressed(player, horizontal, 1f) ? from.FindSelectableOnRight() : Pressed(player, horizontal, -1f) ? from.FindSelectableOnLeft()
                    : Pressed(player, vertical, 1f) ? from.FindSelectableOnUp() : Pressed(player, vertical, -1f) ? from.FindSelectableOnDown() : null;
                if (to != null) to.Select();
                if (player.GetButtonDown(submit)) EventSystem.Send<ISubmitHandler>(system.currentSelectedGameObject, h => h.OnSubmit(data));
                if (player.GetButtonDown(cancel)) EventSystem.Send<ICancelHandler>(system.currentSelectedGameObject, h => h.OnCancel(data));
            }
        }

        static bool Pressed(Player player, int actionId, float direction) =>
            player.GetAxisRaw(actionId) * direction > 0.5f && player.Previous(actionId) * direction <= 0.5f;
    }
}
