/*
 * Runs the track editor's file commands: new, open, save, Steam Workshop upload, delete, exit and
 * random generation, dispatched by ActionName from "msg.on_ed_action". Once CachedResources
 * finishes loading, Update creates an empty track. Saving checks for objects touching the road,
 * validates the track, asks for a name and checks it. OnDoSaveAsync then screenshots the view,
 * copies the placed objects into TrackData, writes zipped JSON, registers the track in
 * CachedResources and optionally uploads it. Open and delete show the track selection menu and
 * remember the choice in lastAction, which OnSelectedTrack reads. AfterTrackDataLoadAsync rebuilds
 * the objects and road from track.Data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FileActionHandler : MonoBehaviour {
  public Track track;
  public RoadCreator roadCr;
  public PathCreator pc;
  public ObjectsEditor objectEditor;

  public string DefaultTrackName = "Demo";
  public bool DefaultTrackIsCustom;

  public ScreenshotCamera ScreenshotCamera;

  TrackSelectionPanel TrackSelection;

  /// <summary>
  /// "Load" or "Delete" while the selection menu is open for that purpose; OnSelectedTrack and
  /// OnBack reset it to null.
  /// </summary>
  string lastAction;

  void Start() {
    TrackSelection = FindObjectOfType<TrackSelectionPanel>();
  }

  bool isReady;

  /// <summary>
  /// Polls every frame until CachedResources has loaded, then creates the intro track once.
  /// </summary>
  void Update() {
    if (!isReady) {
      if (CachedResources.IsLoading) {
        return;
      }
      isReady = true;
      LoadIntroTrack();
    }
  }

  void LoadIntroTrack() {
    LoadNew();
  }

  void OnEditorAction(MsgObject mso) {
    // The message carries any MsgObject; only EditorAction payloads are handled.
    if (mso.ObjectType != "EditorAction") {
      return;
    }

    var editorAction = (EditorAction)mso;
    string action = editorAction.ActionName;

    switch (action) {
      case "FileOpenAction":
        OnLoad();
        break;
      case "FileNewAction":
        OnNew();
        break;
      case "FileSaveAction":
        OnSave();
        break;
      case "FileUploadAction":
        OnUpload();
        break;
      case "FileDeleteAction":
        OnDelete();
        break;
      case "FileExitAction":
        OnExit();
        break;
      case "GenerateTrackAction":
        OnGenerateTrack(false);
        break;
      case "GenerateTrackOpenAction":
        OnGenerateTrack(true);
        break;
    }
  }

  void OnExit() {
    DialogInput.Instance.ShowConfirmationDialog("Are you sure you want to exit? Any unsaved changes will be lost!",
      _ => {
        Msg.Trigger("msg.on_switch_scene", "MainMenu");
      }, null);
  }

  public void OnNew() {
    DialogInput.Instance.ShowConfirmationDialog("Are you sure? Any unsaved changes will be lost.", _ => {
      LoadNew();
    }, null);
  }

  /// <summary>
  /// Builds a blank track with road width 8 and a fresh path for that width, then assigns the path
  /// to the data before ClearAll and Load(true).
  /// </summary>
  void LoadNew() {
    track.Data = new TrackData();
    track.Data.RoadWidth = 8;
    roadCr.RoadWidth = track.Data.RoadWidth;
    pc.CreatePath(track.Data.RoadWidth);
    objectEditor.Clear();
    track.Data.Path = pc.path;
    track.Data.ClearAll();
    track.Load(true);
    track.Data.Title = RandomText.TrackName();
    Msg.Trigger("msg.on_ed_no_action");
    Msg.Trigger("msg.on_ed_untoggle_others", gameObject);
    if (GameRuntime.GetBool(Const.TrackEditor, false)) {
      Msg.Trigger("msg.on_track_generated");
    }
    // Also runs the shared reload coroutine, which clears objects and rebuilds the road from the
    // new data.
    AfterTrackDataLoad();
    Msg.Trigger("msg.on_ed_init_state");
  }

  void OnSave() {
    // Any object touching the road blocks saving before validation even runs.
    int invalidObjectCount = RemoveIfCollidingWithTrack.InvalidObjectCount;

    if(invalidObjectCount > 0) {
      DialogInput.Instance.ShowInformationDialog(
        $"There are {invalidObjectCount} objects touching the road. Please remove them and go for a Test Drive before trying to save again.", null);
      DialogInput.Instance.Shake();

      return;
    }

    // Validation is requested by message, and IsValidNow is read right after it.
    Msg.Trigger("msg.on_ed_validate_track");
    if (TrackValidator.IsValidNow) {
      DialogInput.Instance.ShowInputDialog("Enter track name", "Track Name",
        track.Data.Title, OnDoSave, OnCancelSave);
    } else {
      DialogInput.Instance.ShowInformationDialog("Please fix validation errors before saving the track!", null);
      DialogInput.Instance.Shake();
    }
  }

  void OnUpload() {
    if (!SteamManager.Initialized) {
      DialogInput.Instance.ShowInformationDialog("There is no connection to Steam. Cannot share the track!", null);
      DialogInput.Instance.Shake();
      return;
    }
    if (!TrackValidator.IsValidNow) {
      DialogInput.Instance.ShowInformationDialog("Dude, can't you see that red banner on top of the screen? Drag your mouse over it to see what's wrong!", null);
      DialogInput.Instance.Shake();
      return;
    }
    // Uploading requires InitialLapRecord above 1.0, so a track whose record is still 0 is
    // refused.
    if (track.Data.InitialLapRecord > 1.0f) {
      DialogInput.Instance.ShowInputDialog("Enter track name", "Track Name",
        track.Data.Title, OnDoUpload, OnCancelSave);
    } else {
      DialogInput.Instance.ShowInformationDialog("Hold your horses! You have to set a lap record before uploading it.", null);
      DialogInput.Instance.Shake();
    }
  }

  void OnCancelSave() {
  }

  string fileToOverwrite;

  void OnDoSave(string filename) {
    if (string.IsNullOrEmpty(filename)) {
      filename = "Untitled";
    }
    // Warnings are delayed 0.1 s with Invoke rather than shown straight from the name dialog's
    // callback.
    if (filename.Contains(":")) {
      Invoke(nameof(ShowIllegalCharacterWarning), 0.1f);
      return;
    }
    // Built-in track names are reserved.
    if (FactoryTracks.Names.Contains(filename)) {
      Invoke(nameof(ShowCannotOverwriteFile), 0.1f);
      return;
    }
    // An existing file needs confirmation; the name is kept in fileToOverwrite because Invoke by
    // method name cannot pass arguments.
    if (File.Exists(SavePath(filename))) {
      fileToOverwrite = filename;
      Invoke(nameof(ConfirmOverwriteFile), 0.1f);
      return;
    }

    LoadingScreen.Instance.ShowNow();
    StartCoroutine(OnDoSaveAsync(filename, false));
  }

  void ShowIllegalCharacterWarning() {
    DialogInput.Instance.ShowInformationDialog("Please remove \":\" from track name!", null);
    DialogInput.Instance.Shake();
  }

  void ShowCannotOverwriteFile() {
    DialogInput.Instance.ShowInformationDialog("Sorry, pick another name, you cannot overwrite a built-in track!", null);
    DialogInput.Instance.Shake();
  }

  void ConfirmOverwriteFile() {
    var filename = fileToOverwrite;
    // Shows the existing track's image on the confirmation dialog.
    DialogInput.Instance.OneTimeAvatar = CachedResources.LoadTrackImage(filename, true);
    DialogInput.Instance.ShowConfirmationDialog($"Track {filename} already exists. Do you want to overwrite it?", _ => {
      LoadingScreen.Instance.ShowNow();
      StartCoroutine(OnDoSaveAsync(filename, false));
    }, null);
  }

  void OnDoSaveAndUpload(string filename) {
    List<string> disallowedFiles;
    // Checks the track directory against the allowed patterns .jpg, item.track and .txt; on
    // failure, the reported files are listed in an error and nothing is saved.
    if (!FileUtils.ValidateDirectoryContents(CachedResources.CustomTrackSavePath(filename), out disallowedFiles, ".jpg", "item.track", ".txt"
      )) {
      StartCoroutine(ShowValidationError( "Please remove extra files from mod directory: " + string.Join(", ", disallowedFiles)));
      return;
    }

    LoadingScreen.Instance.ShowNow();
    StartCoroutine(OnDoSaveAsync(filename, true));
  }

  IEnumerator ShowValidationError(string message) {
    // Waits 0.1 s, then until no dialog is visible, then 0.1 s more before showing the error;
    // real-time waits ignore timeScale.
    yield return new WaitForSecondsRealtime(0.1f);
    while(DialogInput.Instance.IsVisible) {
      yield return new WaitForSecondsRealtime(0.1f);
    }
    yield return new WaitForSecondsRealtime(0.1f);

    DialogInput.Instance.ShowInformationDialog(message, null);
    DialogInput.Instance.Shake();
  }

  IEnumerator OnDoSaveAsync(string filename, bool uploadToWorkshop) {
    TrackEditor.Instance.SaveCount++;
    // Delay to allow Unity to update the view
    yield return new WaitForSecondsRealtime(0.3f);
    track.Data.RoadWidth = roadCr.RoadWidth;
    CachedResources.EnsureTrackDir(filename);
    // The screenshot is saved beside the track as jpg before the data is written.
    ScreenshotCamera.TakeScreenshot(CachedResources.CustomTrackSavePath(filename, "jpg"));
    yield return null;

    track.Data.Title = filename;

    // The three lists are rebuilt together, so index i in each refers to the same object;
    // AfterTrackDataLoadAsync reads them by that shared index.
    track.Data.ObjectTypes.Clear();
    track.Data.ObjectPositions.Clear();
    track.Data.ObjectRotations.Clear();

    foreach (var objInstance in objectEditor.Objects) {
      var editableFab = objInstance.GetComponent<EditableObject>();
      var prefabName = editableFab.PrefabName;
      track.Data.ObjectTypes.Add(prefabName);
      track.Data.ObjectPositions.Add(objInstance.transform.position);
      track.Data.ObjectRotations.Add(objInstance.transform.rotation.eulerAngles);
    }

    track.Save();
    yield return null;

    string savePath = CachedResources.CustomTrackSavePath(filename, "track");
    Debug.Log("Saving " + savePath);

    track.Data.EnsureId();

    // Serialized once: the same JSON is written to disk and parsed back, giving CachedResources
    // its own copy instead of track.Data itself.
    string json = JsonUtility.ToJson(track.Data);
    FileUtils.WriteTextZipped(savePath, json);

    Msg.Trigger("msg.on_increment_stat", "STAT_NUM_TRACKS_CREATED");

    CachedResources.AddCustomTrack(filename, JsonUtility.FromJson<TrackData>(json));
    CachedResources.AddCustomTrackImage(filename);

    yield return null;
    if (uploadToWorkshop) {
      // The upload runs inside the save coroutine, so it starts only after the files are written.
      yield return OnUploadToWorkshop(filename);
    }

    yield return new WaitForSecondsRealtime(0.1f);
    TrackSelection.Reload();
  }

  void OnDoUpload(string filename) {
    // Uses the same name checks as saving but skips the overwrite confirmation and the "Untitled"
    // default.
    if (filename.Contains(":")) {
      Invoke(nameof(ShowIllegalCharacterWarning), 0.1f);
      return;
    }
    if (FactoryTracks.Names.Contains(filename)) {
      Invoke(nameof(ShowCannotOverwriteFile), 0.1f);
      return;
    }
    OnDoSaveAndUpload(filename);
  }

  void OnDestroy() {
    GameRuntime.SetParam(Const.TUTORIAL_SKIP_COLLIDERS, false);
  }

  IEnumerator OnUploadToWorkshop(string trackName) {
    yield return null;
    // Tags: "Track", "Closed" or "Open" from the path, the road surface name, and the ground
    // surface prefixed with "Ground_".
    string[] tags = new string[]
    {
      $"Track", $"{(track.Data.Path.IsClosed ? "Closed" : "Open")}", $"{track.Data.RoadSurface.ToString()}",
      $"Ground_{track.Data.GroundSurface.ToString()}",
    };
    SteamMods.CreateOrUpdateItem(CachedResources.CustomTrackSavePath(trackName), CachedResources.CustomTrackSavePath(trackName, "jpg"),
      trackName, "",
      "track",
      tags
    );
    yield return null;
    TrackSelection.Reload();
  }

  string SavePath(string trackName) {
    if (string.IsNullOrEmpty(trackName)) {
      // Empty names map to "Untitled", matching the default in OnDoSave.
      trackName = "Untitled";
    }

    return CachedResources.CustomTrackSavePath(trackName, "track");
  }

  void OnLoad() {
    lastAction = "Load";
    // Loading lists every track including built-in ones; OnDelete lists only custom tracks.
    TrackSelection.ShowOnlyCustom = false;
    ShowTrackChoice();
  }

  void OnGenerateTrack(bool open) {
    var gen = track.GetComponent<GenerateTrack>();
    gen.Params = GameResources.Instance.RandomGenParams(open);
    StartCoroutine(gen.OnGenerateTrack());
  }

  void OnDelete() {
    lastAction = "Delete";
    TrackSelection.ShowOnlyCustom = true;
    ShowTrackChoice();
  }

  void ShowTrackChoice() {
    Msg.Trigger("msg.on_ed_no_action");
    Msg.Trigger("msg.on_ed_untoggle_others", gameObject);
    TrackSelection.Refresh();

    Msg.Trigger("msg.on_switch_menu", "Quick Race Tracks Menu");
  }

  void OnSelectedTrack() {
    Debug.LogFormat("Selected track {0}, last act: {1}", RaceTrackCard.Selected.TrackName, lastAction);
    if (lastAction == "Load") {
      if (GenerateTrack.IsGeneratingOrLoading) {
        return;
      }
      if (RaceTrackCard.Selected != null) {
        var trackData = CachedResources.LoadTrackData(RaceTrackCard.Selected.TrackName, RaceTrackCard.Selected.IsCustom);
        // A JSON round trip gives the editor a separate copy, so edits don't change the cached
        // TrackData.
        track.Data = JsonUtility.FromJson<TrackData>(JsonUtility.ToJson(trackData));
      }
      // Runs even with no selection and reloads whatever track.Data already holds.
      AfterTrackDataLoad();
      Msg.Trigger("msg.on_ed_init_state");
    }
    if (lastAction == "Delete") {
      if (GenerateTrack.IsGeneratingOrLoading) {
        return;
      }

      if (RaceTrackCard.Selected != null) {
        DialogInput.Instance.ShowReadOnlyDialog("Are you sure you want to delete this track? There is no way to undo it!", RaceTrackCard.Selected.TrackName, OnConfirmedTrackDelete);
      }
    }
    // Cleared so that a later selection or Back is not treated as part of this load or delete.
    lastAction = null;
  }

  void OnConfirmedTrackDelete(string filename) {
    var trackDir = CachedResources.CustomTrackSavePath(filename);
    if(Directory.Exists(trackDir)) {
      Debug.LogWarning("Deleting track: " + trackDir);
      FileUtils.ClearDirectory(trackDir);
      CachedResources.RemoveCustomTrack(filename);
      TrackSelection.ShowOnlyCustom = true;
      // Passes OnDelete as the reload callback, which shows the delete list again.
      TrackSelection.Reload(OnDelete);
    } else {
      // If the directory is missing, the delete list is simply reopened.
      OnDelete();
    }
  }

  void AfterTrackDataLoad() {
    StartCoroutine( AfterTrackDataLoadAsync(true) );
  }

  void AfterTrackDataLoadNoZoom() {
    StartCoroutine(AfterTrackDataLoadAsync(false));
  }

  IEnumerator AfterTrackDataLoadAsync(bool zoom) {
    if(track.Data == null) {
      yield break;
    }
    // Waits for any generation or load in progress before touching the objects.
    while(GenerateTrack.IsGeneratingOrLoading) {
      yield return null;
    }

    // Set for the whole rebuild and cleared at the end; OnDestroy clears it as well.
    GameRuntime.SetParam(Const.TUTORIAL_SKIP_COLLIDERS, true);

    objectEditor.Clear();
    yield return null;
    int itr = 0;
    var objectTypes = track.Data.ObjectTypes;
    for (int i = 0; i < objectTypes.Count; i++) {
      string objName = track.Data.ObjectTypes[i];
      // Empty names are skipped, but the index still advances, so positions and rotations stay
      // aligned.
      if (string.IsNullOrEmpty(objName)) {
        continue;
      }
      objectEditor.AddInLocation(objName,
        track.Data.ObjectPositions[i],
        Quaternion.Euler(track.Data.ObjectRotations[i]));
      // itr is post-incremented from 0, so it yields at the 1st, 501st and 1001st placed object;
      // for example, 1200 objects yield three times.
      if(itr++ % 500 == 0) {
        yield return null;
      }
    }

    roadCr.RoadWidth = track.Data.RoadWidth;
    // The road is not generated here; UpdateRoadAsync builds it and is awaited before the flag is
    // cleared.
    track.Load(generateRoad: false);

    yield return roadCr.UpdateRoadAsync(gameObject);

    if (zoom && GameRuntime.GetBool(Const.TrackEditor)) {
      Msg.Trigger("msg.on_track_generated");
    }

    GameRuntime.SetParam(Const.TUTORIAL_SKIP_COLLIDERS, false);
  }

  void OnBack() {
    // With no load or delete in progress, Back asks to leave the editor; otherwise it only drops
    // the pending action.
    if (string.IsNullOrWhiteSpace(lastAction)) {
      DialogInput.Instance.ShowConfirmationDialog("Are you sure you want to quit the Track Editor? Unsaved changes will be lost!",
        _ => {
          Msg.Trigger("msg.on_switch_scene", "MainMenu");
        }, null);
      return;
    }
    lastAction = null;
  }

  void OnEnable() {
    Msg.Subscribe("msg.on_ed_action", OnEditorAction);
    Msg.Subscribe("msg.on_selected_track", OnSelectedTrack);
    Msg.Subscribe("msg.on_ed_reload_track", AfterTrackDataLoad);
    Msg.Subscribe("msg.on_ed_reload_track_no_zoom", AfterTrackDataLoadNoZoom);
  }

  void OnDisable() {
    // Cancels delayed warnings and stops running save or load coroutines along with the
    // unsubscriptions.
    CancelInvoke();
    StopAllCoroutines();
    Msg.Unsubscribe("msg.on_ed_action", OnEditorAction);
    Msg.Unsubscribe("msg.on_selected_track", OnSelectedTrack);
    Msg.Unsubscribe("msg.on_ed_reload_track", AfterTrackDataLoad);
    Msg.Unsubscribe("msg.on_ed_reload_track_no_zoom", AfterTrackDataLoadNoZoom);
  }
}
