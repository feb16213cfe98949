/*
 * Scales the object every frame with the main camera's orthographic size: the defaults at size 50
 * give 1.2*50/25 = 2.4.
 */
using UnityEngine;

public class DistanceScaler : MonoBehaviour
{
	public float Size = 1.2f;
	public float DistanceFactor = 25.0f;
	public float ExtraMagnification = 1f;

	void Start ()
	{
		Resize();
	}
	
	void Update ()
	{
		Resize();
	}

    private void Resize()
    {
        transform.localScale = Vector3.one * (Size * ExtraMagnification) * (Camera.main.orthographicSize / DistanceFactor);
    }
}
