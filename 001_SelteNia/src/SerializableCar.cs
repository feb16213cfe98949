/*
 * Holds one car being edited: a runtime clone of a car asset, its preset sprites and the live Car
 * in the scene. LoadSO must run first. The Set methods then change the clone, push the change to
 * the matching part of the live car and call Touch, which clears IsSaved and broadcasts derived
 * values. InitEditControls sends the current values as "_init" messages to fill the editor
 * controls. WriteToDisk checks any pending rename, exports the preset sprites on the first save
 * and writes the car as zipped JSON into its own folder under the custom cars directory.
 */
using SelteNia;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

[Serializable]
public class SerializableCar
{
    public CarSO CurrentCar;
    public Car Car;
    public string CarId;
    public string CarName;

    public bool IsSaved;
    [NonSerialized]
    public bool IsNewAndUnsaved;
    /// <summary>
    /// Set when SetModelName changes the model; it makes the next WriteToDisk check name
    /// availability before writing anything.
    /// </summary>
    private bool isRenamed;

    public Sprite[] CarSprites;
    /// <summary>
    /// Order matters: CarSprites[i] is loaded for, and later exported under, the name at the same
    /// index.
    /// </summary>
    private string[] CarTextureList = new[]
    {
        "Base",
        "Preview",
        "PaintMask",
        "WindowMask",
        "Lines",
        "Interior_Forward",
        "Interior_Left",
        "Interior_Right",
        "WheelF",
        "WheelR"
    };

    public SerializableCar(string carName)
    {
        SetCarName(carName);
    }

    private void SetCarName(string carName)
    {
        // Trimmed so stored names line up with IsNameAvailable, which trims the candidate before
        // comparing.
        CarName = carName.Trim();
    }

    public void LoadSO(CarSO so, string forceCarId = null)
    {
        CarId = so.Id;
        // Edits go to a clone, so the shared asset is left unchanged.
        CurrentCar = GameObject.Instantiate(so);
        CurrentCar.EditorVersion = 3;
        CurrentCar.name = CarName;
        // A forced id turns the clone into a separate custom car: both ids switch and the model
        // takes the editor's car name. Without one, the clone keeps the source id and model.
        if (!string.IsNullOrWhiteSpace(forceCarId))
        {
            CurrentCar.Id = forceCarId;
            CarId = forceCarId;
            CurrentCar.Model = CarName;
        }
        CarSprites = new Sprite[CarTextureList.Length];
        for (int i = 0; i < CarSprites.Length; i++)
        {
            // Sprites come from the source asset's graphics type, so they match the preset even
            // when the id was forced.
            CarSprites[i] = CachedResources.GetCarPartSprite(so.GraphicsType, CarTextureList[i]);
        }
    }

    public void Touch()
    {
        // Every setter ends here, so any edit marks the car unsaved and refreshes the speed index,
        // price and required level readouts.
        IsSaved = false;
        Msg.Trigger("msg.on_ed_car_touched");
        Msg.Trigger("msg.on_ed_car_speed_index_changed", (float)CurrentCar.SpeedIndex);
        Msg.Trigger("msg.on_ed_car_price_changed", "$" + CurrentCar.Price);
        Msg.Trigger("msg.on_ed_car_req_level_changed", "Required Level: " + CurrentCar.RequiredLevel);
    }

    public void MarkSaved()
    {
        IsSaved = true;
        IsNewAndUnsaved = false;
        Msg.Trigger("msg.on_ed_car_saved");
    }

    public static bool IsNameAvailable(string carName, string currentCarId)
    {
        if (string.IsNullOrWhiteSpace(carName))
        {
            return false;
        }

        // The current car is excluded so it may keep its own name. Only the candidate is trimmed,
        // so " Rally " counts as taken if another car's model is "Rally".
        return !CachedResources.AllCars.Where(c => c.Id != currentCarId).Select(c => c.Model).Contains(carName.Trim());
    }

    public string CarDirectory()
    {
        return Path.Combine(CachedResources.CustomCarsDir, CarId);
    }

    string CarFile(string filename, string extension)
    {
        // Gives, for example, Preview.png inside the car's folder.
        return Path.Combine(CarDirectory(), string.Join(".", filename, extension));
    }

    public void SetLightsFWidth(float w)
    {
        // Width is split evenly about the centre line: w = 1.2 puts the left light at x = -0.6 and
        // the right at 0.6, keeping the y already set.
        CurrentCar.LightFL = new Vector2(-w / 2f, CurrentCar.LightFL.y);
        CurrentCar.LightFR = new Vector2(w / 2f, CurrentCar.LightFR.y);
        Car.CarLights.Load(CurrentCar);
        Touch();
    }

