/*
 * Runs the car editor scene. Update waits until cached resources finish loading, then loads a
 * fixed editor track and fades the loading screen. A car is either opened from an existing CarSO
 * or created as a renamed copy of one; AfterLoadCar spawns a template car under this object and
 * wires Msg edit events to setter methods on CurrentCar. Save, reload, delete, upload, close and
 * test drive arrive as Msg events. CurrentCar, Car and selectedCar are shared state that
 * OnDoCloseCar clears together, and UnsubscribeEdits must run while CurrentCar is still the
 * instance SubscribeEdits bound to.
 */
using System;
using System.IO;
using SelteNia;
using UnityEngine;

public class CarEditor : MonoBehaviour
{
    // helper class for user-made cars
    public static CarEditor Instance;
    /// <summary>
    /// True from LoadEverything until OnDestroy.
    /// </summary>
    public static bool IsInEditor;

    public Track track;
    public RoadCreator roadCr;
    public PathCreator pathCr;
    public ObjectsEditor objectEditor;

    /// <summary>
    /// Both counters are reported by LogAnalyticsEvent; AsyncReloadCar also compares SaveCount
    /// before and after a save to learn whether the save passed validation.
    /// </summary>
    int SaveCount;
    int UploadCount;

    private PlayerCanvasChunk PCanvas;

    /// <summary>
    /// The template for the open car; NewCarBasedOn stores an Instantiate copy here, so the factory
    /// asset itself is not edited.
    /// </summary>
    [SerializeField] CarSO selectedCar;

    [SerializeField] public SerializableCar CurrentCar;

    public GameObject SecondExhaustPreview;

    /// <summary>
    /// The garage preview of the edited car; TestDriveCar is a separate driveable instance that is
    /// non-null only during a test drive.
    /// </summary>
    public Car Car;
    Car TestDriveCar;
    public CameraFollow CamFollow;
    public GarageCamera CamGarage;
    public Transform CarPositionInGarage;
    public GameObject Grid;
    public CarSO[] FactoryCars;


    /// <summary>
    /// Both times are in whole minutes, rounded: for example 100 s gives 1.67, reported as 2.
    /// time_in_editor counts from scene load, not from opening a car.
    /// </summary>
    void LogAnalyticsEvent(string ev)
    {
        var dict = new System.Collections.Generic.Dictionary<string, object>
        {
            {"time_in_game_min", Mathf.RoundToInt(Time.realtimeSinceStartup / 60)},
            {"time_in_editor", Mathf.RoundToInt(Time.timeSinceLevelLoad / 60)},
            {"save_count", SaveCount},
            {"workshop_upload_count", UploadCount},
        };
        MiscUtils.LogAnalyticsEvent(ev, dict);
    }

    void Awake()
    {
        // Resetting the counters here makes the analytics figures count per editor session.
        Instance = this;
        ConfigurationState.FreeDrive = true;
        SaveCount = 0;
        UploadCount = 0;
    }

    // Use this for initialization
    void Start()
    {
        // The player HUD stays hidden until a test drive shows it.
        PCanvas = FindObjectOfType<PlayerCanvasChunk>();
        PCanvas.gameObject.SetActive(false);
        GameRuntime.SetParam(Const.Race, false);

        LogAnalyticsEvent("Car Editor Start");
        Msg.Trigger("msg.on_discord_activity_instanced", "In Car Editor");
    }

    void OnDeleteCar()
    {
        // Deletion happens only after the confirmation; the dialog's string result is ignored by
        // OnConfirmDeleteCar.
        DialogInput.Instance.ShowConfirmationDialog("Are you sure you want to delete this car: " + CurrentCar.CarName + "?", OnConfirmDeleteCar);
    }

