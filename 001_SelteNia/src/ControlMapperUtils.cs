/*
 * Lets UI events trigger messages and save Rewired input data for players 0 to 3.
 */
using Rewired;
using UnityEngine;

public class ControlMapperUtils : MonoBehaviour
{
    public void Trigger(string message)
    {
        Msg.Trigger(message);
    }

    public void SaveSettings()
    {
        ReInput.userDataStore.SavePlayerData(0);
        ReInput.userDataStore.SavePlayerData(1);
        ReInput.userDataStore.SavePlayerData(2);
        ReInput.userDataStore.SavePlayerData(3);
    }
}
