/*
 * Sizes a car's minimap icon from the minimap zoom and the configured minimap scale, and swaps in
 * a separate sprite when the parent Car reports IsPsycho. Zoom messages store the zoom both per
 * instance and in the shared LastZoom, and each zoom or minimap change recomputes the scale; ghost
 * tags apply LastZoom on start.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelteNia
{
    public class CarMinimapTag : MonoBehaviour
    {
        [SerializeField] Sprite directorSprite;

        SpriteRenderer ren;

        public float Scale = 1;

        public bool IsForGhost;
        Vector3 initScale = Vector3.one;

        const float BaseScale = 0.25f;

        /// <summary>
        /// Static, so tags created later can start at the zoom already in use.
        /// </summary>
        public static int LastZoom;
        int zoom = 1;

        void Start()
        {
            if (!IsForGhost)
            {
                if (GetComponentInParent<Car>().IsPsycho)
                {
                    ren = GetComponent<SpriteRenderer>();

                    ren.sprite = directorSprite;
                }
            }
            else
            {
                OnMinimapZoom(LastZoom);
            }
        }

        void OnMinimapZoom(int zoom)
        {
            this.zoom = zoom;
            LastZoom = zoom;

            OnMinimapChange(0);
        }

        void OnMinimapChange(int a)
        {
            // Skipped when MinimapScale is zero or negative, which would divide by zero or flip
            // the icon.
            if (ConfigurationState.MinimapScale > 0)
            {
                // Example: Scale 1, zoom 2, MinimapScale 4 gives 0.25 * 1 * 2 / 4 = 0.125.
                transform.localScale = initScale * BaseScale * Scale * zoom / ConfigurationState.MinimapScale;
            }
        }

        void OnEnable()
        {
            Msg.Subscribe("msg.on_minimap_zoom", OnMinimapZoom);
            Msg.Subscribe("msg.on_minimap_changed", OnMinimapChange);
        }

        void OnDisable()
        {
            Msg.Unsubscribe("msg.on_minimap_zoom", OnMinimapZoom);
            Msg.Unsubscribe("msg.on_minimap_changed", OnMinimapChange);
        }
    }
}
