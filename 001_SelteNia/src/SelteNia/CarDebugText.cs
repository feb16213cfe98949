/*
 * Destroys its own GameObject in Awake, so its fields are never used.
 */
using TMPro;
using UnityEngine;

namespace SelteNia
{
  public class CarDebugText : MonoBehaviour
  {
    private TextMeshPro text;
    private Car car;

    private void Awake()
    {
      Destroy(gameObject);
    }
  }
}
