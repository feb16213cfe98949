/*
 * Fades a roof sprite out over one second while an object tagged "Car" is inside the trigger, and
 * back in when it leaves. The roof is also shown on the editor's no-car message. Each fade first
 * cancels any running tween on this object and starts from the current alpha, so reversing midway
 * does not jump.
 */
using UnityEngine;

public class ServiceBuilding : MonoBehaviour
{
    public SpriteRenderer Roof;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Car"))
        {
            HideRoof();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Car"))
        {
            ShowRoof();
        }
    }

    void HideRoof()
    {
        LeanTween.cancel(gameObject);
        LeanTween
            .value(gameObject, Roof.color.a, 0f, 1f)
            .setOnUpdate(UpdateRoofAlpha);
    }

    void ShowRoof()
    {
        LeanTween.cancel(gameObject);
        LeanTween
            .value(gameObject, Roof.color.a, 1f, 1f)
            .setOnUpdate(UpdateRoofAlpha);
    }

    void UpdateRoofAlpha(float a)
    {
        var c = Roof.color;
        c.a = a;
        Roof.color = c;
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_ed_no_car", ShowRoof);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_ed_no_car", ShowRoof);
    }
}
