// The host's handle on the engine stand-in: the only members that Unity's API lacks and the host (the Player, the tests) needs.
// Nothing in the game uses it.
using System;
using UnityEngine;
using ControllerType = Rewired.ControllerType;
using ReInput = Rewired.ReInput;

public static class Host
{
    public const float DefaultStep = 1f / 60f;

    public static void Frame(float dt = DefaultStep) => Engine.Frame(dt);

    public static void RunFrames(int count, float dt = DefaultStep)
    {
        for (int i = 0; i < count; i++) Engine.Frame(dt);
    }

    /// Runs frames until the condition holds; false when it still doesn't after maxFrames.
    public static bool RunUntil(Func<bool> condition, int maxFrames = 3000, float dt = DefaultStep)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            Engine.Frame(dt);
        }
        return condition();
    }

    public static void PressKey(KeyCode key) => Input.Press(key);
    public static void ReleaseKey(KeyCode key) => Input.Release(key);
    public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;

    /// The keyboard reads a Windows keyboard source (003_part's KeyboardSource) in place of the keys pressed here, as Rewired
    /// does on Windows with the source its platform starts.
    public static void UseKeyboardSource(Rewired.Interfaces.IUnifiedKeyboardSource source) => ReInput.controllers.Keyboard.source = source;

    /// What the control mapper's screen does when the user assigns an element to an action (it has no UI here): the
    /// player's binding of the action on that controller type (in that direction) becomes the element.
    public static void MapElement(int playerId, int actionId, string elementName, ControllerType type = ControllerType.Keyboard, bool negative = false) =>
        ReInput.MapElement(playerId, actionId, elementName, type, negative);

    /// Plugs a joystick into a player, or unplugs the player's last one; Rewired's connected/disconnected events fire.
    public static void PlugJoystick(int playerId, bool plugged = true, string name = "Joystick")
    {
        if (plugged) ReInput.ConnectJoystick(playerId, name);
        else ReInput.DisconnectJoystick(playerId, ReInput.LastJoystick(playerId));
    }

    /// Sets an element of the player's last plugged joystick as its device reports it: "Axis 1".. -1..1, "Button 1".. 0 or 1.
    public static void SetJoystickElement(int playerId, string element, float value) => ReInput.LastJoystick(playerId).values[element] = value;

    /// Delivers a contact as the physics engine would (the stand-in has no collision world): the receiver's behaviours get
    /// the message (OnCollisionEnter, OnCollisionStay or OnCollisionExit) with a Collision holding the other collider, its
    /// rigidbody, the relative velocity and one contact point (by default the receiver's position).
    public static void Collide(GameObject receiver, Collider other, Vector3 relativeVelocity = default, string message = "OnCollisionEnter",
        Vector3? contactPoint = null) =>
        receiver.SendMessage(message, new Collision(other, relativeVelocity, contactPoint ?? receiver.transform.position), SendMessageOptions.DontRequireReceiver);

    /// Delivers a trigger contact: the trigger's behaviours get OnTriggerEnter (or the given message) with the other collider.
    public static void Trigger(Collider trigger, Collider other, string message = "OnTriggerEnter") =>
        trigger.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);

    /// Another player's score on a Steam leaderboard, as Steam's servers would hold it (lower is better on lap-time boards),
    /// with the file that player attached to it (a ghost), if any.
    public static void AddLeaderboardScore(string leaderboard, string player, int score, bool lowerIsBetter = true, byte[] attachedFile = null) =>
        Steamworks.SteamUserStats.AddOtherScore(leaderboard, lowerIsBetter ? Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
            : Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, Steamworks.SteamFriends.OtherPlayer(player), score,
            attachedFile == null ? Steamworks.UGCHandle_t.Invalid : Steamworks.SteamRemoteStorage.Share(player + ".ghost", attachedFile));

    /// The screenshots that the game asked Steam to take since the reset (Steam's overlay would take them).
    public static int SteamScreenshots => Steamworks.SteamScreenshots.triggered;

    /// A prefab that the game loads by its Resources path (prefabs are engine data): Resources.Load gives it. Keep it under
    /// an inactive root so that it stays out of the frame loop while its copies run.
    public static void AddPrefab(string resourcesPath, GameObject prefab) => Resources.AddPrefab(resourcesPath, prefab);


    /// Hooks that other stand-ins (Rewired, Steam ...) add to be reset with the engine.
    public static event Action OnReset;

    public static void Reset()
    {
        Engine.Reset();
        UnityEngine.SceneManagement.SceneManager.Reset();
        Input.Reset();
        PlayerPrefs.Reset();
        Resources.ClearPrefabs();
        Application.Reset();
        OnReset?.Invoke();
    }
}