    void OnConfirmDeleteCar(string _)
    {
        LoadingScreen.Instance.ShowNow();

        // The directory is read before OnDoCloseCar, because that call sets CurrentCar to null.
        var dir = CurrentCar.CarDirectory();
        CachedResources.RemoveCustomCar(CurrentCar.CarId);
        OnDoCloseCar();
        if (Directory.Exists(dir))
        {
            Debug.LogFormat("Deleting custom car {0}", dir);
            FileUtils.ClearDirectory(dir, true);
        }
        else
        {
            DialogInput.Instance.ShowInformationDialog("Could not delete car, directory not found: " + dir);
            DialogInput.Instance.Shake();
        }

        // Rechecked after the clear: if the directory is gone, including when it never existed,
        // the car list is refreshed and the loading screen fades once caches finish loading.
        if (Directory.Exists(dir))
        {
   
            DialogInput.Instance.ShowInformationDialog("Could not delete car directory. Please delete it manually: \n" + dir);
            DialogInput.Instance.Shake();
        }
        else
        {
            Msg.Trigger("msg.on_car_list_changed");
            StartCoroutine(CloseLoadingScreenWhenReady());
        }
    } 

    /// <summary>
    /// Polls every 0.1 s of real time, so it advances even if time scale is 0; if nothing is
    /// loading it fades out on the first pass.
    /// </summary>
    System.Collections.IEnumerator CloseLoadingScreenWhenReady()
    {
        while (CachedResources.IsLoading)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        LoadingScreen.Instance.FadeOut();
    }

    void OnOpenCarDir()
    {
        // Requires at least one save, because before that the directory may not exist; a file URL
        // makes the OS open the folder.
        if (!Directory.Exists(CurrentCar.CarDirectory()))
        {
            DialogInput.Instance.ShowInformationDialog("Please save the car at least once before editing sprites");
            DialogInput.Instance.Shake();
        } else
        {
            Application.OpenURL("file:///" + CurrentCar.CarDirectory());
        }
    }

    void OnReloadCar()
    {
        // Reload reads the car back from disk, so a never-saved car has nothing to reload.
        if (CurrentCar.IsNewAndUnsaved)
        {
            DialogInput.Instance.ShowInformationDialog("You can only reload the car after it was saved!");
            DialogInput.Instance.Shake();
        } else
        {
            StartCoroutine(AsyncReloadCar());
        }
    }

    System.Collections.IEnumerator AsyncReloadCar()
    {
        LoadingScreen.Instance.ShowNow();
        // Kept before closing, because OnDoCloseCar clears CurrentCar; the same CarSO is reopened
        // at the end.
        var car = CurrentCar.CurrentCar;

        var savesBefore = SaveCount;
        OnSaveCarWithLoadingScreen(false);
        // The save bumps SaveCount only when validation passes; an unchanged count means a dialog
        // was shown and the reload is abandoned.
        if (SaveCount == savesBefore)
        {
            LoadingScreen.Instance.FadeOut();
            yield break;
        }
        OnDoCloseCar();
        // Reopening waits for the reload to finish, so OpenCustomCar sees the refreshed caches.
        CachedResources.ReloadCars();

        yield return CloseLoadingScreenWhenReady();
        OpenCustomCar(car);
    }
    void OnUploadCar()
    {
        // Checks run in this order: Steam connection, non-blank description, saved state, then
        // directory contents.
        if (!SteamManager.Initialized)
        {
            DialogInput.Instance.ShowInformationDialog("There is no connection to Steam. Cannot share the car!");
            DialogInput.Instance.Shake();
        } else if (string.IsNullOrWhiteSpace(CurrentCar.CurrentCar.Description))
        {
            DialogInput.Instance.ShowInformationDialog("Please fill in the Description before uploading to Steam Workshop!");
            DialogInput.Instance.Shake();
        }
        else if (!CurrentCar.IsSaved)
        {
            DialogInput.Instance.ShowInformationDialog("Please save the car first!");
            DialogInput.Instance.Shake();
        }
        else
        {
            // Only files matching the allowed entries may be in the car directory; Invalid
            // receives the offending names for the message.
            if (FileUtils.ValidateDirectoryContents(CurrentCar.CarDirectory(), out var Invalid, new string[] { ".png", ".txt", "item.car" }))
            {
                DialogInput.Instance.ShowConfirmationDialog("WARNING: If you haven't modified the sprites, car will be rejected!\nAre you sure you want to share it?", _ =>
                {
                    // The car is saved again right before upload, and UploadCount counts confirmed
                    // uploads, not successful ones.
                    OnSaveCar();
                    UploadCount++;
                    var preview_url = CurrentCar.CarDirectory() + "/Preview.png";
                    SteamMods.CreateOrUpdateItem(CurrentCar.CarDirectory(), preview_url, CurrentCar.CurrentCar.Model, CurrentCar.CurrentCar.Description, "car", new [] {"Car"});
                });
            }
            else
            {
                DialogInput.Instance.ShowInformationDialog("Please remove files that do not belong in the mod directory. Only *.png, *.txt and item.car are allowed! Offending files: " + string.Join(", ", Invalid));
                DialogInput.Instance.Shake();
            }
        }
    }

