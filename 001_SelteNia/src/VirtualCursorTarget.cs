/*
 * Makes an object respond to the virtual cursor as it would to the mouse. Each frame it asks
 * whether it lies under the cursor and offers itself as the cursor's target while it does. When
 * that state changes it sends OnMouseEnter or OnMouseExit; the cursor calls the other Do methods
 * for down, drag and up.
 */
using UnityEngine;

public class VirtualCursorTarget : MonoBehaviour
{
    public bool IsBelowVirtualCursor;

    void Update()
    {
        bool cur = VirtualCursor.IsTargetBelow(transform.position);
        bool was = IsBelowVirtualCursor;

        IsBelowVirtualCursor = cur;

        if ( IsBelowVirtualCursor )
        {
            VirtualCursor.SignalTarget( this );
        }


        if ( cur && !was )
        {
            DoMouseEnter();
        }
        else if ( !cur && was )
        {
            DoMouseExit();
        }
    }


    public void DoMouseDrag()
    {
        // SendMessage with default options logs an error when no component here has the method.
        SendMessage( "OnMouseDrag" );
    }

    public void DoMouseDown()
    {
        SendMessage( "OnMouseDown" );
    }

    public void DoMouseEnter()
    {
        SendMessage( "OnMouseEnter" );
    }

    public void DoMouseExit()
    {
        SendMessage( "OnMouseExit" );
    }

    public void DoMouseUp()
    {
        SendMessage( "OnMouseUp" );
    }


    private void OnDisable()
    {
        VirtualCursor.UnsetIfCurrentIs( this );
    }
}
