/*
 * Re-reads the sibling toggle button's value whenever the configured message arrives, so changes
 * made elsewhere show up on the button.
 */
using UnityEngine;
using UnityEngine.Events;


public class IntBoolTogglerButtonUpdate : MonoBehaviour
{
    IntBoolTogglerButton button;
    public string MessageToToggleUpdate;

    public void Start()
    {
        button = GetComponent<IntBoolTogglerButton>();
    }

    public void OnToggleUpdate()
    {
        button.Refresh();
    }
    
    private void OnEnable()
    {
        Msg.Subscribe(MessageToToggleUpdate, OnToggleUpdate);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe(MessageToToggleUpdate, OnToggleUpdate);
    }
}
