using UnityEngine;

/// <summary>
/// Marks a canvas that HideWholeUI leaves visible when it hides the rest of the UI.
/// </summary>
public class ExemptFromWholeUIHiding : MonoBehaviour
{
}