    void OnTestDrive()
    {
        // A null TestDriveCar means no drive is running, so this call starts one; otherwise it
        // ends the drive.
        if (TestDriveCar == null)
        {
            Msg.Trigger("msg.on_switch_menu", "Test Drive Menu");
            Car.gameObject.SetActive(false);
            // A fresh template instance given the same edited CarSO, so the drive uses all edits
            // made so far while the preview car is hidden.
            TestDriveCar = Instantiate(GameResources.Instance.CarTemplatePrefab);

            TestDriveCar.CarSO = CurrentCar.CurrentCar;
            TestDriveCar.PlayerNumber = 1;
            TestDriveCar.Initialize();

            CamGarage.enabled = false;
            CamFollow.enabled = true;
            
            CamFollow.SetTarget(TestDriveCar);
            PCanvas.gameObject.SetActive(true);
            PCanvas.SetPlayer(TestDriveCar);
            PCanvas.SetRaceMode(RaceMode.RaceModeType.Race);

            PCanvas.PlayerCarMarker.SetCar(TestDriveCar);
            PCanvas.Drifto.Target = TestDriveCar;
            PCanvas.Drifto.SetTestDrive(true);
            Msg.Trigger("msg.on_play_mode", true);
            PCanvas.Drifto.OnRaceStart();

            Msg.Trigger("msg.on_input_activate_cat", "Race");

            // Parenting without keeping world position, then zeroing, puts the drive car at this
            // object's origin, as AfterLoadCar does for the preview.
            TestDriveCar.transform.SetParent(transform, false);
            TestDriveCar.transform.localPosition = Vector3.zero;
        }
        else
        {
            Msg.Trigger("msg.on_play_mode", false);
            Msg.Trigger("msg.on_switch_menu", "Edit Car Menu");
            TestDriveCar.gameObject.SetActive(false);

            // Already hidden, destroyed after 1 s; clearing the field lets the next toggle start a
            // new drive.
            Destroy(TestDriveCar.gameObject, 1f);
            TestDriveCar = null;

            CamFollow.UnsetTarget();
            CamFollow.enabled = false;
            CamGarage.enabled = true;
            Car.gameObject.SetActive(true);
            CamGarage.MoveToStartPosition();
            PCanvas.gameObject.SetActive(false);
            Msg.Trigger("msg.on_input_deactivate_cat", "Race");
        }
    }

    void OnBack()
    {
        // Back only ends a running test drive; in any other state it does nothing here.
        if (TestDriveCar != null)
        {
            OnTestDrive();
        }       
    }

