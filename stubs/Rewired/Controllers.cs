// Stand-in for Rewired's controllers (the Rewired input library is not available here): the keyboard and mouse every
// player has, and joysticks that the Host connects to a player.
namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public abstract class Controller
    {
        internal Controller(string name, ControllerType type)
        {
            this.name = name;
            this.type = type;
        }

        public string name { get; }
        public ControllerType type { get; }

        public abstract class Extension { }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base("Keyboard", ControllerType.Keyboard) { }
    }

    public sealed class Mouse : Controller
    {
        internal Mouse() : base("Mouse", ControllerType.Mouse) { }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(string name) : base(name, ControllerType.Joystick) { }
    }

    public sealed class ControllerStatusChangedEventArgs : System.EventArgs
    {
        internal ControllerStatusChangedEventArgs(string name) { this.name = name; }

        public string name { get; }
    }
}