    public void SetLightsRWidth(float w)
    {
        CurrentCar.LightRL = new Vector2(-w / 2f, CurrentCar.LightRL.y);
        CurrentCar.LightRR = new Vector2(w / 2f, CurrentCar.LightRR.y);
        Car.CarLights.Load(CurrentCar);
        Touch();
    }

    public void SetLightsFPos(float w)
    {
        CurrentCar.LightFL = new Vector2(CurrentCar.LightFL.x, w);
        CurrentCar.LightFR = new Vector2(CurrentCar.LightFR.x, w);
        Car.CarLights.Load(CurrentCar);
        Touch();
    }

    public void SetLightsRPos(float w)
    {
        // Rear positions are stored negative, so w = 1.5 sets y = -1.5. InitEditControls sends the
        // absolute value back, so the slider stays positive.
        CurrentCar.LightRL = new Vector2(CurrentCar.LightRL.x, -w);
        CurrentCar.LightRR = new Vector2(CurrentCar.LightRR.x, -w);
        Car.CarLights.Load(CurrentCar);
        Touch();
    }

    public void SetWheelsFWidth(float w)
    {
        CurrentCar.WheelFL = new Vector2(-w / 2f, CurrentCar.WheelFL.y);
        CurrentCar.WheelFR = new Vector2(w / 2f, CurrentCar.WheelFR.y);
        Car.CarWheels.SetOffsets(CurrentCar);
        Touch();
    }

    public void SetWheelsRWidth(float w)
    {
        CurrentCar.WheelRL = new Vector2(-w / 2f, CurrentCar.WheelRL.y);
        CurrentCar.WheelRR = new Vector2(w / 2f, CurrentCar.WheelRR.y);
        Car.CarWheels.SetOffsets(CurrentCar);
        Touch();
    }

    public void SetWheelsFPos(float w)
    {
        CurrentCar.WheelFL = new Vector2(CurrentCar.WheelFL.x, w);
        CurrentCar.WheelFR = new Vector2(CurrentCar.WheelFR.x, w);
        Car.CarWheels.SetOffsets(CurrentCar);
        Touch();
    }

    public void SetWheelsRPos(float w)
    {
        CurrentCar.WheelRL = new Vector2(CurrentCar.WheelRL.x, -w);
        CurrentCar.WheelRR = new Vector2(CurrentCar.WheelRR.x, -w);
        Car.CarWheels.SetOffsets(CurrentCar);
        Touch();
    }

    public void SetEnginePower(float p)
    {
        CurrentCar.EnginePower = Mathf.RoundToInt(p);
        Touch();
    }

    public void SetShiftTime(float t)
    {
        CurrentCar.GearShiftTime = t;
        Touch();
    }

    public void SetMass(float m)
    {
        CurrentCar.MassKG = Mathf.RoundToInt(m);
        Touch();
    }

    public void SetMaxSpeed(float kmh)
    {
        CurrentCar.MaxSpeedKMH = Mathf.RoundToInt(kmh);
        Touch();
    }

    public void SetRpmMax(float rpm)
    {
        CurrentCar.MaxRPM = Mathf.RoundToInt(rpm);
        // The sound component is reloaded so the new rpm range is heard at once.
        Car.CarSounds.Reload(Car);
        Touch();
    }

    public void SetRpmIdle(float rpm)
    {
        CurrentCar.IdleRPM = Mathf.RoundToInt(rpm);
        Car.CarSounds.Reload(Car);
        Touch();
    }

    public void SetEngineSound(string type)
    {
        CurrentCar.SoundType = type;
        Car.CarSounds.Reload(Car);
        Touch();
        // The choice is stored and reloaded before these checks, so clearing the sound still
        // counts as an edit; only the preview is skipped.
        if (string.IsNullOrWhiteSpace(type))
        {
            return;
        }
        var soundPreset = GameResources.Instance.EngineSoundByName(type);
        if (soundPreset == null)
        {
            return;
        }
        var rpmClip = soundPreset.maxRPMClip;
        var highClip = soundPreset.highOnClip;
        AudioResources.PlayPreview(highClip);
        // The rpm clip is passed the high clip length capped at 0.5 s, plus its own length; a 2 s
        // high clip gives 0.5.
        AudioResources.PlayPreview(rpmClip, Mathf.Min(highClip.length, .5f), rpmClip.length);
    }