    void SubscribeEdits()
    {
        // Each handler is bound to the current CurrentCar instance, so these must be removed
        // through UnsubscribeEdits before CurrentCar is replaced or nulled, or old cars would keep
        // receiving edits.
        Msg.SubscribeFloat("msg.on_ed_car_wheels_f_width", CurrentCar.SetWheelsFWidth);
        Msg.SubscribeFloat("msg.on_ed_car_wheels_r_width", CurrentCar.SetWheelsRWidth);
        Msg.SubscribeFloat("msg.on_ed_car_wheels_f_pos", CurrentCar.SetWheelsFPos);
        Msg.SubscribeFloat("msg.on_ed_car_wheels_r_pos", CurrentCar.SetWheelsRPos);

        Msg.SubscribeFloat("msg.on_ed_car_lights_f_width", CurrentCar.SetLightsFWidth);
        Msg.SubscribeFloat("msg.on_ed_car_lights_r_width", CurrentCar.SetLightsRWidth);
        Msg.SubscribeFloat("msg.on_ed_car_lights_f_pos", CurrentCar.SetLightsFPos);
        Msg.SubscribeFloat("msg.on_ed_car_lights_r_pos", CurrentCar.SetLightsRPos);

        Msg.SubscribeFloat("msg.on_ed_car_interior_x", CurrentCar.SetInteriorX);
        Msg.SubscribeFloat("msg.on_ed_car_interior_y", CurrentCar.SetInteriorY);

        Msg.SubscribeFloat("msg.on_ed_car_center_of_mass_y", CurrentCar.SetCenterOfMassY);

        Msg.SubscribeFloat("msg.on_ed_car_collider_width", CurrentCar.SetColliderWidth);
        Msg.SubscribeFloat("msg.on_ed_car_collider_height", CurrentCar.SetColliderHeight);

        Msg.Subscribe("msg.on_ed_car_exhaust_count", CurrentCar.SetExhaustCount);
        Msg.SubscribeFloat("msg.on_ed_car_exhaust_width", CurrentCar.SetExhaustWidth);
        Msg.SubscribeFloat("msg.on_ed_car_exhaust_pos", CurrentCar.SetExhaustPos);

        // Subscribed here, so the test drive toggle only works while a car is open.
        Msg.Subscribe("msg.on_ed_car_test_drive_toggle", OnTestDrive);
        
        Msg.SubscribeFloat("msg.on_ed_car_engine_power", CurrentCar.SetEnginePower);
        Msg.SubscribeFloat("msg.on_ed_car_max_speed", CurrentCar.SetMaxSpeed);
        Msg.SubscribeFloat("msg.on_ed_car_rpm_max", CurrentCar.SetRpmMax);
        Msg.SubscribeFloat("msg.on_ed_car_rpm_idle", CurrentCar.SetRpmIdle);
        Msg.SubscribeFloat("msg.on_ed_car_shift_time", CurrentCar.SetShiftTime);
        Msg.SubscribeFloat("msg.on_ed_car_mass", CurrentCar.SetMass);
        Msg.SubscribeFloat("msg.on_ed_car_max_health", CurrentCar.SetMaxHealth);
        Msg.SubscribeFloat("msg.on_ed_car_steering_sens", CurrentCar.SetSteeringSensitivity);
        Msg.SubscribeFloat("msg.on_ed_car_drift_slippy", CurrentCar.SetDriftFactorSlippy);
        Msg.SubscribeFloat("msg.on_ed_car_drift_sticky", CurrentCar.SetDriftFactorSticky);
        Msg.SubscribeFloat("msg.on_ed_car_max_stick_v", CurrentCar.SetMaxStickVelocity);
        Msg.Subscribe("msg.on_ed_car_engine_sound", CurrentCar.SetEngineSound);
        Msg.Subscribe("msg.on_ed_car_muffler_sound", CurrentCar.SetMufflerSound);
        Msg.Subscribe("msg.on_ed_car_turbo_sound", CurrentCar.SetTurboSound);
        Msg.Subscribe("msg.on_ed_car_supercharger_sound", CurrentCar.SetSuperChargerSound);

        Msg.Subscribe("msg.on_ed_car_model_name", CurrentCar.SetModelName);
        Msg.Subscribe("msg.on_ed_car_description", CurrentCar.SetDescription);
    }

