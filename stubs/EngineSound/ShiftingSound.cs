// Stand-in for the Realistic Engine Sound asset's gear shifting add-on (the asset is not available here): a plain
// component; no sound is made.
using UnityEngine;

public class ShiftingSound : MonoBehaviour
{
}
