// Stand-in for UnityEngine.Light (the Unity engine is not available here): keeps its intensity; lights nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