    void UnsubscribeEdits()
    { 
        Msg.UnsubscribeFloat("msg.on_ed_car_wheels_f_width", CurrentCar.SetWheelsFWidth);
        Msg.UnsubscribeFloat("msg.on_ed_car_wheels_r_width", CurrentCar.SetWheelsRWidth);
        Msg.UnsubscribeFloat("msg.on_ed_car_wheels_f_pos", CurrentCar.SetWheelsFPos);
        Msg.UnsubscribeFloat("msg.on_ed_car_wheels_r_pos", CurrentCar.SetWheelsRPos);

        Msg.UnsubscribeFloat("msg.on_ed_car_lights_f_width", CurrentCar.SetLightsFWidth);
        Msg.UnsubscribeFloat("msg.on_ed_car_lights_r_width", CurrentCar.SetLightsRWidth);
        Msg.UnsubscribeFloat("msg.on_ed_car_lights_f_pos", CurrentCar.SetLightsFPos);
        Msg.UnsubscribeFloat("msg.on_ed_car_lights_r_pos", CurrentCar.SetLightsRPos);

        Msg.UnsubscribeFloat("msg.on_ed_car_interior_x", CurrentCar.SetInteriorX);
        Msg.UnsubscribeFloat("msg.on_ed_car_interior_y", CurrentCar.SetInteriorY);

        Msg.UnsubscribeFloat("msg.on_ed_car_center_of_mass_y", CurrentCar.SetCenterOfMassY);

        Msg.UnsubscribeFloat("msg.on_ed_car_collider_width", CurrentCar.SetColliderWidth);
        Msg.UnsubscribeFloat("msg.on_ed_car_collider_height", CurrentCar.SetColliderHeight);

        Msg.Unsubscribe("msg.on_ed_car_exhaust_count", CurrentCar.SetExhaustCount);
        Msg.UnsubscribeFloat("msg.on_ed_car_exhaust_width", CurrentCar.SetExhaustWidth);
        Msg.UnsubscribeFloat("msg.on_ed_car_exhaust_pos", CurrentCar.SetExhaustPos);

        Msg.Unsubscribe("msg.on_ed_car_test_drive_toggle", OnTestDrive);

        
        Msg.UnsubscribeFloat("msg.on_ed_car_engine_power", CurrentCar.SetEnginePower);
        Msg.UnsubscribeFloat("msg.on_ed_car_max_speed", CurrentCar.SetMaxSpeed);
        Msg.UnsubscribeFloat("msg.on_ed_car_rpm_max", CurrentCar.SetRpmMax);
        Msg.UnsubscribeFloat("msg.on_ed_car_rpm_idle", CurrentCar.SetRpmIdle);
        Msg.UnsubscribeFloat("msg.on_ed_car_shift_time", CurrentCar.SetShiftTime);
        Msg.UnsubscribeFloat("msg.on_ed_car_mass", CurrentCar.SetMass);
        Msg.UnsubscribeFloat("msg.on_ed_car_max_health", CurrentCar.SetMaxHealth);
        Msg.UnsubscribeFloat("msg.on_ed_car_steering_sens", CurrentCar.SetSteeringSensitivity);
        Msg.UnsubscribeFloat("msg.on_ed_car_drift_slippy", CurrentCar.SetDriftFactorSlippy);
        Msg.UnsubscribeFloat("msg.on_ed_car_drift_sticky", CurrentCar.SetDriftFactorSticky);
        Msg.UnsubscribeFloat("msg.on_ed_car_max_stick_v", CurrentCar.SetMaxStickVelocity);
        Msg.Unsubscribe("msg.on_ed_car_engine_sound", CurrentCar.SetEngineSound);
        Msg.Unsubscribe("msg.on_ed_car_muffler_sound", CurrentCar.SetMufflerSound);
        Msg.Unsubscribe("msg.on_ed_car_turbo_sound", CurrentCar.SetTurboSound);
        Msg.Unsubscribe("msg.on_ed_car_supercharger_sound", CurrentCar.SetSuperChargerSound);

        Msg.Unsubscribe("msg.on_ed_car_model_name", CurrentCar.SetModelName);
        Msg.Unsubscribe("msg.on_ed_car_description", CurrentCar.SetDescription);
    }