    public void SetTurboSound(string type)
    {
        CurrentCar.SoundTypeTurbo = type;
        Car.CarSounds.Reload(Car);
        Touch();
        if (string.IsNullOrWhiteSpace(type))
        {
            return;
        }
        var soundPreset = GameResources.Instance.TurboSoundByName(type);
        if (soundPreset == null)
        {
            return;
        }
        var loopClip = soundPreset.turboLoopClip;
        // One long shot clip is picked at random. Random.Range with int arguments excludes the
        // upper bound, so every index can be picked.
        var shotClip = soundPreset.longShotClips[UnityEngine.Random.Range(0, soundPreset.longShotClips.Length)];
        AudioResources.PlayPreview(loopClip);
        AudioResources.PlayPreview(shotClip, loopClip.length, shotClip.length);
    }


    public void SetSuperChargerSound(string type)
    {
        CurrentCar.SoundTypeSuperCharger = type;
        Car.CarSounds.Reload(Car);
        Touch();
        // Here "None" marks no supercharger, unlike the empty-string checks used for the engine
        // and turbo sounds.
        if (type == "None")
        {
            return;
        }
        var soundPreset = GameResources.Instance.SuperChargerSoundByName(type);
        var clip = soundPreset.chargerOnLoopClip;
        AudioResources.PlayPreview(clip);
        AudioResources.PlayPreview(soundPreset.chargerOffLoopClip, clip.length, soundPreset.chargerOffLoopClip.length);
    }

    public void SetMufflerSound(string type)
    {
        CurrentCar.SoundTypeMuffler = type;
        Car.CarSounds.Reload(Car);
        Touch();
        AudioResources.PlayPreview(GameResources.Instance.MufflerSoundByName(type).onClip);
    }

    public void SetModelName(string n)
    {
        // Only a real change flags a rename, so setting the same model again does not force a name
        // check on save.
        if (n != CurrentCar.Model)
        {
            isRenamed = true;
        }
        CurrentCar.Model = n;
        Touch();
    }

    public void SetDescription(string n)
    {
        CurrentCar.Description = n;
        Touch();
    }

    public void SetMaxHealth(float h)
    {
        CurrentCar.MaxHealth = Mathf.RoundToInt(h);
        Touch();
    }

    internal void SetMaxStickVelocity(float v)
    {
        CurrentCar.MaxStickyVelocity = v;
        Touch();
    }

    internal void SetDriftFactorSticky(float f)
    {
        CurrentCar.DriftFactorSticky = f;
        Touch();
    }

    internal void SetDriftFactorSlippy(float f)
    {
        CurrentCar.DriftFactorSlippy = f;
        Touch();
    }

    internal void SetSteeringSensitivity(float s)
    {
        var val = Mathf.RoundToInt(s);
        // One value drives both steer powers: s = 100 gives a base of 60 and a max of 100.
        // InitEditControls sends MaxSteerPower back, so the slider round-trips.
        CurrentCar.BaseSteerPower = val - 40;
        CurrentCar.MaxSteerPower = val;
        Touch();
    }

    public void SetExhaustCount(int c)
    {
        var oldExhausts = CurrentCar.Exhausts;
        CurrentCar.Exhausts = new Vector2[c];
        // The first exhaust is always kept. A new second exhaust mirrors the first across the
        // centre line, so (-0.3, -2) gives (0.3, -2).
        CurrentCar.Exhausts[0] = oldExhausts[0];
        CarEditor.Instance.SecondExhaustPreview.SetActive(c > 1);
        if (c > 1)
        {
            if (oldExhausts.Length > 1)
            {
                CurrentCar.Exhausts[1] = oldExhausts[1];
            }
            else
            {
                CurrentCar.Exhausts[1] = new Vector2(-oldExhausts[0].x, oldExhausts[0].y);
            }
        }
        Car.CarPhysics.InitializeExhausts(CurrentCar);
        Touch();
    }

    public void SetExhaustWidth(float w)
    {
        // Exhaust 0 sits on the left at -w/2, and the optional second exhaust on the right at w/2.
        CurrentCar.Exhausts[0] = new Vector2(-w / 2, CurrentCar.Exhausts[0].y);
        if (CurrentCar.Exhausts.Length > 1)
        {
            CurrentCar.Exhausts[1] = new Vector2(w / 2, CurrentCar.Exhausts[1].y);
        }
        Car.CarPhysics.InitializeExhausts(CurrentCar);
        Touch();
    }

    public void SetExhaustPos(float w)
    {
        CurrentCar.Exhausts[0] = new Vector2(CurrentCar.Exhausts[0].x, w);
        if (CurrentCar.Exhausts.Length > 1)
        {
            CurrentCar.Exhausts[1] = new Vector2(CurrentCar.Exhausts[1].x, w);
        }
        Car.CarPhysics.InitializeExhausts(CurrentCar);
        Touch();
    }

