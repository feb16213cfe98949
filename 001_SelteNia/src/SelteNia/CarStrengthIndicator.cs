/*
 * Sets an arrow image and label that compare one car's tuned speed index against an optional
 * benchmark car. In time-attack mode both cars are compared with time-trial tuning; with no
 * benchmark the arrow shows equal.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelteNia {
    public class CarStrengthIndicator : MonoBehaviour {
        public Image IndicatorImage;
        public TMP_Text IndicatorText;
        public Color ColorEqual;
        public Color ColorStronger;
        public Color ColorWeaker;

        public void Load(OwnedCar thisCar, OwnedCar benchmarkCar = null) {
            if (RaceMode.IsTimeAttack) {
                thisCar = thisCar.Copy;
                // In time attack every car is measured at the same tuning, so the arrow reflects
                // the base car only.
                thisCar.Tuning = CarTuning.TimeTrial;
                if (benchmarkCar != null && benchmarkCar.Car != null) {
                    benchmarkCar = benchmarkCar.Copy;
                    benchmarkCar.Tuning = CarTuning.TimeTrial;
                }
            }
            int indexA = 0;
            if (thisCar != null && thisCar.Car != null) {
                indexA = thisCar.Car.SpeedIndexTuned;
            }
            // Defaulting to indexA makes a missing benchmark, or one without a Car, read as equal.
            int indexB = indexA;
            if (benchmarkCar != null && benchmarkCar.Car != null) {
                indexB = benchmarkCar.Car.SpeedIndexTuned;
            }
            if (indexA == indexB) {
                IndicatorImage.transform.localRotation = Quaternion.Euler(0, 0, 0f);
                IndicatorImage.color = ColorEqual;
            } else if (indexA > indexB) {
                // For example 120 against 100 rotates the arrow 90 degrees, uses ColorStronger and
                // shows "120".
                IndicatorImage.transform.localRotation = Quaternion.Euler(0, 0, 90f);
                IndicatorImage.color = ColorStronger;
            } else if (indexA < indexB) {
                IndicatorImage.transform.localRotation = Quaternion.Euler(0, 0, -90f);
                IndicatorImage.color = ColorWeaker;
            }
            // The label always shows this car's index, never the benchmark's.
            IndicatorText.SetText(indexA.ToString());
        }
    }
}
