// Stand-in for Rewired's input events (the Rewired input library is not available here): the kinds of event a player's
// input-event delegate listens for, and the data it receives. Only the Update loop exists here, once a frame.
namespace Rewired
{
    public enum UpdateLoopType { Update, FixedUpdate, OnGUI }

    // ButtonDown is the same as ButtonJustPressed; values without a name here (the game casts 19) never fire.
    public enum InputActionEventType
    {
        ButtonPressed = 1,
        ButtonJustPressed = 2,
        ButtonJustReleased = 3,
        ButtonDown = 4,
        AxisActiveOrJustInactive = 21
    }

    public readonly struct InputActionEventData
    {
        internal InputActionEventData(Player player, int actionId, InputActionEventType eventType)
        {
            this.player = player;
            this.actionId = actionId;
            this.eventType = eventType;
        }

        public Player player { get; }
        public int actionId { get; }
        public InputActionEventType eventType { get; }

        public float GetAxis() => player.GetAxis(actionId);
        public bool IsCurrentInputSource(ControllerType controllerType) => player.SourceOf(actionId) == controllerType;
    }
}
