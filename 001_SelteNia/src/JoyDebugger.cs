/*
 * Logs the connected joystick names and the current Horizontal axis value every frame.
 */
using UnityEngine;

public class JoyDebugger : MonoBehaviour
{

#region Unity events
	private void Update()
	{
		Debug.Log(string.Join(". ", Input.GetJoystickNames()));
		Debug.Log("Hor: " + Input.GetAxis("Horizontal"));
	}
#endregion
}
