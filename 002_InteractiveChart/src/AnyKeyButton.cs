/*
 * Clicks the attached Button on every frame that any key or mouse button is held.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnyKeyButton : MonoBehaviour {
    private Button btn;

    void Awake() {
        this.btn = this.GetComponent<Button>();
    }

    void Update() {
        if (Input.anyKey) {
            this.btn.onClick.Invoke();
            return;
        }
    }
}
