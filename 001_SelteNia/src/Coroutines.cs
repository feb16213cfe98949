using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Coroutine helpers.
/// </summary>
public static class Coroutines {
    /// <summary>
    /// Runs a coroutine to its end right away, on the caller's thread, without frames: nested
    /// IEnumerators are run in place, every other yield (null, WaitForSeconds, WaitUntil,
    /// AsyncOperation …) goes on at once, as there is no frame to wait for.
    /// </summary>
    public static void WaitForCoroutine(IEnumerator routine) {
        var stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0) {
            var top = stack.Peek();
            if (!top.MoveNext()) {
                stack.Pop();
                continue;
            }
            // A CustomYieldInstruction is an IEnumerator too, but waits on time or a condition that
            // can't change here.
            if (top.Current is IEnumerator nested && !(top.Current is CustomYieldInstruction)) {
                stack.Push(nested);
            }
        }
    }
}