    void Update()
    {
        // Returns once loaded, and on every frame number divisible by 10; the other frames check
        // whether caches are still loading.
        if (isLoaded || Time.frameCount % FRAMES_WAIT_STEP == 0) return;
        if (CachedResources.IsLoading)
        {
            return;
        }

        // Set before loading, so LoadEverything runs only once.
        isLoaded = true;
        LoadEverything();
    }

    bool isLoaded = false;
    const int FRAMES_WAIT_STEP = 10;

    void LoadEverything()
    {
        IsInEditor = true;
        CamFollow.enabled = false;
        // The grid stays hidden until a car is opened in AfterLoadCar.
        Grid.SetActive(false);
        Msg.Trigger("msg.on_day_time_changed", 0);
        // Editor input is enabled while menu and race input are disabled; test drive later toggles
        // the race category.
        Msg.Trigger("msg.on_input_activate_cat", "Editor");
        Msg.Trigger("msg.on_input_deactivate_cat", "Menu");
        Msg.Trigger("msg.on_input_deactivate_cat", "Race");

        PrepareTrack();

        StartCoroutine(CloseLoadingScreenWhenReady());
    }

    void PrepareTrack()
    {
        track.Data.Path = new CurvePath(Vector2.zero, track.Data.RoadWidth, false);
        track.Data = CachedResources.LoadTrackData("Car Editor", false);
        // Existing objects are cleared first so loading the track again does not add duplicates.
        objectEditor.Clear();
        LoadTrackObjects();
        track.Load(true);
    }

    void LoadTrackObjects()
    {
        // ObjectTypes, ObjectPositions and ObjectRotations are parallel lists read by the same
        // index; rotations are Euler angles.
        for (int i = 0; i < track.Data.ObjectTypes.Count; i++)
        {
            // Entries with an empty type are skipped with a warning instead of being placed.
            if (string.IsNullOrEmpty(track.Data.ObjectTypes[i]))
            {
                Debug.LogWarning("Trying to load unknown item!");
            }
            else
            {
                objectEditor.AddInLocation(track.Data.ObjectTypes[i], track.Data.ObjectPositions[i], Quaternion.Euler(track.Data.ObjectRotations[i]));
            }
        }
        roadCr.RoadWidth = track.Data.RoadWidth;
    }

    public void NewCarBasedOn(CarSO so)
    {
        selectedCar = Instantiate(so);
        // Confirming goes to OnNewCarName, cancelling returns to the main menu; the name field
        // starts with a random name.
        DialogInput.Instance.ShowInputDialog("Name the new car", "Car Name", RandomText.TrackName(), OnNewCarName,
            OnNewCarCancel);
   
    }

    public void OpenCustomCar(CarSO so)
    {
        selectedCar = so;
        // The SerializableCar is named after the asset's name.
        CurrentCar = new SerializableCar(so.name);
        CurrentCar.LoadSO(selectedCar);
        
        Car = Instantiate(GameResources.Instance.CarTemplatePrefab);

        AfterLoadCar();
        // Marked saved after setup, so a freshly opened car starts in the saved state.
        CurrentCar.MarkSaved();
    }

    void OnNewCarCancel()
    {
        Msg.Trigger("msg.on_switch_menu", "Main Menu");
    }

