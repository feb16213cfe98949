/*
 * Turns a polled joystick source (owner) into per-frame axis and button arrays laid out by a
 * hardware map. Initialize needs defaultName, productGuid and the axis, button and hat counts
 * already set. It loads the map, sizes the arrays, enables updates on owner and polls once. Each
 * Update polls owner, fills the arrays through the map's DirectInput or RawInput element lists,
 * then clears pressed flags. FillData copies the arrays into a ControllerDataUpdater.
 * GetMatchLevel and CopyFrom let one instance be compared with another and take over its ids and
 * values.
 */
using System;
using Rewired;
using Rewired.Interfaces;
using Rewired.Data.Mapping;

    internal partial class JoystickInputManager : PlatformInputManager, IInputDeviceManager {
        private partial class BridgedJoystick : IInputManagerJoystickPublic
        {
            /// <summary>
            /// Both ids start at -1 in the constructor; systemId treats any negative inputManagerId
            /// as having no id.
            /// </summary>
            private int rewiredIdValue;public int rewiredId {get {return rewiredIdValue;}set {rewiredIdValue = value;}}
			private int inputManagerIdValue;public int inputManagerId {get {return inputManagerIdValue;}set {inputManagerIdValue = value;}}
			public System.Guid hardwareGuid;
			public string mapControllerName;
			/// <summary>
			/// Update reads this source's ButtonStates and CurrentData.povs after polling it, and
			/// CopyFrom copies its state from the other instance's owner.
			/// </summary>
			public readonly JoystickButtonState owner;
			public DeviceInfo2 joystickInfo;
			public DeviceKind deviceKind;
			public string instanceName;
			public string defaultName;
			public int productId;
			public System.Guid instanceGuidValue;
			public System.Guid productGuid;
			public System.Guid signatureGuid;
			public int extraFlags;
			public bool useAlternateName;
			public string productName;
			public string devicePath;
			public int axisCount;
			public int totalButtonCount;
			public int hardwareAxisCount;
			public int buttonCount;
			public int hatCount;
			public bool isXInputDevice;
			private float[] axisValues;
			private bool[] buttonValues;
			private HardwareJoystickMap_InputManager hardwareMap;
			private Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> hardwareMapFactory;
			private bool hasEmptyGuid;
			private bool hasReceivedInput;
			private bool disposed;
			public string name { 
				get { 
					// The map's own controller name wins unless it is the literal "Unknown
					// Controller". In that case productName is used when useAlternateName is set
					// and productName is not empty, otherwise defaultName. Before Initialize,
					// mapControllerName is null, which differs from the literal, so null is
					// returned.
					if(mapControllerName != "Unknown Controller") {
						return mapControllerName;
					} else if(useAlternateName && !string.IsNullOrEmpty(productName)) {
						return productName;
					} else {
						return defaultName;
					}
				} 
			}
			public long? systemId { get { return inputManagerIdValue >= 0 ? (long?)inputManagerIdValue : null; } }
			/// <summary>
			/// unityId and extension return fixed values, persistentGuid is the instance guid, and
			/// the vibration calls do nothing.
			/// </summary>
			public int unityId { get { return 0; } }
			public Controller.Extension extension { get { return null; } }
			public System.Guid instanceGuid { get { return instanceGuidValue; } }
			public System.Guid persistentGuid { get { return instanceGuid; } }
			public void SetVibration(float amount, int motorIndex) {}
			public void StopVibration() {}

			public BridgedJoystick(JoystickButtonState sourceJoystick, Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager) {
				this.owner = sourceJoystick;
				this.hardwareMapFactory = getHardwareJoystickMap_InputManager;
				this.inputManagerIdValue = -1;
				this.rewiredIdValue = -1;
			}

			public void Initialize() {
				// The signature hashes the default name with the product guid, so two joysticks
				// with the same name and product share it; GetMatchLevel uses it as a weaker
				// match.
				this.signatureGuid = Rewired.Utils.MiscTools.CreateGuidHashSHA1(this.defaultName + this.productGuid);
				// Each hat takes eight button slots after the plain buttons, so 12 buttons and 1
				// hat give 20 slots.
				this.axisCount = this.hardwareAxisCount;
				this.totalButtonCount = this.buttonCount + this.hatCount * 8;
				LoadDefaultHardwareMap();
				// hardwareMap is read here, so LoadDefaultHardwareMap must have set it. The map's
				// identifier guid becomes hardwareGuid, and hasEmptyGuid records whether it is
				// Guid.Empty.
				this.hasEmptyGuid = (this.hardwareGuid = this.hardwareMap.hardwareMapIdentifier.guid) == System.Guid.Empty;
				this.mapControllerName = this.hardwareMap.controllerName;
				// The arrays are sized from the counts above; ReadAxis and ReadButton throw if the
				// map lists more elements than these sizes allow.
				this.axisValues = new float[axisCount];
				this.buttonValues = new bool[this.totalButtonCount];
				// Updates are enabled on the source before the first Update, so the arrays hold
				// polled values as soon as Initialize returns.
				this.owner.EnableUpdates();
				Update();
			}

			/// <summary>
			/// Both instances must have been initialized, since their arrays are read. Values are
			/// copied only up to the shorter array, so 6 axes against 4 copies 4 and leaves the
			/// rest untouched.
			/// </summary>
			public void CopyFrom(BridgedJoystick f) {
				if(f == null) {
					return;
				}
				this.inputManagerIdValue = f.inputManagerIdValue;
				this.rewiredIdValue = f.rewiredIdValue;
				var j = 0;while(j < Rewired.Utils.MathTools.Min(this.axisValues.Length, f.axisValues.Length)) {this.axisValues[j] = f.axisValues[j];j = j + 1;}
				var k = 0;while(k < Rewired.Utils.MathTools.Min(this.buttonValues.Length, f.buttonValues.Length)) {this.buttonValues[k] = f.buttonValues[k];k = k + 1;}
				this.hasReceivedInput = f.hasReceivedInput;
				this.owner.CopyStateFrom(f.owner);
			}

			public void Update() {
				// ClearPressedFlags runs only after both ReadAxes and ReadButtons have used the
				// states from this poll.
				owner.PollButtons();
				bool[] buttonStates = owner.ButtonStates;int[] hatValues = owner.CurrentData.povs;ReadAxes(buttonStates, hatValues);
				ReadButtons(buttonStates, hatValues);
				owner.ClearPressedFlags();
			}

			public void FillData(Rewired.ControllerDataUpdater dataUpdater) {
				// The data object must have exactly the same axis count and total button slot
				// count (hats included). FillData only ever sets its hasReceivedInput to true,
				// never back to false.
				if(this.axisCount != dataUpdater.axisCount || this.totalButtonCount != dataUpdater.buttonCount) {
					throw new Exception("This controller signature does not match the data object!");
				}
				var j = 0;while(j < this.axisCount) {dataUpdater.axisValues[j] = this.axisValues[j];j = j + 1;}
				var k = 0;while(k < this.totalButtonCount) {dataUpdater.buttonValues[k] = this.buttonValues[k];k = k + 1;}
				if(this.hasReceivedInput && !dataUpdater.hasReceivedInput) {
					dataUpdater.hasReceivedInput = true;
				}
			}

			/// <summary>
			/// Returns 2 for a strong match, 1 when only the name and product signature agree, and
			/// 0 otherwise. Equal rewiredIds give 2 before any layout check, so two instances that
			/// still hold -1 also give 2.
			/// </summary>
			public int GetMatchLevel(BridgedJoystick f) {
				if (f.rewiredIdValue == this.rewiredIdValue) {
					return 2;
				} else {
					// Differing axis count, button count or hat count rules out any match before
					// the guids are compared.
					if (f.hardwareAxisCount != this.hardwareAxisCount || f.buttonCount != this.buttonCount || f.hatCount != this.hatCount) {
						return 0;
					}
					if (f.instanceGuid == this.instanceGuid) {
						return 2;
					}
					if (f.signatureGuid == this.signatureGuid) {
						return 1;
					}
					return 0;
				}
			}

			/// <summary>
			/// Both builders fill their new object through FillBridgedInfo.
			/// </summary>
			private BridgedControllerHWInfo CreateHardwareInfo() {
				var controller = new BridgedControllerHWInfo();
				FillBridgedInfo(controller);
				return controller;
			}

			public BridgedController ToBridgedController() {
				var controller = new BridgedController();
				FillBridgedInfo(controller);
				return controller;
			}

			public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() {
				return new ControllerDisconnectedEventArgs(rewiredIdValue);
			}

			/// <summary>
			/// Any exception thrown by Activate is caught and reported as false.
			/// </summary>
			public bool TryActivate() {
				try {
					owner.Source.Activate();
				} catch {
					return false;
				}
				return true;
			}

			/// <summary>
			/// A null source is skipped and any exception from closing is swallowed, so this never
			/// throws.
			/// </summary>
			public void CloseDevice() {
				try {
					if(owner.Source != null) {
						owner.Source.CloseDevice();
					}
				} catch {}
			}

			/// <summary>
			/// The position of an element in the map's axis list is its slot in axisValues. Maps
			/// for platforms other than DirectInput and RawInput leave the values unchanged.
			/// </summary>
			private void ReadAxes(bool[] buttonStates, int[] hatValues) {
				if(this.axisCount <= 0) { 
					return;
				}
				if(this.hardwareMap.map.platform == InputPlatform.DirectInput) {
					var directMap = (HardwareJoystickMap.Platform_DirectInput_Base)this.hardwareMap.map;
					var directAxes = directMap.Axes_orig;
					if(directAxes == null) {
						return;
					}
					var i = 0;while(i < directAxes.Length) {ReadAxis(directAxes[i], i, buttonStates, hatValues);i = i + 1;}
				}
				var platform = this.hardwareMap.map.platform;
				if(platform != InputPlatform.RawInput) {
					return;
				}
				var rawMap = (HardwareJoystickMap.Platform_RawInput_Base)this.hardwareMap.map;
				var rawAxes = rawMap.Axes_orig;
				if(rawAxes == null) {
					return;
				}
				var j = 0;while(j < rawAxes.Length) {ReadAxis(rawAxes[j], j, buttonStates, hatValues);j = j + 1;}
			}

			/// <summary>
			/// Works like ReadAxes: the list position is the slot in buttonValues, and a null list
			/// leaves the values unchanged.
			/// </summary>
			private void ReadButtons(bool[] buttonStates, int[] hatValues) {
				if(this.totalButtonCount <= 0) { 
					return;
				}
				var platform = hardwareMap.map.platform;
				if(platform == InputPlatform.RawInput) {
					var rawMap = (HardwareJoystickMap.Platform_RawInput_Base)this.hardwareMap.map;
					var rawButtons = rawMap.Buttons_orig;
					if(rawButtons == null) {
						return;
					}
					var i = 0;while(i < rawButtons.Length) {ReadButton(rawButtons[i], i, buttonStates, hatValues);i = i + 1;}
				}
				if (this.hardwareMap.map.platform != InputPlatform.DirectInput) {
					return;
				}
				var directMap = (HardwareJoystickMap.Platform_DirectInput_Base)this.hardwareMap.map;
				var directButtons = directMap.Buttons_orig;
				if(directButtons == null) {
					return;
				}
				var j = 0;while(j < directButtons.Length) {ReadButton(directButtons[j], j, buttonStates, hatValues);j = j + 1;}
			}

			private void ReadAxis(HardwareJoystickMap.Platform_RawOrDirectInput.Axis_Base source, int index, bool[] buttonData, int[] hatData) {
				if(index >= this.axisCount) {
					throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");
				}
				// The index check above keeps this write inside axisValues.
				axisValues[index] = EvaluateAxis(source, buttonData, hatData);
				// hasReceivedInput latches to true on the first non-zero axis and is never reset here;
				// FillData passes it on to the data object.
				if(!hasReceivedInput && this.axisValues[index] != 0f) {
					this.hasReceivedInput = true;
				}
			}

			private void ReadButton(HardwareJoystickMap.Platform_RawOrDirectInput.Button_Base source, int index, bool[] buttonData, int[] hatData) {
				if(index >= this.totalButtonCount) {
					throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
				}
				buttonValues[index] = IsButtonSourcePressed(source, buttonData, hatData);
				if(!hasReceivedInput && buttonValues[index]) {
					this.hasReceivedInput = true;
				}
			}

			/// <summary>
			/// Every invalid or unsupported source yields 0 rather than an error. A direct axis
			/// must be numbered 1 to 31. A button must be below both buttonCount and 128, and gives
			/// +1 or -1 by its pole while pressed.
			/// </summary>
			private float EvaluateAxis(HardwareJoystickMap.Platform_RawOrDirectInput.Axis_Base source, bool[] buttonData, int[] hatData) {
				int buttonIndex;int hatIndex;int hatValue;float value;CustomCalculation calculation;HardwareJoystickMap.Platform_RawOrDirectInput.CustomCalculationSourceData[] sourceData;int dataIndex;float dataValue;
				if(source.sourceType == HardwareElementSourceTypeWithHat.Axis) { 
					if(source.sourceAxis <= 0 || source.sourceAxis >= 32) {
						return 0.0f;
					}
					return GetDirectAxisValue((Rewired.Platforms.DirectInputAxis)source.sourceAxis);
				} else if(source.sourceType == HardwareElementSourceTypeWithHat.Button) { 
					buttonIndex = source.sourceButton;
					if(buttonIndex < 0 || buttonIndex >= this.buttonCount) {
						return 0.0f;
					}
					if(buttonIndex >= 128) {
						return 0.0f;
					}
					if(!buttonData[buttonIndex]) {
						return 0.0f;
					}
					return (source.buttonAxisContribution == Pole.Positive) ? 1.0f : -1.0f;
				} else if(source.sourceType == HardwareElementSourceTypeWithHat.Hat) { 
					// A hat must be below both hatCount and 4, and a negative hat value gives 0. A
					// Positive range drops negative values and Full keeps both signs. Any other
					// range drops positive values. Inversion is applied after this clipping, so -1
					// under a non-Full, non-Positive range with invert set returns 1.
					hatIndex = source.sourceHat;
					if(hatIndex < 0 || hatIndex >= this.hatCount) {
						return 0.0f;
					}
					if(hatIndex >= 4) {
						return 0.0f;
					}
					hatValue = hatData[hatIndex];
					if(hatValue < 0) {
						return 0.0f;
					}
					value = GetHatAxisValue(hatValue, source.sourceHatDirection);
					if(source.sourceHatRange == AxisRange.Positive) {
						if(value < 0.0f) {
							return 0.0f;
						}
					} else if(source.sourceHatRange != AxisRange.Full) {
						if(value > 0.0f) {
							return 0.0f;
						}
					}
					if(source.invert) {
						value *= -1.0f;
					}
					return value;
				} else if(source.sourceType == HardwareElementSourceTypeWithHat.CustomCalculation) {
					// Only source entries whose type is Axis, and whose value
					// TryGetCustomAxisValue can read, are fed into the calculation. Both the
					// declared result type and the actual result must be SingleFloat, and a failed
					// Process gives 0.
					calculation = ((HardwareJoystickMap.Platform_RawOrDirectInput.Element)source).customCalculation;
					if(calculation == null) {
						return 0.0f;
					}
					if(calculation.ResultType != Rewired.Utils.Classes.Data.TypeWrapper.DataType.SingleFloat) {
						return 0.0f;
					}
					sourceData = ((HardwareJoystickMap.Platform_RawOrDirectInput.Element)source).customCalculationSourceData;
					if(sourceData == null) {
						return 0.0f;
					}
					dataIndex = 0;while(dataIndex < sourceData.Length) {
						if(sourceData[dataIndex] != null && (HardwareElementSourceTypeWithHat) sourceData[dataIndex].sourceType == HardwareElementSourceTypeWithHat.Axis) {
							if(TryGetCustomAxisValue(sourceData[dataIndex], out dataValue)) {
								calculation.AddData(dataValue);
							}
						}
						dataIndex = dataIndex + 1;}
					if(!calculation.Process()) {
						return 0.0f;
					}
					if(calculation.Result.type != Rewired.Utils.Classes.Data.TypeWrapper.DataType.SingleFloat) {
						return 0.0f;
					}
					return (float) calculation.Result;
				}
				return 0.0f;
			}
		}
	}
