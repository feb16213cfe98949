// Stand-in for UnityEngine.EventSystems.UIBehaviour (the Unity engine is not available here): the MonoBehaviour base of the
// UI components; the frame loop calls its overridable Awake/OnEnable/OnDisable.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }
}