    public void SetInteriorX(float x)
    {
        CurrentCar.InteriorOffset = new Vector2(x, CurrentCar.InteriorOffset.y);
        Car.CarGraphics.Interior.transform.localPosition = CurrentCar.InteriorOffset;
        Touch();
    }

    public void SetInteriorY(float y)
    {
        CurrentCar.InteriorOffset = new Vector2(CurrentCar.InteriorOffset.x, y);
        Car.CarGraphics.Interior.transform.localPosition = CurrentCar.InteriorOffset;
        Touch();
    }

    public void SetCenterOfMassY(float y)
    {
        CurrentCar.CenterOfMass = new Vector2(CurrentCar.CenterOfMass.x, y);
        Car.GetComponent<Rigidbody>().centerOfMass = CurrentCar.CenterOfMass;
        Touch();
    }

    public void SetColliderWidth(float w)
    {
        CurrentCar.CapsuleColliderSize = new Vector2(w, CurrentCar.CapsuleColliderSize.y);
        // The editor's width sets the capsule's length, and its height sets the capsule's
        // diameter, so h = 1.0 gives a radius of 0.5.
        Car.GetComponent<CapsuleCollider>().height = CurrentCar.CapsuleColliderSize.x;
        Touch();
    }

    public void SetColliderHeight(float h)
    {
        CurrentCar.CapsuleColliderSize = new Vector2(CurrentCar.CapsuleColliderSize.x, h);
        Car.GetComponent<CapsuleCollider>().radius = CurrentCar.CapsuleColliderSize.y * 0.5f;
        Touch();
    }

    /// <summary>
    /// Each options list is sent before its init value, so a dropdown has its entries before it
    /// looks up the value to select.
    /// </summary>
    public void InitEditControls()
    {
        Msg.Trigger("msg.on_ed_car_turbo_sound_options", GameResources.Instance.TurboSoundNames());
        Msg.Trigger("msg.on_ed_car_turbo_sound_init", CurrentCar.SoundTypeTurbo);

        Msg.Trigger("msg.on_ed_car_muffler_sound_options", GameResources.Instance.MufflerSoundNames());
        Msg.Trigger("msg.on_ed_car_muffler_sound_init", CurrentCar.SoundTypeMuffler);

        Msg.Trigger("msg.on_ed_car_supercharger_sound_options", GameResources.Instance.SuperChargerSoundNames());
        Msg.Trigger("msg.on_ed_car_supercharger_sound_init", CurrentCar.SoundTypeSuperCharger);

        Msg.Trigger("msg.on_ed_car_engine_sound_options", GameResources.Instance.EngineSoundNames());
        Msg.Trigger("msg.on_ed_car_engine_sound_init", CurrentCar.SoundType);

        // Widths are sent doubled and positions as absolute values, which undoes the halving and
        // rear negation in the setters.
        Msg.Trigger("msg.on_ed_car_wheels_f_width_init", Mathf.Abs(CurrentCar.WheelFR.x) * 2f);
        Msg.Trigger("msg.on_ed_car_wheels_r_width_init", Mathf.Abs(CurrentCar.WheelRR.x) * 2f);
        Msg.Trigger("msg.on_ed_car_wheels_f_pos_init", Mathf.Abs(CurrentCar.WheelFR.y));
        Msg.Trigger("msg.on_ed_car_wheels_r_pos_init", Mathf.Abs(CurrentCar.WheelRR.y));

        Msg.Trigger("msg.on_ed_car_lights_f_width_init", Mathf.Abs(CurrentCar.LightFR.x) * 2f);
        Msg.Trigger("msg.on_ed_car_lights_r_width_init", Mathf.Abs(CurrentCar.LightRR.x) * 2f);
        Msg.Trigger("msg.on_ed_car_lights_f_pos_init", Mathf.Abs(CurrentCar.LightFR.y));
        Msg.Trigger("msg.on_ed_car_lights_r_pos_init", Mathf.Abs(CurrentCar.LightRR.y));

        Msg.Trigger("msg.on_ed_car_interior_x_init", CurrentCar.InteriorOffset.x);
        Msg.Trigger("msg.on_ed_car_interior_y_init", CurrentCar.InteriorOffset.y);

        Msg.Trigger("msg.on_ed_car_center_of_mass_y_init", CurrentCar.CenterOfMass.y);

        Msg.Trigger("msg.on_ed_car_collider_width_init", CurrentCar.CapsuleColliderSize.x);
        Msg.Trigger("msg.on_ed_car_collider_height_init", CurrentCar.CapsuleColliderSize.y);

        Msg.Trigger("msg.on_ed_car_exhaust_count_init", CurrentCar.Exhausts.Length);
        Msg.Trigger("msg.on_ed_car_exhaust_pos_init", CurrentCar.Exhausts[0].y);
        Msg.Trigger("msg.on_ed_car_exhaust_width_init", CurrentCar.Exhausts[0].x * 2f);

        Msg.Trigger("msg.on_ed_car_engine_power_init", (float)CurrentCar.EnginePower);
        Msg.Trigger("msg.on_ed_car_max_speed_init", (float)CurrentCar.MaxSpeedKMH);
        Msg.Trigger("msg.on_ed_car_rpm_max_init", (float)CurrentCar.MaxRPM);
        Msg.Trigger("msg.on_ed_car_rpm_idle_init", (float)CurrentCar.IdleRPM);

        Msg.Trigger("msg.on_ed_car_shift_time_init", CurrentCar.GearShiftTime);
        Msg.Trigger("msg.on_ed_car_mass_init", (float)CurrentCar.MassKG);

        Msg.Trigger("msg.on_ed_car_model_name_init", CurrentCar.Model);
        Msg.Trigger("msg.on_ed_car_description_init", CurrentCar.Description);

        Msg.Trigger("msg.on_ed_car_max_health_init", (float)CurrentCar.MaxHealth);

        Msg.Trigger("msg.on_ed_car_steering_sens_init", (float)CurrentCar.MaxSteerPower);

        Msg.Trigger("msg.on_ed_car_drift_slippy_init", CurrentCar.DriftFactorSlippy);
        Msg.Trigger("msg.on_ed_car_drift_sticky_init", CurrentCar.DriftFactorSticky);
        Msg.Trigger("msg.on_ed_car_max_stick_v_init", CurrentCar.MaxStickyVelocity);
    }

