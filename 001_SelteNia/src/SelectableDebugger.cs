/*
 * Destroys its own component on Awake, so its four Selectable fields are never read at runtime.
 */
using UnityEngine;
using UnityEngine.UI;
public class SelectableDebugger : MonoBehaviour {
	public Selectable Up;
	public Selectable Down;
	public Selectable Left;
	public Selectable Right;
	private void Awake() {
		Destroy(this);
	}
}
