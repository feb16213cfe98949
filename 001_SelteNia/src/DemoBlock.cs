/*
 * Keeps this object active only when ShowDynamicBackgrounds is zero.
 */
using UnityEngine;

public class DemoBlock : MonoBehaviour
{
	void Start()
	{
		this.gameObject.SetActive(ConfigurationState.ShowDynamicBackgrounds == 0);
	}
}
