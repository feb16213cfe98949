/*
 * Turns a bridged joystick's raw state into element values. Direct-input axis fields in
 * owner.CurrentData are scaled into -1..1, and each mapped button source is resolved from the
 * button array, an axis, a hat, or a custom calculation. IsButtonSourcePressed is the central
 * dispatcher: it calls GetDirectAxisValue for axis sources and IsHatDirectionPressed for hat
 * sources, and it uses TryGetCustomButtonState and TryGetCustomAxisValue to feed a
 * SerializedMethod before processing it. Hat angles are integers in steps of 4500 per 45 degrees
 * over a 36000 circle, and negative values mean no direction. All checks read the shared
 * buttonCount, hatCount and hardwareMap fields.
 */
using Rewired;
using Rewired.Data.Mapping;
using Rewired.Utils.Classes;
using Rewired.Utils.Classes.Data;
using UnityEngine;

internal partial class JoystickInputManager : PlatformInputManager, IInputDeviceManager {
    private partial class BridgedJoystick : Rewired.Interfaces.IInputManagerJoystickPublic {

        /// <summary>
        /// Picks the CurrentData field that matches the axis enum value and scales it with
        /// NormalizeRawAxis. The slider cases read fixed indices 0 and 1, so those slider arrays
        /// must have at least two entries.
        /// </summary>
        private float GetDirectAxisValue( Rewired.Platforms.DirectInputAxis axis ) {
            switch ( axis ) {
                case Rewired.Platforms.DirectInputAxis.X:
                return NormalizeRawAxis( owner.CurrentData.axisX );
                case Rewired.Platforms.DirectInputAxis.Y:
                return NormalizeRawAxis( owner.CurrentData.axisY );
                case Rewired.Platforms.DirectInputAxis.Z:
                return NormalizeRawAxis( owner.CurrentData.axisZ );
                case Rewired.Platforms.DirectInputAxis.ROTATION_X:
                return NormalizeRawAxis( owner.CurrentData.rotationX );
                case Rewired.Platforms.DirectInputAxis.ROTATION_Y:
                return NormalizeRawAxis( owner.CurrentData.rotationY );
                case Rewired.Platforms.DirectInputAxis.ROTATION_Z:
                return NormalizeRawAxis( owner.CurrentData.rotationZ );
                case Rewired.Platforms.DirectInputAxis.SLIDER_1:
                return NormalizeRawAxis( owner.CurrentData.sliders[ 0 ] );
                case Rewired.Platforms.DirectInputAxis.SLIDER_2:
                return NormalizeRawAxis( owner.CurrentData.sliders[ 1 ] );
                case Rewired.Platforms.DirectInputAxis.VELOCITY_X:
                return NormalizeRawAxis( owner.CurrentData.velocityX );
                case Rewired.Platforms.DirectInputAxis.VELOCITY_Y:
                return NormalizeRawAxis( owner.CurrentData.velocityY );
                case Rewired.Platforms.DirectInputAxis.VELOCITY_Z:
                return NormalizeRawAxis( owner.CurrentData.velocityZ );
                case Rewired.Platforms.DirectInputAxis.ANGULAR_VELOCITY_X:
                return NormalizeRawAxis( owner.CurrentData.angularVelocityX );
                case Rewired.Platforms.DirectInputAxis.ANGULAR_VELOCITY_Y:
                return NormalizeRawAxis( owner.CurrentData.angularVelocityY );
                case Rewired.Platforms.DirectInputAxis.ANGULAR_VELOCITY_Z:
                return NormalizeRawAxis( owner.CurrentData.angularVelocityZ );
                case Rewired.Platforms.DirectInputAxis.VELOCITY_SLIDER_1:
                return NormalizeRawAxis( owner.CurrentData.velocitySliders[ 0 ] );
                case Rewired.Platforms.DirectInputAxis.VELOCITY_SLIDER_2:
                return NormalizeRawAxis( owner.CurrentData.velocitySliders[ 1 ] );
                case Rewired.Platforms.DirectInputAxis.ACCEL_X:
                return NormalizeRawAxis( owner.CurrentData.accelerationX );
                case Rewired.Platforms.DirectInputAxis.ACCEL_Y:
                return NormalizeRawAxis( owner.CurrentData.accelerationY );
                case Rewired.Platforms.DirectInputAxis.ACCEL_Z:
                return NormalizeRawAxis( owner.CurrentData.accelerationZ );
                case Rewired.Platforms.DirectInputAxis.ANGULAR_ACCEL_X:
                return NormalizeRawAxis( owner.CurrentData.angularAccelerationX );
                case Rewired.Platforms.DirectInputAxis.ANGULAR_ACCEL_Y:
                return NormalizeRawAxis( owner.CurrentData.angularAccelerationY );
                case Rewired.Platforms.DirectInputAxis.ANGULAR_ACCEL_Z:
                return NormalizeRawAxis( owner.CurrentData.angularAccelerationZ );
                case Rewired.Platforms.DirectInputAxis.ACCEL_SLIDER_1:
                return NormalizeRawAxis( owner.CurrentData.accelerationSliders[ 0 ] );
                case Rewired.Platforms.DirectInputAxis.ACCEL_SLIDER_2:
                return NormalizeRawAxis( owner.CurrentData.accelerationSliders[ 1 ] );
                case Rewired.Platforms.DirectInputAxis.FORCE_X:
                return NormalizeRawAxis( owner.CurrentData.forceX );
                case Rewired.Platforms.DirectInputAxis.FORCE_Y:
                return NormalizeRawAxis( owner.CurrentData.forceY );
                case Rewired.Platforms.DirectInputAxis.FORCE_Z:
                return NormalizeRawAxis( owner.CurrentData.forceZ );
                case Rewired.Platforms.DirectInputAxis.TORQUE_X:
                return NormalizeRawAxis( owner.CurrentData.torqueX );
                case Rewired.Platforms.DirectInputAxis.TORQUE_Y:
                return NormalizeRawAxis( owner.CurrentData.torqueY );
                case Rewired.Platforms.DirectInputAxis.TORQUE_Z:
                return NormalizeRawAxis( owner.CurrentData.torqueZ );
                case Rewired.Platforms.DirectInputAxis.FORCE_SLIDER_1:
                return NormalizeRawAxis( owner.CurrentData.forceSliders[ 0 ] );
                case Rewired.Platforms.DirectInputAxis.FORCE_SLIDER_2:
                return NormalizeRawAxis( owner.CurrentData.forceSliders[ 1 ] );
            }

            // Any axis value without a case reads as centered rather than throwing.
            return 0f;
        }

