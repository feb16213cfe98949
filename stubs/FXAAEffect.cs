// Stand-in for the FXAA post-processing image effect (a third-party camera script, not available here): a plain
// component that can be switched on and off; nothing is drawn.
using UnityEngine;

public class FXAAEffect : MonoBehaviour
{
}
