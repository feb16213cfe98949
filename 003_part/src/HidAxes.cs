/*
 * Gathers HID axis descriptors and serves their current values, either by position or by named
 * axis. AxisCollector sets a two-phase order of calls: AddAxis is called for each axis, then
 * Finish turns the collected list into the array that the getters read. Getters must only run
 * after Finish, because the array is assigned there. CachedAxisSource addresses axes by the order
 * they were added and scales values to the range -1 to 1. RawAxisMapper puts recognised Generic
 * Desktop usages into named slots and keeps only the remaining axes in an array addressed by
 * index.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired.Utils;
using Axis = Rewired.Platforms.RawInputAxis;

/// <summary>
/// Base protocol for collectors: AddAxis during collection, then one Finish to freeze the results.
/// </summary>
abstract class AxisCollector {

    public abstract void AddAxis(HIDPreparsedDataAxis item);
    public abstract void Finish();

}

class CachedAxisSource : AxisCollector {

    /// <summary>
    /// Holds axes only until Finish, which sets it to null, so AddAxis is valid only before Finish.
    /// </summary>
    private List<HIDPreparsedDataAxis> _axisList;
    private HIDPreparsedDataAxis[] _axes;
    private bool _finished;
    
    public CachedAxisSource() {
        _axisList = new List<HIDPreparsedDataAxis>();
    }

    public override void AddAxis(HIDPreparsedDataAxis item) {
        _axisList.Add(item);
    }

    public float GetAxisValue(int elementIndex) {
        // An out-of-range index yields 0 instead of throwing.
        if (elementIndex < 0 || elementIndex >= _axes.Length) return 0.0f;
        // The float getter scales Value, while the int getter below returns RawValue unscaled.
        return GetZeroCenteredValue(_axes[elementIndex].Value);
    }

    public int GetAxisIntValue(int elementIndex) {
        if (elementIndex < 0 || elementIndex >= _axes.Length) return 0;
        return (int)_axes[elementIndex].RawValue;
    }

    /// <summary>
    /// Divides the magnitude by 65535 and restores the sign. For example, 32767 gives about 0.5 and
    /// -65535 gives -1, and anything beyond ±65535 is clamped to ±1.
    /// </summary>
    float GetZeroCenteredValue(int value) {
        if (value == 0) return 0.0f;
        return MathTools.Clamp((MathTools.Abs(value) / 65535.0f) * MathTools.Sign(value), -1.0f, 1.0f);
    }

    public override void Finish() {
        // Repeat calls do nothing, so the array is not rebuilt from the list that was already set
        // to null.
        if (_finished) return;
        _axes = _axisList.ToArray();
        _axisList = null;
        _finished = true;
    }
}

class RawAxisMapper : AxisCollector {

    private bool _finished;
    private List<HIDPreparsedDataAxis> _axisList;
    /// <summary>
    /// Counts every non-null axis added, including those in named slots, whereas AxisCount counts
    /// only the axes left in the index array.
    /// </summary>
    private int _axesCount;

    // Cache all known axis types for quick lookup
    private HIDPreparsedDataAxis _xAxis;
    private HIDPreparsedDataAxis _yAxis;
    private HIDPreparsedDataAxis _zAxis;
    private HIDPreparsedDataAxis _xRotation;
    private HIDPreparsedDataAxis _yRotation;
    private HIDPreparsedDataAxis _zRotation;
    /// <summary>
    /// Fixed capacity of two; further sliders go to the general list.
    /// </summary>
    private readonly HIDPreparsedDataAxis[] _sliders;
    private HIDPreparsedDataAxis _vX;
    private HIDPreparsedDataAxis _vY;
    private HIDPreparsedDataAxis _vZ;
    private int _sliderCount;
    private HIDPreparsedDataAxis[] _axes;

    /// <summary>
    /// Counts only axes not put into a named slot, and is readable only after Finish.
    /// </summary>
    public int AxisCount { get { return _axes.Length; } }

    public RawAxisMapper() {
        _sliders = new HIDPreparsedDataAxis[2];
        _axisList = new List<HIDPreparsedDataAxis>();
    }

    public override void AddAxis(HIDPreparsedDataAxis item) {
        if (item == null) return;
        bool cached = false;
        // Usage page 1 is HID Generic Desktop. There, 0x30–0x35 are X, Y, Z and their rotations,
        // 0x36 is slider, and 0x40–0x42 are Vx, Vy and Vz.
        if (item.UsagePage == 1) {
            switch (item.Usage) {
                case 0x30:
                    // The first axis with each usage takes the slot; a duplicate is left uncached
                    // and falls through to the general list.
                    if (_xAxis == null) {
                        _xAxis = item;
                        cached = true;
                    }
                    break;
                case 0x31:
                    if (_yAxis == null) {
                        _yAxis = item;
                        cached = true;
                    }
                    break;
                case 0x32:
                    if (_zAxis == null) {
                        _zAxis = item;
                        cached = true;
                    }
                    break;
                case 0x33:
                    if (_xRotation == null) {
                        _xRotation = item;
                        cached = true;
                    }
                    break;
                case 0x34:
                    if (_yRotation == null) {
                        _yRotation = item;
                        cached = true;
                    }
                    break;
                case 0x35:
                    if (_zRotation == null) {
                        _zRotation = item;
                        cached = true;
                    }
                    break;
                case 0x36:
                    if (_sliderCount < 2) {
                        // only cache up to 2 sliders
                        _sliders[_sliderCount] = item;
                        _sliderCount++;
                        cached = true;
                    }
                    break;
                case 0x40:
                    if (_vX == null) {
                        _vX = item;
                        cached = true;
                    }
                    break;
                case 0x41:
                    if (_vY == null) {
                        _vY = item;
                        cached = true;
                    }
                    break;
                case 0x42:
                    if (_vZ == null) {
                        _vZ = item;
                        cached = true;
                    }
                    break;
            }
        }
        // For example, a device with X, Y and three sliders fills the X, Y and two slider slots.
        // The third slider lands here, so after Finish AxisCount is 1 and Axis.Other with index 0
        // reads that slider.
        if (!cached) _axisList.Add(item);
        _axesCount++;
    }

    /// <summary>
    /// Returns the unscaled Value of the chosen slot, or 0 if that slot was never filled; index is
    /// used only for Axis.Other.
    /// </summary>
    public int GetRawAxisValue(Axis axis, int index) {
        switch(axis) {
            case Axis.X: {
                    if (_xAxis == null) return 0;
                    return _xAxis.Value;
                }
            case Axis.Y: {
                    if (_yAxis == null) return 0;
                    return _yAxis.Value;
                }
            case Axis.Z: {
                    if (_zAxis == null) return 0;
                    return _zAxis.Value;
                }
            case Axis.XRot: {
                    if (_xRotation == null) return 0;
                    return _xRotation.Value;
                }
            case Axis.YRot: {
                    if (_yRotation == null) return 0;
                    return _yRotation.Value;
                }
            case Axis.ZRot: {
                    if (_zRotation == null) return 0;
                    return _zRotation.Value;
                }
            case Axis.Slider0: {
                    if (_sliders[0] == null) return 0;
                    return _sliders[0].Value;
                }
            case Axis.Slider1: {
                    if (_sliders[1] == null) return 0;
                    return _sliders[1].Value;
                }
            // Brake, Gas and Steering read the Vx, Vy and Vz slots respectively.
            case Axis.Brake: {
                    if (_vX == null) return 0;
                    return _vX.Value;
                }
            case Axis.Gas: {
                    if (_vY == null) return 0;
                    return _vY.Value;
                }
            case Axis.Steering: {
                    if (_vZ == null) return 0;
                    return _vZ.Value;
                }
            case Axis.Other: {
                    // Index addresses only the uncached axes, in the order they were added.
                    if (index < 0 || index >= _axes.Length) return 0;
                    if (_axes[index] == null) return 0;
                    return _axes[index].Value;
                }
            default: return 0;
        }
    }

    public override void Finish() {
        // A second call is a no-op, as in CachedAxisSource.
        if (_finished) return;
        _axes = _axisList.ToArray();
        _axisList = null;
        _finished = true;
    }
}