        /// <summary>
        /// Decides whether one mapped button source is held this frame. The answer comes from the
        /// button array, an axis pushed past its dead zone toward one pole, a hat direction, or a
        /// nonzero custom-calculation result. Any unknown or out-of-range source reports not
        /// pressed.
        /// </summary>
        private bool IsButtonSourcePressed( HardwareJoystickMap.Platform_RawOrDirectInput.Button_Base source, bool[] buttons, int[] hats ) {
            if ( source.sourceType == HardwareElementSourceTypeWithHat.Button ) {
                // Blocking buttons take priority: if any listed button is held, the source reads
                // as released even when its own button is down.
                if ( source.ignoreIfButtonsActive ) {
                    for ( int i = 0; i < source.ignoreIfButtonsActiveButtons.Length; i++ ) {
                        if ( buttons[ source.ignoreIfButtonsActiveButtons[ i ] ] ) {
                            return false;
                        }
                    }
                }

                // Every listed button must be held. An empty list returns false because
                // anyRequired never becomes true. For example, with required {2, 5}, button 2 held
                // and 5 up, the result is false.
                if ( source.requireMultipleButtons ) {
                    bool anyRequired = false;
                    for ( int i = 0; i < source.requiredButtons.Length; i++ ) {
                        if ( !buttons[ source.requiredButtons[ i ] ] ) {
                            return false;
                        }
                        anyRequired = true;
                    }
                    return anyRequired;
                }

                int buttonIndex = source.sourceButton;
                // The index must be below both the device's button count and the hard cap of 128.
                if ( buttonIndex < 0 || buttonIndex >= this.buttonCount || buttonIndex >= 128 ) {
                    return false;
                }
                return buttons[ buttonIndex ];
            }
            if ( source.sourceType == HardwareElementSourceTypeWithHat.Axis ) {
                float value;
                // Only axis numbers 1 through 32 are cast to DirectInputAxis; anything else counts
                // as not pressed.
                if ( source.sourceAxis <= 0 || source.sourceAxis > 32 ) {
                    return false;
                }
                value = GetDirectAxisValue( (Rewired.Platforms.DirectInputAxis)( source.sourceAxis ) );
                // The dead zone is inclusive: with axisDeadZone 0.2, a value of exactly 0.2 is
                // still released.
                if ( Rewired.Utils.MathTools.Abs( value ) <= source.axisDeadZone ) {
                    return false;
                }
                // A positive-pole source ignores negative deflection, and a negative-pole source
                // ignores positive deflection, so one axis can drive two opposing buttons.
                if ( source.sourceAxisPole == Pole.Positive ) {
                    if ( value < 0.0f ) {
                        return false;
                    }
                }
                else if ( value > 0.0f ) {
                    return false;
                }
                return true;
            }
            if ( source.sourceType == HardwareElementSourceTypeWithHat.Hat ) {
                int hat = source.sourceHat;
                // The hat must exist on the device, and only the first four hat slots are read
                // from the hats array.
                if ( hat >= 0 && hat < this.hatCount ) {
                    if ( hat >= 4 ) {
                        return false;
                    }
                    // Each of the eight directions becomes a step count 0..7 clockwise from Up.
                    // IsHatDirectionPressed multiplies that step by 4500 to get the target angle.
                    switch ( source.sourceHatDirection ) {
                        case HatDirection.Up:
                        return this.IsHatDirectionPressed( hats[ hat ], 0, source.sourceHatType );
                        case HatDirection.UpRight:
                        return this.IsHatDirectionPressed( hats[ hat ], 1, source.sourceHatType );
                        case HatDirection.Right:
                        return this.IsHatDirectionPressed( hats[ hat ], 2, source.sourceHatType );
                        case HatDirection.DownRight:
                        return this.IsHatDirectionPressed( hats[ hat ], 3, source.sourceHatType );
                        case HatDirection.Down:
                        return this.IsHatDirectionPressed( hats[ hat ], 4, source.sourceHatType );
                        case HatDirection.DownLeft:
                        return this.IsHatDirectionPressed( hats[ hat ], 5, source.sourceHatType );
                        case HatDirection.Left:
                        return this.IsHatDirectionPressed( hats[ hat ], 6, source.sourceHatType );
                        case HatDirection.UpLeft:
                        return this.IsHatDirectionPressed( hats[ hat ], 7, source.sourceHatType );
                    }
                    return false;
                }
                return false;
            } else if ( source.sourceType == HardwareElementSourceTypeWithHat.CustomCalculation ) {
                // Custom calculation settings live on Element, so a CustomCalculation source must
                // actually be an Element for this cast to succeed.
                var element = (HardwareJoystickMap.Platform_RawOrDirectInput.Element)source;
                SerializedMethod calc;
                if ( element.customCalculation == null ) {
                    return false;
                }
                calc = element.customCalculation;
                // Only calculations that produce a float can be read as a pressed or released
                // state.
                if ( calc.ResultType != TypeWrapper.DataType.Float ) {
                    return false;
                }
                var customCalculationSourceData = element.customCalculationSourceData;

                if ( customCalculationSourceData == null ) return false;
                // Each non-null source entry adds at most one input, in array order. Buttons add 1
                // or 0, and axes add their processed value. Entries that fail validation are
                // skipped, so the calculation can receive fewer inputs than there are entries.
                for ( int i = 0; i < customCalculationSourceData.Length; i++ ) {
                    if ( customCalculationSourceData[ i ] != null ) {
                        switch ( (HardwareElementSourceTypeWithHat)customCalculationSourceData[ i ].sourceType ) {
                            case HardwareElementSourceTypeWithHat.Button:
                            if ( !TryGetCustomButtonState( customCalculationSourceData[ i ], buttons, out var isPressed ) ) {
                                continue;
                            }
                            calc.AddData( isPressed ? 1f : 0f );
                            break;
                            case HardwareElementSourceTypeWithHat.Axis:
                            if ( !TryGetCustomAxisValue( customCalculationSourceData[ i ], out float axisValue ) ) {
                                continue;
                            }
                            // Axis inputs are passed on as their value after range clipping,
                            // calibration and dead zone.
                            calc.AddData( axisValue );
                            break;
                        }
                    }
                }
                // A failed calculation counts as released; otherwise any nonzero float result
                // means pressed.
                if ( !calc.Process() ) return false;
                if ( calc.Result.type == TypeWrapper.DataType.Float ) {
                    return (float)calc.Result != 0.0f;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Scales the magnitude by 65535 and restores the sign, then clamps. For example, 32767
        /// gives about 0.5, -65535 gives -1, and 100000 clamps to 1. Zero returns early.
        /// </summary>
        private float NormalizeRawAxis( int value ) {
            if ( value == 0 ) {
                return 0.0f;
            }
            return Rewired.Utils.MathTools.Clamp( Rewired.Utils.MathTools.Abs( value ) / 65535f * Rewired.Utils.MathTools.Sign( value ), -1f, 1f );
        }

        /// <summary>
        /// A negative hat value means the hat is centered. On a controller whose map is flagged
        /// unknown, HandleForced4WayHatsOnUnknownControllers can rewrite hatType through ref or
        /// return false, which makes the direction read as not pressed.
        /// </summary>
        private bool IsHatDirectionPressed( int hatValue, int direction, HatType hatType ) {
            if ( hatValue < 0 ) {
                return false;
            }
            if ( !this.hardwareMap.isUnknownController || Rewired.Utils.InputTools.HandleForced4WayHatsOnUnknownControllers( direction, ref hatType ) ) {
                int degreesPerDirection = 4500;
                int target = degreesPerDirection * direction;
                // An eight-way hat needs an exact match with the target angle. Any other hat type
                // uses an open window of 9000 on each side. So for Right (target 9000) on a
                // four-way hat, a value of 4500 (up-right) is pressed, while 0 and 18000 are not.
                if ( hatType != HatType.Eight || hatValue == target ) {
                    int wrapThreshold;
                    int tolerance;
                    if ( hatType == HatType.Eight ) {
                        wrapThreshold = 31500;
                        tolerance = 4500;
                    }
                    else {
                        wrapThreshold = 27000;
                        tolerance = 9000;
                    }
                    // Only Up wraps around the circle. With a four-way hat, 31500 becomes -4500,
                    // which lies inside the -9000..9000 window, so up-left also presses Up.
                    if ( direction == 0 && hatValue > wrapThreshold ) {
                        hatValue -= 36000;
                    }
                    if ( hatValue > target - tolerance ) {
                        return hatValue < target + tolerance;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reduces a hat angle to -1, 0 or 1 along one axis. On the vertical axis, angles past
        /// 27000 or below 9000 give 1, and angles strictly between those two give -1. Exactly 9000
        /// or 27000 gives 0. For example, 13500 gives -1 vertically and 1 horizontally.
        /// </summary>
        private float GetHatAxisValue( int hatValue, AxisDirection direction ) {
            if ( hatValue < 0 ) {
                return 0f;
            }
            if ( direction == AxisDirection.Vertical ) {
                if ( hatValue > 27000 || hatValue < 9000 ) {
                    return 1f;
                }
                if ( hatValue > 9000 && hatValue < 27000 ) {
                    return -1f;
                }
                return 0f;
            }
            // On the horizontal axis, angles strictly between 0 and 18000 count as positive.
            if ( hatValue > 0 && hatValue < 18000 ) {
                return 1f;
            }
            // Since negatives returned earlier, only exactly 0 and exactly 18000 reach this point,
            // and both read as centered; anything larger is the negative side.
            if ( hatValue <= 18000 ) {
                return 0f;
            }
            return -1f;
        }

        /// <summary>
        /// A true result means state holds a valid reading. The method returns false, with state
        /// left false, when the entry is not a button or its index is outside the button count or
        /// the 128 cap.
        /// </summary>
        private bool TryGetCustomButtonState( HardwareJoystickMap.Platform_RawOrDirectInput.CustomCalculationSourceData sourceData, bool[] buttons, out bool state ) {
            state = false;
            if ( sourceData.sourceType != (int)HardwareElementSourceTypeWithHat.Button ) return false;
            int buttonIndex = sourceData.sourceButton;
            if ( buttonIndex < 0 || buttonIndex >= this.buttonCount ) return false;
            if ( buttonIndex >= 128 ) { return false; }
            state = buttons[ buttonIndex ];
            return true;
        }

        /// <summary>
        /// Reads the axis, clips it to the configured half-range, then applies the calibration
        /// type. A true result means value is usable.
        /// </summary>
        private bool TryGetCustomAxisValue( HardwareJoystickMap.Platform_RawOrDirectInput.CustomCalculationSourceData sourceData, out float value ) {
            value = 0f;
            if ( sourceData.sourceType != (int)HardwareElementSourceTypeWithHat.Axis ) return false;
            if ( sourceData.sourceAxis <= 0 ) { return false; }
            if ( sourceData.sourceAxis > 32 ) { return false; }
            value = GetDirectAxisValue( (Rewired.Platforms.DirectInputAxis)( sourceData.sourceAxis ) );
            AxisRange sourceAxisRange = sourceData.sourceAxisRange;
            // Range clipping zeroes the excluded side. For example, -0.4 on a Positive-range
            // source becomes 0, while 0.4 on a Negative-range source becomes 0.
            if ( sourceAxisRange == AxisRange.Positive ) {
                if ( value < 0f ) {
                    value = 0f;
                }
            }
            else if ( sourceAxisRange == AxisRange.Negative ) {
                if ( value > 0f ) {
                    value = 0f;
                }
            }

            // Normalized calibration keeps the fixed -1..1 bounds. Raw calibration uses the
            // entry's own axisMin and axisMax. Both apply the entry's zero, dead zone and invert
            // setting.
            if ( sourceData.axisCalibrationType == AxisCalibrationType.Normalized ) {
                value = Rewired.Utils.InputTools.GetCalibratedAxisValueClamped( value, sourceData.axisZero, -1f, 1f, sourceData.axisDeadZone, sourceData.invert, false, AxisSensitivityType.Sensitivity, 1.0f, null );
            }
            else if ( sourceData.axisCalibrationType == AxisCalibrationType.Raw ) {
                value = Rewired.Utils.InputTools.GetCalibratedAxisValueClamped( value, sourceData.axisZero, sourceData.axisMin, sourceData.axisMax, sourceData.axisDeadZone, sourceData.invert, false, AxisSensitivityType.Sensitivity, 1.0f, null );
            }
            else if ( sourceData.axisCalibrationType == AxisCalibrationType.Calibrated ) {
                // An already calibrated value only gets the inclusive dead zone check, and a dead
                // zone of zero disables it. Any other calibration type leaves the range-clipped
                // value unchanged.
                if ( sourceData.axisDeadZone > 0.0f ) {
                    if ( Rewired.Utils.MathTools.Abs( value ) <= sourceData.axisDeadZone ) {
                        value = 0.0f;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the device kinds one by one in a fixed order; any kind not listed maps to Other.
        /// </summary>
        private ControlDeviceType ToControlDeviceType( DeviceKind kind ) {
            if ( kind == DeviceKind.Feature19 ) {
                return ControlDeviceType.Keyboard;
            }
            if ( kind == DeviceKind.Feature20 ) {
                return ControlDeviceType.Mouse;
            }
            if ( kind == DeviceKind.Feature21 ) {
                return ControlDeviceType.Joystick;
            }
            if ( kind == DeviceKind.Feature18 ) {
                return ControlDeviceType.Custom;
            }
            if ( kind == DeviceKind.Feature23 ) {
                return ControlDeviceType.Touch;
            }
            if ( kind == DeviceKind.Feature22 ) {
                return ControlDeviceType.Pen;
            }
            return ControlDeviceType.Other;
        }
    }
}
