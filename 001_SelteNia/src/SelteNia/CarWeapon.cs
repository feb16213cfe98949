/*
 * Holds a car's current weapon and forwards fire input, collisions and graphics scaling to it.
 * Load must run first: it stores the Car that FirePressed dereferences and disables the component
 * outside weapon races, which stops Update and triggers OnDisable. Equip drops any held weapon
 * before taking the new one.
 */
using UnityEngine;

namespace SelteNia {
    public class CarWeapon : MonoBehaviour {
        internal Car Car;
        internal CarSpeechBubble SpeechBubble;

        /// <summary>
        /// Counts down only in weapon races and stops once negative, e.g. 0.01 minus a 0.016 frame
        /// leaves -0.006.
        /// </summary>
        public float ZoneCooldown = 0f;

        private IWeapon weapon;
        /// <summary>
        /// Set and cleared together with weapon, so it is true exactly while a weapon is held.
        /// </summary>
        private bool hasWeapon;
        private Vector3 initialScale;
        private bool isRaceWithWeapons;

        public IWeapon Weapon => weapon;

        private void Awake() {
            initialScale = transform.localScale;
        }

        public void SetGraphicsScale(float scale, int orderOffset) {
            // Z stays 1 so only the 2D footprint scales; orderOffset goes to the weapon.
            transform.localScale = new Vector3(scale, scale, 1);
            if (weapon != null) {
                weapon.SetGraphicsScale(orderOffset);
            }
        }

        public void RestoreGraphicsScale() {
            transform.localScale = initialScale;
            if (weapon != null) {
                weapon.RestoreGraphicsScale();
            }
        }

        public bool IsEquipped => hasWeapon;

        public void Equip(IWeapon weapon) {
            if (IsEquipped) {
                // The old weapon is dropped before being replaced, so it is not lost silently.
                this.weapon.Drop();
            }
            Car?.CarInput?.Vibrate(0.2f, 0.2f);
            this.weapon = weapon;
            hasWeapon = true;
        }

        public void Unequip() {
            weapon = null;
            hasWeapon = false;
        }

        public void FirePressed() {
            if (Car.CarPhysics.ControlsLocked) {
                return;
            }
            // FireReleased has no lock check, so a release still reaches the weapon while controls
            // are locked.
            if (hasWeapon) {
                weapon.FirePressed();
            }
        }

        public void FireReleased() {
            if (hasWeapon) {
                weapon.FireReleased();
            }
        }

        void Update() {
            if (isRaceWithWeapons && ZoneCooldown >= 0f) {
                ZoneCooldown -= Time.deltaTime;
            }
        }

        internal bool PreHandleCarCollision(Collision col) {
            if (hasWeapon == false) {
                // With no weapon the collision is passed on; otherwise the weapon's result
                // decides.
                return true;
            }
            return weapon.OnCarCollision(col);
        }

        internal void Load(Car car) {
            isRaceWithWeapons = GameRuntime.GetBool(Const.HAS_RACE_WITH_WEAPONS);
            if (!isRaceWithWeapons) {
                // Disabling also runs OnDisable, cancelling this component's invokes and
                // coroutines.
                enabled = false;
            }
            Car = car;
            // Centres the weapon on its parent, the car.
            transform.localPosition = Vector3.zero;
        }

        void OnDisable() {
            // Just in case we end some tasks
            CancelInvoke();
            StopAllCoroutines();
        }
    }
}
