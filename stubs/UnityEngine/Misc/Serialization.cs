// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute (the Unity engine is not available here): a game file
// imports the namespace; the attribute only marks a field's older name.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public sealed class FormerlySerializedAsAttribute : Attribute { }
}
