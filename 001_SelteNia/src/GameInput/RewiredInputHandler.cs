/*
 * Bridges global messages to Rewired input. It can enable or disable a named map category for
 * every player. It can also open the Rewired control mapper while locking the main menu canvas.
 * OpenMapper and MapperClosed are a pair driven by two messages: the first makes the canvas tagged
 * "MainCanvas" non-interactable and the second restores it. Handlers are added in OnEnable and
 * removed in OnDisable using the same method references, so the component reacts only while
 * enabled.
 */
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameInput
{
    public class RewiredInputHandler : MonoBehaviour
    {
        private ControlMapper ControlMapper;
        private CanvasGroup MenuCanvas;

        void Start()
        {
            // Looked up once at start, so OpenMapper relies on a ControlMapper already being in
            // the scene by then.
            ControlMapper = FindObjectOfType<ControlMapper>();
        }
        
        void OnActivateCategory(string name)
        {
            // Loops by index over the current player count, so every player's maps in that
            // category change together.
            for (int i = 0; i < Rewired.ReInput.players.playerCount; i++)
            {
                Rewired.ReInput.players.Players[i].controllers.maps.SetMapsEnabled(true, name);
            }
        }

        void OnDeactivateCategory(string name)
        {
            for (int i = 0; i < Rewired.ReInput.players.playerCount; i++)
            {
                Rewired.ReInput.players.Players[i].controllers.maps.SetMapsEnabled(false, name);
            }
        }

        private void OpenMapper()
        {
            // Clearing the selection and disabling interaction stop the menu underneath from
            // taking input while the mapper is open.
            EventSystem.current.SetSelectedGameObject(null);
            GameObject.FindGameObjectWithTag("MainCanvas").GetComponent<CanvasGroup>().interactable = false;
            
            ControlMapper.Open();
        }

        private void MapperClosed()
        {
            GameObject.FindGameObjectWithTag("MainCanvas").GetComponent<CanvasGroup>().interactable = true;
        }

        private void OnEnable()
        {
            Msg.Subscribe("msg.on_input_show_mapper", OpenMapper);
            Msg.Subscribe("msg.on_input_mapper_hidden", MapperClosed);
            Msg.Subscribe("msg.on_input_activate_cat", OnActivateCategory);
            Msg.Subscribe("msg.on_input_deactivate_cat", OnDeactivateCategory);
        }

        private void OnDisable()
        {
            Msg.Unsubscribe("msg.on_input_show_mapper", OpenMapper);
            Msg.Unsubscribe("msg.on_input_mapper_hidden", MapperClosed);
            Msg.Unsubscribe("msg.on_input_activate_cat", OnActivateCategory);
            Msg.Unsubscribe("msg.on_input_deactivate_cat", OnDeactivateCategory);
        }
    }
}