    void OnNewCarName(string newName)
    {
        // A null id means no existing car is excluded from the name check.
        if (SerializableCar.IsNameAvailable(newName, null))
        {
            CurrentCar = new SerializableCar(newName);
            // A new GUID gives the copy its own id, separate from the template it was based on.
            CurrentCar.CarId = Guid.NewGuid().ToString();
            CurrentCar.LoadSO(selectedCar, CurrentCar.CarId);
            // This flag makes OnReloadCar refuse until the car has been saved.
            CurrentCar.IsNewAndUnsaved = true;
            Car = Instantiate(GameResources.Instance.CarTemplatePrefab);

            AfterLoadCar();
        } else
        {
            StartCoroutine(ShowNameTaken(newName));
        }
    }

    System.Collections.IEnumerator ShowNameTaken(string newName)
    {
        // Waits 0.1 s of real time before reopening the name dialog.
        yield return new WaitForSecondsRealtime(0.1f);
        var headerText = "Name is taken!";
        // A blank or whitespace name gets a different header than a name that is taken.
        if (string.IsNullOrWhiteSpace(newName))
        {
            headerText = "Please enter a name!";
        }

        DialogInput.Instance.ShowInputDialog(headerText, "Car Name", "", OnNewCarName, OnNewCarCancel);
        DialogInput.Instance.Shake();
    }

    SphereCollider CarTempSphere()
    {
        // Reuses an existing SphereCollider so repeated opens of the same object do not stack
        // colliders.
        var sc = Car.GetComponent<SphereCollider>();
        if (sc == null)
        {
            sc = Car.gameObject.AddComponent<SphereCollider>();
        }
        return sc;
    }
    
    void AfterLoadCar()
    {
        CurrentCar.Car = Car;

        Car.CarSO = CurrentCar.CurrentCar;
        Car.PlayerNumber = 1;
        Car.Initialize();
        // The preview is made static: engine off, capsule collider disabled, a 0.5 radius sphere
        // collider on, lights forced on.
        Car.CarPhysics.KillEngine();
        Car.GetComponent<CapsuleCollider>().enabled = false;
        var capsule = CarTempSphere();
        capsule.enabled = true;
        capsule.radius = 0.5f; // smaller
        Car.CarLights.ForceOn();

        Msg.Trigger("msg.on_switch_menu", "Edit Car Menu");
        Grid.SetActive(true);
        // Edit subscriptions are added before InitEditControls, with CurrentCar already linked to
        // Car.
        SubscribeEdits();

        CurrentCar.InitEditControls();
        Car.transform.SetParent(transform, false);
        Car.transform.localPosition = Vector3.zero;
           
        
    }

    void OnSaveCar()
    {
        OnSaveCarWithLoadingScreen(true);
    }

    void OnSaveCarWithLoadingScreen(bool showLoadingScreen)
    {
        // Validation order: no colon in the model name, name not used by another car, speed index
        // at most 1000. For example 1000 saves, while 1001 shows the regulation dialog.
        if (CurrentCar.CurrentCar.Model.Contains(":"))
        {
            DialogInput.Instance.ShowInformationDialog(
                string.Format("Please remove \":\" from car model name!", CurrentCar.CurrentCar.Model));
            DialogInput.Instance.Shake();
        }
        else if (!SerializableCar.IsNameAvailable(CurrentCar.CurrentCar.Model, CurrentCar.CurrentCar.Id))
        {
            DialogInput.Instance.ShowInformationDialog(
                string.Format("Model name {0} is already taken!", CurrentCar.CurrentCar.Model));
            DialogInput.Instance.Shake();
        }
        else if (CurrentCar.CurrentCar.SpeedIndex > 1000)
        {
            DialogInput.Instance.ShowInformationDialog(
                "SOFACT Regulations do not allow cars to exceed Speed Index of 1000 prior to tuning! This car has Speed Index of " + CurrentCar.CurrentCar.SpeedIndex + ". Reduce something in Parameters first!");
            DialogInput.Instance.Shake();
        }
        else
        {
            if (showLoadingScreen)
            {
                LoadingScreen.Instance.ShowNow();
            }
            
            // Incremented only on this passing branch; AsyncReloadCar relies on that.
            SaveCount++;
            CurrentCar.WriteToDisk();
            // Makes the saved car available in the cached car list.
            CachedResources.EnsureCustomCarLoaded(CurrentCar.CurrentCar);
            SteamStats.UnlockAchievement("ACH_MECHANIC");
            if (showLoadingScreen)
            {
                StartCoroutine(CloseLoadingScreenWhenReady());
            }
        }
        
    }



