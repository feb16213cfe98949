/*
 * Shows a pulsing, spinning, color-cycling marker sprite over the player's car or pedestrian for a
 * few seconds, then hides it again. Start finds the parent Car, or failing that the parent
 * Pedestrian, and destroys the marker when that racer is AI. OnCamSwitch and OnPause run on
 * messages subscribed in OnEnable; each turns the renderer back on and starts a three-second
 * countdown. Update animates the marker while the countdown runs. Afterwards it hides the
 * renderer, or leaves a static half-transparent marker for a car when twenty or more cars are in
 * the game.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelteNia
{
    public class CarMarker : MonoBehaviour
    {
        Car car;
        Pedestrian ped;
        GameObject target;
        Color c;
        Color c1, c2;
        /// <summary>
        /// Color for the static marker left after flashing when many cars exist; Start fixes its
        /// alpha at 0.5.
        /// </summary>
        Color permanentC1;
        /// <summary>
        /// Set once the static marker is applied so Update does not reapply it each frame; cleared
        /// whenever flashing restarts.
        /// </summary>
        bool permanent;
        /// <summary>
        /// Scale restored after the pulsing, which multiplies it by up to 1.1.
        /// </summary>
        Vector3 initScale;

        void Start()
        {
            initScale = this.transform.localScale;

            ren = GetComponent<SpriteRenderer>();
            // A Car takes precedence; the Pedestrian is only looked up when no Car is in the
            // parents.
            car = GetComponentInParent<Car>();
            if (car == null)
            {
                ped = GetComponentInParent<Pedestrian>();
            }

            if (car != null)
            {
                // AI racers get no marker, so the object is removed and Start returns before any
                // colors are set.
                if (car.IsAI)
                {
                    this.enabled = false;
                    Destroy(this.gameObject);
                    return;
                }

                target = car.gameObject;

                // Flashing alternates between the paint job's main color and its first layer
                // color.
                c1 = car.CarSO.PaintJob.MainColor;
                c2 = car.CarSO.PaintJob.Color[0];
                permanentC1 = c;
                permanentC1.a = 0.5f;
                ren.color = c;
            }
            else
            {
                if (ped != null)
                {
                    if (ped.Racer.IsAI)
                    {
                        this.enabled = false;
                        Destroy(this.gameObject);
                        return;
                    }

                    target = ped.gameObject;

                    c1 = Color.white;
                    c2 = Color.black;
                }
            }
        }

        void OnPause()
        {
            ren.enabled = true;
            showFor = 3;
        }

        void OnCamSwitch(GameObject carGO)
        {
            // Only reacts when the message's object is the one this marker follows.
            if (carGO == target)
            {
                ren.enabled = true;
                showFor = 3;
            }
        }

        SpriteRenderer ren;
        /// <summary>
        /// Seconds of flashing left, set to 3 by the message handlers and counted down in Update.
        /// </summary>
        float showFor = 0;

        void Update()
        {
            // A hidden marker does nothing until a message turns the renderer back on.
            if (!ren.enabled)
                return;

            // While the racing flag is set the marker is switched off at once, even mid-countdown.
            if (GameRuntime.GetBool(Const.Racing))
            {
                showFor = 0;
                ren.enabled = false;
            }

            if (showFor > 0)
            {
                permanent = false;
                float t4 = Time.unscaledTime;
                // The countdown uses scaled time while color and pulse use unscaled time, so with
                // a zero time scale the countdown stops but the animation keeps moving.
                showFor -= Time.deltaTime;
                // PingPong at six times unscaled time completes a full c1-to-c2-and-back cycle
                // every third of a second.
                c = Color.Lerp(c1, c2, Mathf.PingPong(t4 * 6, 1));
                // Alpha rises as time runs out: showFor 3 gives 0.3, 1.5 gives 0.65, and 0 gives
                // 1.
                c.a = Mathf.Lerp(1, 0.3f, showFor / 3);
                ren.color = c;

                // Scale pulses between 1 and 1.1 times the starting scale, one full cycle every
                // two thirds of a second.
                this.gameObject.transform.localScale = initScale * (1 + Mathf.PingPong(t4 * 3, 1) * 0.1f);
                this.gameObject.transform.Rotate(Vector3.forward, Time.deltaTime * 20f, Space.Self);
            }
            else
            {
                if (car != null)
                {
                    if (!permanent)
                    {
                        // With fewer than 20 cars the marker hides; otherwise it becomes a static
                        // marker at its original scale.
                        if (Car.CarsInGame.Count < 20)
                        {
                            ren.enabled = false;
                        }
                        else
                        {
                            this.gameObject.transform.localScale = initScale;
                            ren.color = permanentC1;
                            permanent = true;
                        }
                    }
                }
                else
                {
                    // Pedestrian markers always hide once the countdown ends.
                    ren.enabled = false;
                }
            }

        }

        /// <summary>
        /// The three camera messages share one handler; unsubscribing in OnDisable stops a disabled
        /// or destroyed marker from receiving them.
        /// </summary>
        void OnEnable()
        {
            Msg.Subscribe("msg.on_show_car_in_race", OnCamSwitch);
            Msg.Subscribe("msg.on_switch_camera", OnCamSwitch);
            Msg.Subscribe("msg.on_switch_zoom", OnCamSwitch);
            Msg.Subscribe("msg.on_pause", OnPause);
        }

        void OnDisable()
        {
            Msg.Unsubscribe("msg.on_show_car_in_race", OnCamSwitch);
            Msg.Unsubscribe("msg.on_switch_camera", OnCamSwitch);
            Msg.Unsubscribe("msg.on_switch_zoom", OnCamSwitch);
            Msg.Unsubscribe("msg.on_pause", OnPause);
        }
    }
}
