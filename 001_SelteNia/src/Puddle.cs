/*
 * Trigger area that makes car wheels slippery. A collider on the CarSkidPoint layer that enters
 * gets SetSlippery with this puddle's values, unless it belongs to the wheel set passed to
 * IgnoreCollisionWith. Wheels on the ground emit splashes while inside, and UnslipOnExit clears
 * the effect on exit. Oil puddles dry out after a random number of wheel entries, and temporary
 * ones after 15 s. Drying shrinks the puddle over 5 s and then removes it through ObjectsEditor.
 */
using System.Collections;
using System.Collections.Generic;
using SelteNia;
using UnityEngine;

public class Puddle : MonoBehaviour, ITrackObject {
    public bool IsOil;
    public float SlipperyFactor;
    public float SlipperyDuration;
    public bool UnslipOnExit;
    public float Radius = 5f;
    float currentRadiusModifier = 1f;
    CarWheels ignoredWheels;
    Collider col;

    ParticleSystem splash;
    int carSkidPointLayer;
    public bool RequireRain;
    int depleteAfter;
    bool isSubscribed;

    void Start()
    {
        col = GetComponent<Collider>();
        splash = GetComponentInChildren<ParticleSystem>();
        carSkidPointLayer = LayerMask.NameToLayer("CarSkidPoint");
        if (IsOil)
        {
            // The int overload gives 20 to 99 wheel entries before an oil puddle dries out.
            depleteAfter = Random.Range(20, 100);
        }
        // Random size factor for GetRadius. It stays 1 until Start runs, so Radius 5 reports 5 at
        // first and 5 to 25 afterwards.
        currentRadiusModifier = Random.Range(1f, 5f);
    }

    public void AnimateSpill() {
        LeanTween.scale(gameObject, Vector3.one * Random.Range(0.8f, 1.2f), Random.Range(0.5f, 1f));
    }

    public void SetTemporary() {
        StartCoroutine(RemoveAfter(15f));
    }

    IEnumerator RemoveAfter(float timeout) {
        yield return new WaitForSeconds(timeout);
        DryOut();
    }

    void DryOut() {
        // In the editor, puddles never dry out.
        if (GameRuntime.GetBool(Const.BOOL_IN_EDITOR)) {
            return;
        }
        col.enabled = false;
        LeanTween.scale(gameObject, Vector3.zero, 5f).setOnComplete(() => {
            ObjectsEditor.Instance.Remove(gameObject, false);
        });
    }

    void OnTriggerEnter(Collider trig) {
        if (trig.gameObject.layer == carSkidPointLayer) {
            if (IsOil)
            {
                // Every wheel entry counts, including entries from ignored wheels.
                depleteAfter--;
                if(depleteAfter <= 0)
                {
                    DryOut();
                }
            }
            CarWheel wheel = trig.GetComponent<CarWheel>();
            if (!this.ignoredWheels || wheel.CarWheels != this.ignoredWheels) {
                wheel.SetSlippery(SlipperyFactor, SlipperyDuration, IsOil);
            }
        }
    }

    void OnTriggerStay(Collider trig) {
        if (trig.gameObject.layer == carSkidPointLayer && splash != null &&
            !trig.gameObject.GetComponent<CarWheel>().CarPhysics.IsInAir) {
            splash.transform.position = trig.transform.position;
            // The particle count is the wheel body's speed rounded down; for example, 7.9 emits 7
            // on each physics step.
            splash.Emit(Mathf.FloorToInt(trig.attachedRigidbody.velocity.magnitude));
        }
    }

    public void IgnoreCollisionWith(CarWheels wheels, float timeout) {
        ignoredWheels = wheels;
        // A new call replaces the ignored set, but each earlier Invoke still clears it when its
        // own timeout ends.
        Invoke(nameof(RemoveIgnoreWheels), timeout);
    }

    void RemoveIgnoreWheels() => ignoredWheels = null;

    void OnTriggerExit(Collider trig) {
        if (UnslipOnExit && trig.gameObject.layer == carSkidPointLayer) {
            trig.GetComponent<CarWheel>().SetSlippery(0f, 0f, false);
        }
    }

    public void SetPendingAddition(bool pending) {
        GetComponent<Collider>().enabled = !pending;
    }

    public float GetRadius() {
        return Radius * currentRadiusModifier;
    }
    void OnWeatherDisabled(string type)
    {
        if(type == "Rain" && RequireRain)
        {
            Debug.LogWarningFormat(gameObject, "Would disable puddle {0}", name);
            gameObject.SetActive(false);
        }
    }
    void OnEnable()
    {
        if (!isSubscribed)
        {
            isSubscribed = true;
            Msg.Subscribe<string>(Msg.ON_WEATHER_DISABLED, OnWeatherDisabled);
        }
    }
    private void OnDestroy()
    {
        // Stops a pending RemoveAfter and ignore timeout, so neither runs after destruction.
        StopAllCoroutines();
        CancelInvoke();
        if (isSubscribed)
        {
            Msg.Unsubscribe<string>(Msg.ON_WEATHER_DISABLED, OnWeatherDisabled);

        }
    }
}