    void OnCloseCar()
    {
        // Only unsaved cars ask for confirmation before closing.
        if (CurrentCar.IsSaved)
        {
            OnDoCloseCar();
        } else
        {
            DialogInput.Instance.ShowConfirmationDialog("Are you sure you want to close the car? Any unsaved changes will be lost", _ => {
                    OnDoCloseCar();
            });
        }
    }

    void OnDoCloseCar()
    {
        // Unsubscribing comes first because it needs the CurrentCar that the handlers were bound
        // to.
        UnsubscribeEdits();
        Car.gameObject.SetActive(false);
        Destroy(Car.gameObject, 0.1f);
        
        // Also removes any other Car in the scene, such as a test drive car, after the same 0.1 s
        // delay.
        foreach (var car in FindObjectsOfType<Car>())
        {
            if (car != Car)
            {
                Destroy(car.gameObject, 0.1f);
            }
        }
        
        // All three references are cleared together; any handler still using CurrentCar after this
        // point would fail.
        Car = null;
        CurrentCar = null;
        selectedCar = null;

        Msg.Trigger("msg.on_switch_menu", "Main Menu");
        Msg.Trigger("msg.on_ed_no_car");
        Grid.SetActive(false);
    }

    void OnEnable()
    {
        // These editor-wide commands stay subscribed while the component is enabled, whether or
        // not a car is open.
        ConfigurationState.DemoMode = 0;

        GameRuntime.SetParam(Const.AllowCarEditor, true);
        Msg.Subscribe("msg.on_ed_car_upload", OnUploadCar);
        Msg.Subscribe("msg.on_ed_car_reload", OnReloadCar);
        Msg.Subscribe("msg.on_ed_car_save", OnSaveCar);
        Msg.Subscribe("msg.on_ed_car_close", OnCloseCar);
        Msg.Subscribe("msg.on_ed_car_delete", OnDeleteCar);
        Msg.Subscribe("msg.on_ed_open_car_dir", OnOpenCarDir);
        Msg.Subscribe("msg.on_menu_back", OnBack);

    }

    void OnDisable()
    {
        CancelInvoke(); // stop testing
        // Stops pending coroutines too, including loading screen fades and reloads.
        StopAllCoroutines();
        ConfigurationState.FreeDrive = false;
        GameRuntime.SetParam(Const.AllowCarEditor, false);
        Msg.Unsubscribe("msg.on_ed_car_upload", OnUploadCar);
        Msg.Unsubscribe("msg.on_ed_car_reload", OnReloadCar);
        Msg.Unsubscribe("msg.on_ed_car_save", OnSaveCar);
        Msg.Unsubscribe("msg.on_ed_car_close", OnCloseCar);
        Msg.Unsubscribe("msg.on_ed_car_delete", OnDeleteCar);
        Msg.Unsubscribe("msg.on_ed_open_car_dir", OnOpenCarDir);
        Msg.Unsubscribe("msg.on_menu_back", OnBack);
    }

    void OnDestroy()
    {
        IsInEditor = false;
        LogAnalyticsEvent("Car Editor Exit");
    }
}
