using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the menu controls: wraps the Selectable on the same object so a menu can lock its
/// controls while it slides out and give them back as they were when it slides in.
/// </summary>
public class MenuObject : MonoBehaviour
{
    /// <summary>
    /// Set on controls whose selected look is drawn by other means, so the navigation leaves
    /// their sprite alone.
    /// </summary>
    public bool DoNotFixSelectedSprite;

    Selectable selectable;
    bool interactionDisabled;
    bool wasInteractable;

    public bool Interactable
    {
        get
        {
            InitializeSelectable();
            return selectable != null && selectable.interactable;
        }
    }

    public void Select()
    {
        InitializeSelectable();
        if (selectable != null)
            selectable.Select();
    }

    /// <summary>
    /// Remembers the current state only on the first call, so locking twice still restores the
    /// state from before the first lock.
    /// </summary>
    public void DisableInteraction()
    {
        InitializeSelectable();
        if (selectable == null || interactionDisabled)
            return;
        interactionDisabled = true;
        wasInteractable = selectable.interactable;
        selectable.interactable = false;
    }

    public void RestoreInteraction()
    {
        InitializeSelectable();
        if (selectable == null || !interactionDisabled)
            return;
        interactionDisabled = false;
        selectable.interactable = wasInteractable;
    }

    protected void InitializeSelectable()
    {
        if (selectable == null)
            selectable = GetComponent<Selectable>();
    }
}