    public void WriteToDisk()
    {
        // A mismatch is logged and resolved in favour of the clone's id, which then names the
        // folder.
        if (CarId != CurrentCar.Id)
        {
            Debug.LogErrorFormat("Current car ID does not match edited car ID! {0} != {1}. Will recover.", CarId, CurrentCar.Id);
            CarId = CurrentCar.Id;
        }

        // Possibly handle rename.
        if (!HandleRename())
        {
            // Nothing is written while the new name conflicts.
            return;
        }

        // Preset sprites are exported only when the folder is first created, so later saves leave
        // any edited PNGs in place.
        if (!Directory.Exists(CarDirectory()))
        {
            Directory.CreateDirectory(CarDirectory());

            // Dump all car preset resources into a folder to preserve the original preset.
            for (int i = 0; i < CarSprites.Length; i++)
            {
                var sp2dtx = CarFile(CarTextureList[i], "png");
                var sp = CarSprites[i].texture;
                // Blitting into a temporary render texture lets ReadPixels copy the sprite's
                // pixels even when the texture itself is not readable.
                var renderTex = RenderTexture.GetTemporary(sp.width, sp.height);
                Graphics.Blit(sp, renderTex);
                var tex2d = new Texture2D(sp.width, sp.height, TextureFormat.RGBA32, false);
                tex2d.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
                File.WriteAllBytes(sp2dtx, tex2d.EncodeToPNG());
            }

            File.WriteAllText(CarFile("BRS_Car_Modding_README", "txt"), Resources.Load<TextAsset>("Text/BRS_Car_Modding_README").text);
        }

        // The saved car's graphics type is set equal to its folder id.
        CurrentCar.GraphicsType = CarId;
        CurrentCar.name = CarName;
        // The clone is serialized with JsonUtility and written zipped as item.car; MarkSaved runs
        // only after this write returns.
        FileUtils.WriteTextZipped(CarFile("item", "car"), JsonUtility.ToJson(CurrentCar));
        Debug.Log("Written: " + CarDirectory());
        MarkSaved();
    }

    private bool HandleRename()
    {
        // A car that was not renamed skips the check, so saving under an unchanged name always
        // continues.
        if (!isRenamed)
        {
            return true;
        }

        // If there's a name conflict, shake the dialog and prevent the write operation.
        if (!IsNameAvailable(CurrentCar.Model, CurrentCar.Id))
        {
            // isRenamed stays set, so the next save runs the same check again.
            DialogInput.Instance.ShowInformationDialog("Car name is not available: " + CurrentCar.Model + ". Please change it and try to save again.", _ => { });
            DialogInput.Instance.Shake();
            return false;
        }

        // On success, the stored car name follows the new model, trimmed.
        SetCarName(CurrentCar.Model);
        isRenamed = false;
        return true;
    }
}
