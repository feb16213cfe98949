/*
 * On start, asks the input system to activate the configured map category.
 */
using UnityEngine;

public class ActivateActionSetOnStart : MonoBehaviour
{
    public string MapCategory;

    private void Start()
    {
        Msg.Trigger("msg.on_input_activate_cat", MapCategory);
    }
}
