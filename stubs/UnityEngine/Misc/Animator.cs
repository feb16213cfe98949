// Stand-in for UnityEngine.Animator (the Unity engine is not available here): keeps its speed; parameters set on it drive
// no animation.
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value) { }
        public void SetFloat(string name, float value) { }
        public void SetInteger(string name, int value) { }
        public void SetTrigger(string name) { }
    }
}
