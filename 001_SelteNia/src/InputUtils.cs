/*
 * Reports whether player 0 last used a joystick, and gives a speed multiplier from the modifier
 * keys being held.
 */
using Rewired;
using UnityEngine;

public static class InputUtils
{
    public static bool IsControllerInUse
    {
        get
        {
            var controller = LastActiveController;
            
            if (controller == null)
                return false;
            
            return controller.type == ControllerType.Joystick;
        }
    }

    public static Controller LastActiveController =>
        ReInput.players.GetPlayer(0).controllers.GetLastActiveController();

    public static float ShiftModifier
    {
        get
        {
            // Shift wins over Alt: holding both gives 0.25, Alt alone gives 2, and neither gives
            // 1.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                return 0.25f;

            if (Input.GetKey(KeyCode.LeftAlt))
                return 2f;

            return 1;
        }
    }
}
