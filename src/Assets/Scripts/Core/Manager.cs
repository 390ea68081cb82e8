/*
 * Acts as the editor's central singleton: it loads a project's assets from disk into sorted
 * dictionaries keyed by ID, answers lookups over them (animations, variables, labels, constants,
 * tags, cross-references) and builds the option lists for the UI's dropdowns. A project is opened
 * through OnEnable, a file dialog or an importer coroutine, all of which end in Load. Load sets
 * the project file, runs RefreshData to rebuild every dictionary, shows the main window,
 * regenerates the tilesets and templates, and may offer a one-off map migration. Edited containers
 * wait in DirtyObjects until Update saves them once their delay runs out, or until SaveAll saves
 * them all on pause, focus loss, quit and before each reload. The queries read whatever the last
 * RefreshData loaded, so changes made to files on disk appear only after a reload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities;
using Assets.Scripts.Import;
using static Assets.Scripts.Tweening;
using static Bezier;
using ColorMine.ColorSpaces.Conversions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scorpion;
using Scorpion.Entities;
using Scorpion.XML;
using SFB;
using TMPro;
using Color = UnityEngine.Color;
using Graphics = System.Drawing.Graphics;
using Image = UnityEngine.UI.Image;
using Object = Scorpion.XML.Object;
using Rect = UnityEngine.Rect;
using Transform = UnityEngine.Transform;
using Vector2 = UnityEngine.Vector2;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Reached everywhere through the static Instance. The static properties also read Instance, so
/// they need the singleton to exist and, apart from Compiler, a loaded ProjectBase.
/// </summary>
public class Manager : Singleton<Manager> {
    [Header("States")]
    public StateSwitcher Startup;
    public StateSwitcher MainWindow;
    public Toggle ProjectManagerButton;

    [Header("Templates")]
    public Binder_SingleSelector GenericListTemplate;
    /// <summary>
    /// Invoked as the last step of RefreshData, after every dictionary has been rebuilt, so
    /// listeners can rebind to the new containers.
    /// </summary>
    public UnityEvent OnRefresh;
    /// <summary>
    /// Set by Load before its call to RefreshData. Until then RefreshData returns at once, so pause
    /// and focus events before any project is open do no loading.
    /// </summary>
    private bool ProjectLoaded;
    /// <summary>
    /// Static, so the startup work in OnEnable runs once per process even if this component is
    /// disabled and enabled again.
    /// </summary>
    private static bool FirstStartup = true;
    public ProjectContainer ProjectBase;



    public CanvasScaler CanvasScaler;
    public Slider ScaleSlider;

    /// <summary>
    /// Containers with unsaved edits. Update lowers each item's DirtyDelay by the frame time and
    /// saves the item once the delay drops below zero; SaveAll saves every item at once.
    /// </summary>
    public List<IContainerBase> DirtyObjects = new List<IContainerBase>();
    public byte[] Hash;
    public string Version;


    /// <summary>
    /// Falls back to Compilers.none when no project or target platform is loaded, so callers can
    /// use it before a project is open; Platform and EmulatorJS have no such guard.
    /// </summary>
    public static Compilers Compiler {
        get {
            if (Instance.ProjectBase == null || Instance.ProjectBase.TargetPlatformContainer == null) {
                return Compilers.none;
            }
            return Instance.ProjectBase.TargetPlatformContainer.Compiler;
        }
    }

    /// <summary>
    /// Reads ProjectBase directly, so it throws if called before a project is loaded.
    /// </summary>
    public static string Platform {
        get {
            return Instance.ProjectBase.TargetPlatformContainer.ID;
        }
    }

    /// <summary>
    /// Walks from the target platform up its Parent chain and returns the first non-blank
    /// EmulatorJS value. A child's value therefore overrides a parent's, and a chain with no value
    /// anywhere throws SimpleException.
    /// </summary>
    public static string EmulatorJS {
        get {
            for (var platformContainer = Instance.ProjectBase.TargetPlatformContainer; platformContainer != null; platformContainer = platformContainer.Parent)
                if (!string.IsNullOrWhiteSpace(platformContainer.Data.EmulatorJS))
                    return platformContainer.Data.EmulatorJS;
            throw new SimpleException("Unable to find EmulatorJS core setting");
        }
    }

    /// <summary>
    /// Same lookup rules as GetAnimation, but answers only whether a strip exists. The name is
    /// trimmed and lower-cased first, so spacing and case do not matter.
    /// </summary>
    internal bool ValidAnimation(string value) {
        if (string.IsNullOrWhiteSpace(value))
            return false;
        // Normalised to match the keys, which RefreshData builds from lower-cased file names.
        value = value.TrimToLowerInvariant();
        if (AnimationStripDictionary.ContainsKey(value))
            return true;
        // A name with no strip of its own still counts as valid when it is an auto-flip left or
        // right name and its mirrored counterpart (AutoFlipRight or AutoFlipLeft) is stored.
        if (value.IsAutoFlipLeft() && AnimationStripDictionary.ContainsKey(value.AutoFlipRight()) ||
            value.IsAutoFlipRight() && AnimationStripDictionary.ContainsKey(value.AutoFlipLeft()))
            return true;
        return false;
    }

    /// <summary>
    /// Resolves an animation name to a strip. It tries an exact match first and then the mirrored
    /// auto-flip name. With returnFlipped the counterpart's FlippedAnimation is returned; without
    /// it the stored counterpart itself is returned. Blank or unknown names give null.
    /// </summary>
    internal IAnimationStripContainer GetAnimation(string value, bool returnFlipped = true) {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        value = value.TrimToLowerInvariant();
        if (AnimationStripDictionary.ContainsKey(value))
            return AnimationStripDictionary[value];
        // Only one direction is tried for each name: a left name looks for its right counterpart
        // and a right name looks for its left one.
        if (value.IsAutoFlipLeft()) {
            var other = value.AutoFlipRight();
            if (AnimationStripDictionary.ContainsKey(other)) {
                if (returnFlipped)
                    return AnimationStripDictionary[other].FlippedAnimation;
                return AnimationStripDictionary[other];
            }
        } else if (value.IsAutoFlipRight()) {
            var other = value.AutoFlipLeft();
            if (AnimationStripDictionary.ContainsKey(other)) {
                if (returnFlipped)
                    return AnimationStripDictionary[other].FlippedAnimation;
                return AnimationStripDictionary[other];
            }
        }
        return null;
    }

    /// <summary>
    /// Each read builds a new container pointing at Actors.tsx in the project folder; nothing is
    /// cached, so any data set on one instance is not seen by the next read. GenerateTilesets fills
    /// and saves the tileset through one such instance.
    /// </summary>
    public TilesetContainer ActorTileset {
        get {
            return new TilesetContainer {FilePath = SaveData.ProjectPath + "Actors.tsx"};
        }
    }

    public TilesetContainer BlockTileset {
        get {
            return new TilesetContainer {FilePath = SaveData.ProjectPath + "Blocks.tsx"};
        }
    }

    public TilesetContainer TemplateTileset {
        get {
            return new TilesetContainer {FilePath = SaveData.ProjectPath + "Template.tsx"};
        }
    }

    /// <summary>
    /// Concatenates the names each strip reports through AnimationNames(), in the key order of
    /// AnimationStripDictionary; names are not sorted or de-duplicated.
    /// </summary>
    public List<string> AllAnimationNames {
        get {
            var allAnimationNames = new List<string>();
            foreach (var item in AnimationStripDictionary.Values) {
                allAnimationNames.AddRange(item.AnimationNames());
            }
            return allAnimationNames;
        }
    }

    /// <summary>
    /// Returns the first variable, across codeblocks in sorted ID order, whose name matches
    /// ignoring case. A name defined in two codeblocks resolves to the one whose codeblock ID sorts
    /// first. No match gives null.
    /// </summary>
    public static CodeBlockCommand GetString(string name) {
        name = name.ToLowerInvariant();
        foreach (var codeBlockContainer in Instance.CodeBlockDictionary.Values) {
            foreach (var command in codeBlockContainer.Data.GetVariables()) {
                if (command.Variable.ToLowerInvariant() == name) {
                    return command;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Lists every codeblock ID plus every named Label command of the Base category, lower-cased
    /// and sorted together. Duplicates are kept, so a label that also names a codeblock appears
    /// twice.
    /// </summary>
    public List<string> ValidLabels {
        get {
            List<string> result = new List<string>();
            foreach (var codeBlockContainer in Instance.CodeBlockDictionary.Values) {
                result.Add(codeBlockContainer.ID);
                foreach (var command in codeBlockContainer.Data.Commands) {
                    if (command.BasicOperationType == CodeBlockCommand.BasicOperationTypes.Label &&
                        command.Category == CodeBlockCommand.Categories.Base && !string.IsNullOrWhiteSpace(command.Label)) {
                        result.Add(command.Label.TrimToLowerInvariant());
                    }
                }
            }
            result.Sort();
            return result;
        }
    }

    /// <summary>
    /// Compares the trimmed, lower-cased variable with name as given, so name must already be
    /// lower-case and trimmed to match.
    /// </summary>
    public bool IsArray(string name) {
        foreach (var codeBlockContainer in Instance.CodeBlockDictionary.Values) {
            if (codeBlockContainer.Data.Commands.Any(p => p.IsArray() && p.Variable.TrimToLowerInvariant() == name)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds a map from stored value to display text for variable pickers. Keys sort
    /// alphabetically, and a later entry with the same key replaces an earlier one. Example: a
    /// variable "Score" with comment "points" gives key "score" and text "Score - points"; as an
    /// array with defaultWithArrayIndex it gives key "score[0]".
    /// </summary>
    public SortedDictionary<string, string> ValidVariables(bool setOnly, bool includeArrays, bool defaultWithArrayIndex = false, bool excludeDynamic = false) {
        SortedDictionary<string, string> result = new SortedDictionary<string, string>();

        // Adds one synthetic entry for every pairing of entity type and entity variable, named
        // type_variable. With setOnly, read-only actor variables are left out. These keys are not
        // lower-cased, unlike the codeblock keys below.
        if (!excludeDynamic) {
            foreach (var entityType in Functions.EntityTypes) {
                foreach (var entityVariableType in Functions.EntityVariableTypes) {
                    if (!setOnly || !Functions.IsActorReadOnly(entityVariableType.Name)) {
                        string displayName = entityType + "_" + entityVariableType.Name;
                        result[displayName] = displayName + " - " + entityVariableType.Description;
                    }
                }
            }
        }

        foreach (var codeBlockContainer in CodeBlockDictionary) {
            // With excludeDynamic, the codeblock whose ID is vm_registers is also skipped, along
            // with the synthetic entity entries above.
            if (excludeDynamic && codeBlockContainer.Key.TrimToLowerInvariant() == "vm_registers")
                continue;
            foreach (var command in codeBlockContainer.Value.Data.GetVariables()) {
                // Only named variables marked CompatiblePlatform are listed. Arrays are accepted
                // only when includeArrays is set.
                if (!string.IsNullOrWhiteSpace(command.Variable) && command.CompatiblePlatform) {
                    if (command.VariableType == VariableTypes.Variable
                        || command.VariableType == VariableTypes.HardwareRegister
                        || command.VariableType == VariableTypes.Alias
                        || (includeArrays && command.IsArray())) {
                        // With setOnly, variables marked PrivateSet are left out, so only
                        // assignable targets are offered.
                        if (!setOnly || !command.PrivateSet) {
                            var displayName = command.Variable;
                            if (!string.IsNullOrWhiteSpace(command.Comment)) {
                                displayName += " - " + command.Comment;
                            }
                            var value = command.Variable.TrimToLowerInvariant();
                            if (defaultWithArrayIndex && command.IsArray()) {
                                value += "[0]";
                            }
                            result[value] = displayName;
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Lists String- and Array-typed variable names, lower-cased and sorted; duplicates across
    /// codeblocks are kept.
    /// </summary>
    public List<string> ValidStrings() {
        List<string> result = new List<string>();
        foreach (var codeBlockContainer in Instance.CodeBlockDictionary.Values) {
            foreach (var command in codeBlockContainer.Data.GetVariables()) {
                if (!string.IsNullOrWhiteSpace(command.Variable)) {
                    if (command.VariableType == VariableTypes.String ||
                        command.VariableType == VariableTypes.Array) {
                        result.Add(command.Variable.TrimToLowerInvariant());
                    }
                }
            }
        }
        result.Sort();
        return result;
    }

    /// <summary>
    /// Appends one pair per key: display text is the prefix plus the name, and the value is the
    /// bare name. Example: key "Actor: " and name "hero" give ("Actor: hero", "hero").
    /// </summary>
    public void AddLabelledConstants<T>(string key, List<KeyValuePair<string, string>> list, SortedDictionary<string, T>.KeyCollection keys) {
        foreach (var name in keys) {
            list.Add(new KeyValuePair<string, string>(key + name, name));
        }
    }

    /// <summary>
    /// Pairs of display text and value for every constant-like symbol. Only the codeblock constants
    /// are sorted (by display text); animation names and entity IDs are appended afterwards in
    /// their own dictionary order.
    /// </summary>
    public List<KeyValuePair<string, string>> LabelledConstants {
        get {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            foreach (var codeBlockContainer in Instance.CodeBlockDictionary.Values) {
                foreach (var command in codeBlockContainer.Data.GetVariables()) {
                    if (command.VariableType == VariableTypes.Constant) {
                        var comment = command.Comment ?? "";
                        // Values keep the variable's original case, whereas ValidConstants
                        // lower-cases them.
                        var displayName = "Constant:" + command.Variable;
                        if (!string.IsNullOrWhiteSpace(comment)) {
                            displayName += " - " + comment.Trim();
                        }
                        result.Add(new KeyValuePair<string, string>(displayName, command.Variable));
                    }
                }
            }

            result = result.OrderBy(p => p.Key).ToList();
            foreach (var animationName in AllAnimationNames) {
                result.Add(new KeyValuePair<string, string>("Animation: " + animationName, animationName));
            }
            AddLabelledConstants("Actor: ", result, ActorDictionary.Keys);
            AddLabelledConstants("Anim5: ", result, Anim5Dictionary.Keys);
            AddLabelledConstants("Asset Bundles: ", result, AssetBundleDictionary.Keys);
            AddLabelledConstants("Block: ", result, BlockDictionary.Keys);
            AddLabelledConstants("Level: ", result, MapDictionary.Keys);
            AddLabelledConstants("Sound: ", result, SoundDictionary.Keys);
            AddLabelledConstants("Panel: ", result, PanelDictionary.Keys);
            // Music IDs are offered only for the compilers that load music: MusicDictionary for
            // amiga and for megadrive with XGM, MMLDictionary for megadrive with MDSDRV. Other
            // compilers get no music entries.
            switch (Manager.Compiler) {
                case Compilers.amiga:
                    AddLabelledConstants("Music: ", result, MusicDictionary.Keys);
                    break;
                case Compilers.megadrive:
                    switch (ProjectBase.Data.MDSoundDriver) {
                        case MDSoundDrivers.MDSDRV:
                            AddLabelledConstants("MML Audio: ", result, MMLDictionary.Keys);
                            break;
                        case MDSoundDrivers.XGM:
                            AddLabelledConstants("Music: ", result, MusicDictionary.Keys);
                            break;
                    }
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Flat list of every name accepted as a constant. The codeblock constants are lower-cased and
    /// sorted; the asset IDs, animation names and teleporters follow unsorted, with music chosen by
    /// compiler as in LabelledConstants.
    /// </summary>
    public List<string> ValidConstants {
        get {
            List<string> result = new List<string>();
            foreach (var codeBlockContainer in Instance.CodeBlockDictionary.Values) {
                foreach (var command in codeBlockContainer.Data.GetVariables()) {
                    if (command.VariableType == VariableTypes.Constant) {
                        result.Add(command.Variable.TrimToLowerInvariant());
                    }
                }
            }
            result.Sort();
            result.AddRange(AllAnimationNames);
            result.AddRange(ActorDictionary.Keys);
            result.AddRange(Anim5Dictionary.Keys);
            result.AddRange(AssetBundleDictionary.Keys);
            result.AddRange(BlockDictionary.Keys);
            result.AddRange(MapDictionary.Keys);
            result.AddRange(SoundDictionary.Keys);
            result.AddRange(PanelDictionary.Keys);
            result.AddRange(MapContainer.AllTeleporters);
            switch (Manager.Compiler) {
                case Compilers.amiga:
                    result.AddRange(MusicDictionary.Keys);
                    break;
                case Compilers.megadrive:
                    switch (ProjectBase.Data.MDSoundDriver) {
                        case MDSoundDrivers.MDSDRV:
                            result.AddRange(MMLDictionary.Keys);
                            break;
                        case MDSoundDrivers.XGM:
                            result.AddRange(MusicDictionary.Keys);
                            break;
                    }
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Returns null for a blank or unknown ID instead of throwing, so callers must check the
    /// result.
    /// </summary>
    internal static TargetPlatformContainer GetPlatform(string platform) {
        if (string.IsNullOrWhiteSpace(platform) || !Instance.TargetPlatformDictionary.ContainsKey(platform))
            return null;
        return Instance.TargetPlatformDictionary[platform];
    }

    internal static void Output(string v) {
        print(v);
    }

    /// <summary>
    /// Keeps the reference width and sets the height to 850 + scale * 500. Example: scale 0 gives
    /// 850, scale 0.5 gives 1100 and scale 1 gives 1350. The value is also stored in SaveData.Scale
    /// so the next start restores it.
    /// </summary>
    public void SetUIScale(float scale) {
        CanvasScaler.referenceResolution = new Vector2 {
            x = CanvasScaler.referenceResolution.x,
            y = 850 + scale * 500
        };
        SaveData.Scale = scale;
    }

    /// <summary>
    /// Saves pending edits on exit. SaveAll covers ProjectBase and the items in DirtyObjects.
    /// </summary>
    public void OnApplicationQuit() {
        SaveAll();
    }


    public void Awake() {
        // Frees unused assets whenever the platform reports low memory.
        Application.lowMemory += () => {
            Resources.UnloadUnusedAssets();
        };
        Application.logMessageReceived += Application_logMessageReceived;
        // Restores the slider from the saved scale. SetUIScale applies the saved scale to the
        // canvas when it is called.
        ScaleSlider.value = (float)SaveData.Scale;
        Singleton<ProjectManager>.Instance.InstantiatePaletteColors();
    }

    /// <summary>
    /// Turns errors and exceptions logged anywhere into a dialog. The SimpleException prefix is
    /// removed so only the message shows. error.txt in the working directory is overwritten each
    /// time, so it holds only the latest error and its stack trace.
    /// </summary>
    private void Application_logMessageReceived(string condition, string stackTrace, LogType type) {
        if (type == LogType.Exception || type == LogType.Error) {
            condition = condition.Replace("SimpleException: ", "");
            File.WriteAllText("error.txt", condition + Environment.NewLine + stackTrace);
            Singleton<OverlayManager>.Instance.Confirm("ERROR", condition, () => { });
        }
    }

    /// <summary>
    /// Runs every frame: F5 starts a compile through ProjectManager, then the dirty timers count
    /// down.
    /// </summary>
    public void Update() {
        if (Input.GetKeyDown(KeyCode.F5)) {
            Singleton<ProjectManager>.Instance.ShortcutCompile();
        }
        // Walks backwards so the loop stays valid if Save removes the item from DirtyObjects. An
        // item whose delay is already negative and stays in the list is saved again on every
        // frame.
        for (int i = DirtyObjects.Count - 1; i >= 0; i--) {
            var item = DirtyObjects[i];
            item.DirtyDelay -= Time.deltaTime;
            if (item.DirtyDelay < 0) {
                item.Save();
            }
        }

    }

    /// <summary>
    /// On resume, everything is reloaded from disk, so files changed outside the editor take
    /// effect. On pause, the UI selection is cleared before saving everything.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus) {
        if (!pauseStatus) {
            RefreshData();
        } else {
            EventSystem.current.SetSelectedGameObject(null);
            SaveAll();
        }
    }

    public void OnApplicationFocus(bool focus) {
        // Focus loss is treated as a pause and focus gain as a resume, so switching windows saves
        // the project and switching back reloads it.
        OnApplicationPause(!focus);
    }

    /// <summary>
    /// Unlike GetMatchingReferences, this only searches codeblocks and actors and stops at the
    /// first hit.
    /// </summary>
    public static bool ReferencesMatch(string name) {
        foreach (var codeBlockContainer in Instance.CodeBlockDictionary.Values) {
            if (codeBlockContainer.MatchWord(name) > 0)
                return true;
        }
        foreach (var actor in Instance.ActorDictionary.Values) {
            if (actor.MatchWord(name) > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Shows the references to name in a lookup popup and opens whichever one the user picks. The
    /// value "project" opens the project manager. Other values are tried against the dictionaries
    /// in a fixed order, and the first that holds the key wins, so an ID shared by an actor and a
    /// block opens the actor.
    /// </summary>
    public static void ReferencesPopUp(string name, int tileId = 0) {
        var references = GetMatchingReferences(name, tileId);
        Singleton<LookupManager>.Instance.PopUp(references, "", result => {
            if (string.IsNullOrWhiteSpace(result))
                return;
            if (result == "project") {
                Singleton<ProjectManager>.Instance.Open();
                return;
            }
            if (Instance.ActorDictionary.ContainsKey(result)) {
                Instance.ActorDictionary[result].Select();
                return;
            }
            if (Instance.AnimationStripDictionary.ContainsKey(result)) {
                Instance.AnimationStripDictionary[result].Select();
                return;
            }
            if (Instance.BlockDictionary.ContainsKey(result)) {
                Instance.BlockDictionary[result].Select();
                return;
            }
            if (Instance.CodeBlockDictionary.ContainsKey(result)) {
                // Codeblocks are passed the searched name in Select; the other containers are
                // selected without it.
                Instance.CodeBlockDictionary[result].Select(name);
                return;
            }
            if (Instance.MapDictionary.ContainsKey(result)) {
                Instance.MapDictionary[result].Select();
                return;
            }
            if (Instance.PanelDictionary.ContainsKey(result)) {
                Instance.PanelDictionary[result].Select();
                return;
            }
            if (Instance.SoundDictionary.ContainsKey(result)) {
                Instance.SoundDictionary[result].Select();
            }
        }, "Matches for " + name, true);
    }

    /// <summary>
    /// Collects one entry per container whose MatchWord count is positive, labelled with its type,
    /// ID and count; the value is the container ID used by ReferencesPopUp. With a positive tileId,
    /// every enabled map cell equal to it also adds an entry, so a tile placed 40 times gives 40
    /// entries.
    /// </summary>
    public static List<KeyValuePair<string, string>> GetMatchingReferences(string name, int tileId) {
        var result = new List<KeyValuePair<string, string>>();
        var projectMatches = Instance.ProjectBase.MatchWord(name);
        if (projectMatches > 0) {
            result.Add(new KeyValuePair<string, string>("Project (" + projectMatches + " refs)", "project"));
        }
        foreach (var actor in Instance.ActorDictionary.Values) {
            var matches = actor.MatchWord(name);
            if (matches > 0) {
                result.Add(new KeyValuePair<string, string>("Actor: " + actor.ID + " (" + matches + " refs)", actor.ID));
            }
        }
        foreach (var animationStrip in Instance.AnimationStripDictionary.Values) {
            var matches = animationStrip.MatchWord(name);
            if (matches > 0) {
                result.Add(new KeyValuePair<string, string>("Animation: " + animationStrip.ID + " (" + matches + " refs)", animationStrip.ID));
            }
        }
        foreach (var block in Instance.BlockDictionary.Values) {
            var matches = block.MatchWord(name);
            if (matches > 0) {
                result.Add(new KeyValuePair<string, string>("Block: " + block.ID + " (" + matches + " refs)", block.ID));
            }
        }
        foreach (var codeBlockContainer in Instance.CodeBlockDictionary.Values) {
            var matches = codeBlockContainer.MatchWord(name);
            if (matches > 0) {
                result.Add(new KeyValuePair<string, string>("Codeblock: " + codeBlockContainer.ID + " (" + matches + " refs)", codeBlockContainer.ID));
            }
        }
        foreach (var panel in Instance.PanelDictionary.Values) {
            var matches = panel.MatchWord(name);
            if (matches > 0) {
                result.Add(new KeyValuePair<string, string>("Panel: " + panel.ID + " (" + matches + " refs)", panel.ID));
            }
        }
        foreach (var sound in Instance.SoundDictionary.Values) {
            var matches = sound.MatchWord(name);
            if (matches > 0) {
                result.Add(new KeyValuePair<string, string>("Sound: " + sound.ID + " (" + matches + " refs)", sound.ID));
            }
        }
        foreach (var map in Instance.MapDictionary.Values) {
            var matches = map.MatchWord(name);
            if (matches > 0) {
                result.Add(new KeyValuePair<string, string>("Map: " + map.ID + " (" + matches + " refs)", map.ID));
            }
            if (tileId > 0) {
                // Only enabled layers are searched. Cells are read as Tiles[x, y] over the map's
                // width and height.
                foreach (var layer in map.Data.layers.Where(p => p.IsEnabled())) {
                    var tiles = layer.data.Tiles;
                    for (var x = 0; x < map.Data.width; x++)
                        for (var y = 0; y < map.Data.height; y++)
                            if (tiles[x, y] == tileId)
                                result.Add(new KeyValuePair<string, string>(string.Format("Map: {0} at {1}x{2}", map.ID, x, y), map.ID));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Rebuilds every asset dictionary from the files on disk. Pending edits are saved first so the
    /// reload cannot overwrite them, and caches are cleared so stale textures and palettes are not
    /// reused. Target platforms must be resolved before the sound and music steps, because those
    /// depend on Compiler. Does nothing before a project has been loaded.
    /// </summary>
    public void RefreshData() {
        if (!ProjectLoaded)
            return;
        SaveAll();
        Functions.TextureCache.Clear();
        PaletteEntry.Palette = null;
        // PlatformData is loaded before the project container is created, and target platform
        // files are loaded before the platform is resolved.
        Functions.LoadEntities<PlatformDataContainer, Assets.Scripts.Entities.PlatformData>("*.platformdata", PlatformDataDictionary, false);
        ProjectBase = new ProjectContainer {FilePath = SaveData.ProjectFile};
        Functions.LoadEntities<TargetPlatformContainer, Scorpion.Entities.TargetPlatform>("*.targetplatform", TargetPlatformDictionary, false);
        Functions.AppendEntities<TargetPlatformContainer, Scorpion.Entities.TargetPlatform>("*.targetplatform", TargetPlatformDictionary);
        try {
            // While the chosen platform has no compiler, it switches to the first platform whose
            // Parent is the current one, stepping down the tree until a concrete platform is
            // reached. Any exception on the way, such as when no child exists, is reported as a
            // SimpleException.
            while (ProjectBase.TargetPlatformContainer.Compiler == Compilers.none) {
                ProjectBase.SetTargetPlatform(TargetPlatformDictionary.FirstOrDefault(p => p.Value.Parent == ProjectBase.TargetPlatformContainer).Key);
            }
        } catch (Exception) {
            throw new SimpleException("Error with setting target platform");
        }

        // Animation strips are cleared and rebuilt by hand, because they come from two sources:
        // the json projects below and the .animstrip files after them.
        AnimationStripDictionary.Clear();
        // The list starts with a null entry, which is passed to FindFiles as the folder before
        // each subfolder of PlatformAssetsPath.
        var assetFolders = new List<string> { null };
        foreach (var folder in Directory.GetDirectories(SaveData.PlatformAssetsPath)) {
            assetFolders.Add(folder);
        }
        foreach (var folder in assetFolders) {
            foreach (var file in Functions.FindFiles("*.json", folder)) {
                try {
                    var baseName = Path.GetFileNameWithoutExtension(file).TrimToLowerInvariant();
                    var retroAnimatorProject = new RetroAnimatorProjectContainer {FilePath = file};
                    foreach (var animationName in retroAnimatorProject.Data.Animations.Keys) {
                        // Each animation in a json project gets the ID filename_animation,
                        // lower-cased on the file part; "Hero.json" with animation "run" gives
                        // "hero_run".
                        var id = baseName + "_" + animationName;
                        AnimationStripDictionary.Add(id, new RetroAnimatorStripContainer(id, retroAnimatorProject.Data.Animations[animationName], retroAnimatorProject, Path.GetDirectoryName(file) + "/", false));
                    }
                } catch {
                }
            }
        }

        var animationStrips = new SortedDictionary<string, AnimationStripContainer>();
        Functions.LoadEntities<AnimationStripContainer, AnimationStrip>("*.animstrip", animationStrips, true);
        // Assigned through the indexer, so an .animstrip with the same ID as a json animation
        // replaces it.
        foreach (var key in animationStrips.Keys) {
            AnimationStripDictionary[key] = animationStrips[key];
        }

        Functions.LoadEntities<ActorContainer, Scorpion.Entities.Actor>("*.actor", ActorDictionary, true);
        Functions.LoadEntities<BlockContainer, Scorpion.Entities.Block>("*.block", BlockDictionary, true);
        Functions.LoadEntities<AssetBundleContainer, Assets.Scripts.Entities.AssetBundle>("*.assetbundle", AssetBundleDictionary, true);
        Functions.LoadEntities<CodeBlockContainer, CodeBlock>("*.codeblock", CodeBlockDictionary, true);
        Functions.AppendEntities<CodeBlockContainer, CodeBlock>("*.codeblock", CodeBlockDictionary);
        Functions.LoadEntities<PanelContainer, Scorpion.Entities.Panel>("*.panel", PanelDictionary, true);
        Functions.LoadEntities<MapContainer, Scorpion.XML.Map>("*.tmx", MapDictionary, true);
        Functions.LoadEntities<TilesetContainer, Scorpion.XML.TileSet>("*.tileset.tsx", TilesetDictionary, true);
        Functions.LoadEntities<FontContainer, byte[]>("*.font.png", FontDictionary, true);
        Functions.LoadEntities<NumberFontContainer, byte[]>("*.numberfont.png", NumberFontDictionary, true);
        Functions.LoadEntities<Anim5Container, byte[]>("*.anim5", Anim5Dictionary, true);

        // Sounds from four formats share one dictionary and are merged in order mp3, ogg, wav,
        // 8svx. A later format replaces an earlier one with the same ID; "jump.mp3" and "jump.wav"
        // leave the wav.
        SoundDictionary.Clear();
        MusicDictionary.Clear();
        var mp3Sounds = new SortedDictionary<string, SoundContainerMP3>();
        Functions.LoadEntities<SoundContainerMP3, byte[]>("*.mp3", mp3Sounds, true);
        foreach (var sound in mp3Sounds) {
            SoundDictionary[sound.Key] = sound.Value;
        }
        var oggSounds = new SortedDictionary<string, SoundContainerOgg>();
        Functions.LoadEntities<SoundContainerOgg, byte[]>("*.ogg", oggSounds, true);
        foreach (var sound in oggSounds) {
            SoundDictionary[sound.Key] = sound.Value;
        }
        var wavSounds = new SortedDictionary<string, SoundContainerWAV>();
        Functions.LoadEntities<SoundContainerWAV, byte[]>("*.wav", wavSounds, true);
        foreach (var sound in wavSounds) {
            SoundDictionary[sound.Key] = sound.Value;
        }
        var svxSounds = new SortedDictionary<string, SoundContainer8SVX>();
        Functions.LoadEntities<SoundContainer8SVX, byte[]>("*.8svx", svxSounds, true);
        foreach (var sound in svxSounds) {
            SoundDictionary[sound.Key] = sound.Value;
        }

        // Music is loaded only for the formats the chosen compiler uses. For megadrive with XGM,
        // .xgm and .vgm files are first converted to .xgc, and only the .xgc files are loaded.
        switch (Compiler) {
            case Compilers.amiga:
                var modMusic = new SortedDictionary<string, MusicModContainer>();
                Functions.LoadEntities<MusicModContainer, byte[]>("*.mod", modMusic, true);
                foreach (var music in modMusic) {
                    MusicDictionary[music.Key] = music.Value;
                }
                break;
            case Compilers.megadrive:
                switch (ProjectBase.Data.MDSoundDriver) {
                    case MDSoundDrivers.MDSDRV:
                        Functions.LoadEntities<MMLContainer, byte[]>("*.mml", MMLDictionary, true);
                        break;
                    case MDSoundDrivers.XGM:
                        var vgmMusic = new SortedDictionary<string, MusicVGMContainer>();
                        XGCConvert("*.xgm");
                        XGCConvert("*.vgm");
                        Functions.LoadEntities<MusicVGMContainer, byte[]>("*.xgc", vgmMusic, true);
                        foreach (var music in vgmMusic) {
                            MusicDictionary[music.Key] = music.Value;
                        }
                        break;
                }
                break;
        }
        if (OnRefresh != null) {
            OnRefresh.Invoke();
        }
    }

    /// <summary>
    /// Searches the project folder and all its subfolders for files matching the pattern. Each is
    /// converted to an .xgc file with the same path and base name, running the bundled converter
    /// only when FileNeedsReplacing says the output is missing or older. An .xgm and a .vgm with
    /// the same base name write the same .xgc.
    /// </summary>
    private static void XGCConvert(string ext) {
        foreach (var file in Directory.GetFiles(SaveData.ProjectPath, ext, SearchOption.AllDirectories)) {
            var xgcFile = Path.ChangeExtension(file, ".xgc");
            if (FileNeedsReplacing(file, xgcFile)) {
                Functions.ConvertFile("plugins/xgm/xgmtool.exe", "\"" + file + "\"  \"" + xgcFile + "\"", null);
            }
        }
    }

    /// <summary>
    /// True when the target is missing or the source was written more recently; equal timestamps do
    /// not trigger a rebuild.
    /// </summary>
    private static bool FileNeedsReplacing(string fromFile, string toFile) {
        return !File.Exists(toFile) || File.GetLastWriteTime(fromFile) > File.GetLastWriteTime(toFile);
    }

    /// <summary>
    /// Shows the main window once a project has loaded and gives the project manager button focus.
    /// </summary>
    private void FinishedLoading() {
        MainWindow.gameObject.SetActive(true);
        ProjectManagerButton.Select();
        Singleton<ProjectManager>.Instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// The project file is saved only if dirty. Every queued item is saved from a copy of the list,
    /// so Save can change DirtyObjects during the loop.
    /// </summary>
    internal void SaveAll() {
        if (ProjectBase != null) {
            ProjectBase.SaveIfDirty();
        }
        foreach (var item in DirtyObjects.ToArray()) {
            item.Save();
        }
    }

    /// <summary>
    /// Every asset dictionary is sorted and keyed by ID, so lists built from them come out
    /// alphabetically. RefreshData replaces their contents on every reload.
    /// </summary>
    public SortedDictionary<string, IAnimationStripContainer> AnimationStripDictionary = new SortedDictionary<string, IAnimationStripContainer>();
    public SortedDictionary<string, ActorContainer> ActorDictionary = new SortedDictionary<string, ActorContainer>();
    public SortedDictionary<string, BlockContainer> BlockDictionary = new SortedDictionary<string, BlockContainer>();
    public SortedDictionary<string, CodeBlockContainer> CodeBlockDictionary = new SortedDictionary<string, CodeBlockContainer>();
    public SortedDictionary<string, PanelContainer> PanelDictionary = new SortedDictionary<string, PanelContainer>();
    public SortedDictionary<string, MapContainer> MapDictionary = new SortedDictionary<string, MapContainer>();
    public SortedDictionary<string, TilesetContainer> TilesetDictionary = new SortedDictionary<string, TilesetContainer>();
    public SortedDictionary<string, AssetBundleContainer> AssetBundleDictionary = new SortedDictionary<string, AssetBundleContainer>();
    public SortedDictionary<string, FontContainer> FontDictionary = new SortedDictionary<string, FontContainer>();
    public SortedDictionary<string, NumberFontContainer> NumberFontDictionary = new SortedDictionary<string, NumberFontContainer>();
    public SortedDictionary<string, Anim5Container> Anim5Dictionary = new SortedDictionary<string, Anim5Container>();
    public SortedDictionary<string, ISoundContainer> SoundDictionary = new SortedDictionary<string, ISoundContainer>();
    public SortedDictionary<string, MMLContainer> MMLDictionary = new SortedDictionary<string, MMLContainer>();
    public SortedDictionary<string, IMusicContainer> MusicDictionary = new SortedDictionary<string, IMusicContainer>();
    public SortedDictionary<string, TargetPlatformContainer> TargetPlatformDictionary = new SortedDictionary<string, TargetPlatformContainer>();
    public SortedDictionary<string, PlatformDataContainer> PlatformDataDictionary = new SortedDictionary<string, PlatformDataContainer>();

    public int MajorVersion = 2024;
    public int MinorVersion = 1;
    public bool IsExperimental = true;

    /// <summary>
    /// The order here is the order of the amigamodels dropdown. Each entry is also a key of
    /// WinUAEMap below.
    /// </summary>
    public static List<string> AmigaModels = new List<string> { "A500", "A500+", "A600", "A1000", "A1200", "A3000", "A4000/040", "CD32" };
    public static Dictionary<string, string> WinUAEMap = new Dictionary<string, string> {
            {"A500", "A500,0"},
            {"A500+", "A500+,0"},
            {"A600", "A600,0"},
            {"A1000", "A1000,0"},
            {"A1200", "A1200,0"},
            {"A3000", "A3000,1"},
            {"A4000/040", "A4000,1"},
            {"CD32", "CD32,0"},
    };

    /// <summary>
    /// Runs the startup work once per process: fixes the frame rate, turns off vsync, picks the
    /// lowest quality level, then opens a project named on the command line or saved from the last
    /// session.
    /// </summary>
    public void OnEnable() {
        Startup.gameObject.SetActive(true);
        if (FirstStartup) {
            FirstStartup = false;
            Application.targetFrameRate = 30;
            QualitySettings.vSyncCount = 0;
            QualitySettings.SetQualityLevel(0, true);
            // Any argument ending in .sproject, in any case, becomes the project file; if several
            // match, the last one wins.
            foreach (var arg in Environment.GetCommandLineArgs()) {
                if (arg.ToLowerInvariant().EndsWith(".sproject")) {
                    SaveData.ProjectFile = arg;
                }
            }
            // A remembered path whose file no longer exists is ignored, leaving the startup screen
            // shown.
            if (!string.IsNullOrWhiteSpace(SaveData.ProjectFile) && File.Exists(SaveData.ProjectFile)) {
                Load(SaveData.ProjectFile);
            }
        }
    }
    public void NewScorpionProject() {
        {
            // A cancelled dialog returns a blank path, which ends the callback before anything is
            // written.
            SFB.StandaloneFileBrowser.SaveFilePanelAsync("Save Scorpion Project", SaveData.SafeProjectPath, "project", "sproject", path => {
                if (string.IsNullOrWhiteSpace(path))
                    return;
                ConfigureNewProject(path);
                Load(path);
            });
        }
    }

    /// <summary>
    /// Fills the folder of the chosen project file with a starter set: a default icon (kept if one
    /// exists), the bundled font and number font, an empty startup codeblock and a new project
    /// file. The font files and codeblock are overwritten if present.
    /// </summary>
    private void ConfigureNewProject(string path) {
        if (string.IsNullOrWhiteSpace(path))
            return;
        string data_folder = Path.GetDirectoryName(path);

        // SetDefaultIcon joins its folder argument directly to the file name, so the trailing
        // slash is added here.
        SetDefaultIcon(data_folder + "/");

        File.WriteAllBytes(data_folder + "/defaultfont.font.png", Singleton<ResourceManager>.Instance.defaultFont.bytes);
        File.WriteAllBytes(data_folder + "/defaultnumberfont.numberfont.png", Singleton<ResourceManager>.Instance.defaultNumberFont.bytes);
        File.WriteAllText(data_folder + "/startup.codeblock", Functions.ToJSON(new CodeBlock()));
        File.WriteAllText(path, Functions.ToJSON(Project.Create()));
    }

    internal static void SetDefaultIcon(string folder) {
        if (!File.Exists(folder + "defaulticon.info")) {
            File.WriteAllBytes(folder + "defaulticon.info", Singleton<ResourceManager>.Instance.defaultIcon.bytes);
        }
    }

    /// <summary>
    /// Shows the limits of the importer, then asks for one .p8 file and a destination project file
    /// before starting the import coroutine. The cartridge's folder is remembered for the next open
    /// dialog.
    /// </summary>
    public void ImportPico8Project() {
        var sb = new StringBuilder();
        sb.AppendLine("The PICO-8 importer imports labels, maps and graphics. Lua is only imported as codeblock comments and would need to be translated manually.");
        sb.AppendLine();
        sb.AppendLine("SFX and Music are not supported at all. All sprites with properties are assumed to be solid tiles.");
        sb.AppendLine();
        sb.AppendLine("Not all PICO-8 cartridges would be able to be perfectly converted to Scorpion, due to 3D and other special features PICO-8 has that aren't supported in Scorpion. However, simple platformers and shooters should be possible.");
        sb.AppendLine();
        sb.AppendLine("Only P8 files are supported. P8.PNG files are not supported at all and need to be manually converted back into P8.");
        sb.AppendLine();

        Singleton<OverlayManager>.Instance.Confirm("Warning", sb.ToString(), () => {
            SFB.StandaloneFileBrowser.OpenFilePanelAsync("Open PICO-8 cartridge", SaveData.Pico8Path, "p8", false, paths => {
                // Anything but exactly one selected file, including a cancelled dialog, stops the
                // import.
                if (paths.Length != 1)
                    return;
                SaveData.Pico8Path = Path.GetDirectoryName(paths[0]);
                SFB.StandaloneFileBrowser.SaveFilePanelAsync("Save Scorpion Project", SaveData.SafeProjectPath, "project", "sproject", path => {
                    if (string.IsNullOrWhiteSpace(path))
                        return;
                    StartCoroutine(Pico8Coroutine(path, paths[0]));
                });
            });
        }, true, true, null);
    }

    /// <summary>
    /// Same confirm, open and save sequence as the PICO-8 importer, but for a .pro file; the chosen
    /// path is carried to the coroutine in bbPath.
    /// </summary>
    public void ImportBackboneProject() {
        var sb = new StringBuilder();
        sb.AppendLine("The backbone importer does not function perfectly, nor will it ever do. Given the considerable differences between the two engines, a lot of manual tweaks will still be required to make a polished game.");
        sb.AppendLine();
        sb.AppendLine("Your project must be in a subfolder of a folder called BB. It's assumed that the BB folder is where your BB: assign was");
        sb.AppendLine();
        sb.AppendLine("It is not guaranteed to work. This may fail at the import stage, or it may fail when attempting to compile");
        sb.AppendLine();
        sb.AppendLine("Given that there are various versions of Backbone, games made in some versions may import better than those made in others. Various features from Backbone are not (yet) supported in Scorpion, such as 32x32 tiles, custom controls and copperlist gradients");
        Singleton<OverlayManager>.Instance.Confirm("Warning", sb.ToString(), () => {
            SFB.StandaloneFileBrowser.OpenFilePanelAsync("Input Backbone Project Path", SaveData.BackbonePath, "pro", false, paths => {
                if (paths.Length != 1)
                    return;
                var bbPath = paths[0];
                SFB.StandaloneFileBrowser.SaveFilePanelAsync("Save Scorpion Project", SaveData.SafeProjectPath, "project", "sproject", path => {
                    if (string.IsNullOrWhiteSpace(path))
                        return;
                    StartCoroutine(BackboneCoroutine(path, bbPath));
                });
            });
        }, true, true, null);
    }

    /// <summary>
    /// Shows a wait dialog, waits one second, then creates the project, imports into it and sets
    /// the platform GFX mode to BP4. Load runs again after the import so the dictionaries pick up
    /// the files it wrote. On failure the error is shown, the partial project is loaded and the
    /// coroutine stops before the success message.
    /// </summary>
    public System.Collections.IEnumerator Pico8Coroutine(string path, string picoPath) {
        Singleton<OverlayManager>.Instance.Confirm("Importing PICO-8", "Please wait...", () => { }, false, false, null);
        yield return new WaitForSeconds(1);
        try {
            ConfigureNewProject(path);
            Load(path);
            // The importer returns warnings, which are kept for ProcessWarnings to show after the
            // success message.
            _warnings = Assets.Scripts.Import.Pico8.FromPico8(Path.GetDirectoryName(path), picoPath);
            ProjectManager.ProjectContainer.PlatformData.Data.GFXMode = GraphicModes.BP4;
            ProjectManager.ProjectContainer.PlatformData.IsDirty = true;
            ProjectManager.ProjectContainer.Save();
        } catch (Exception e) {
            Singleton<OverlayManager>.Instance.Confirm("Error Importing", e.ToString(), () => { });
            Load(path);
            yield break;
        }
        Singleton<OverlayManager>.Instance.Confirm("Success!", "Imported PICO-8 cartridge.", () => { });
        Load(path);
        Singleton<ProjectManager>.Instance.RefreshUI();
        ProcessWarnings();
    }

    /// <summary>
    /// Same flow as Pico8Coroutine for a Backbone project, but without the GFX mode change.
    /// </summary>
    public System.Collections.IEnumerator BackboneCoroutine(string path, string bbPath) {
        Singleton<OverlayManager>.Instance.Confirm("Importing Backbone", "Please wait...", () => { }, false, false, null);
        yield return new WaitForSeconds(1);
        try {
            ConfigureNewProject(path);
            Load(path);
            _warnings = Scorpion.Import.Backbone.FromBackbone(bbPath);
        } catch (Exception e) {
            Singleton<OverlayManager>.Instance.Confirm("Error Importing", e.ToString(), () => { });
            Load(path);
            yield break;
        }
        Singleton<OverlayManager>.Instance.Confirm("Success!", "Imported backbone project.", () => { });
        Load(path);
        Singleton<ProjectManager>.Instance.RefreshUI();
        ProcessWarnings();
    }

    /// <summary>
    /// Shows the stored warnings one at a time: each dialog removes the first entry and uses this
    /// method as its close callback, so closing one shows the next until the list is empty.
    /// </summary>
    private void ProcessWarnings() {
        if (_warnings == null || _warnings.Count == 0)
            return;
        var warning = _warnings[0];
        _warnings.RemoveAt(0);
        Singleton<OverlayManager>.Instance.Confirm("WARNING", warning, ProcessWarnings);
    }

    /// <summary>
    /// Opens the project only when exactly one file was chosen.
    /// </summary>
    public void OpenScorpionProject() {
        {
            SFB.StandaloneFileBrowser.OpenFilePanelAsync("Open Scorpion Project", SaveData.SafeProjectPath, "sproject", false, paths => {
                if (paths.Length != 1)
                    return;
                Load(paths[0]);
            });
        }
    }

    /// <summary>
    /// Filled by the importer coroutines and emptied by ProcessWarnings.
    /// </summary>
    private List<String> _warnings;

    /// <summary>
    /// Opens the project at path. The Tiled project file is written only if missing, so a user's
    /// edits to it are kept. ProjectLoaded must be set before RefreshData, which does nothing until
    /// it is. Tileset generation runs after the reload because it reads the fresh actor and block
    /// dictionaries.
    /// </summary>
    private void Load(string path) {
        SaveData.ProjectFile = path;
        if (!File.Exists(SaveData.TiledProjectPath)) {
            File.WriteAllBytes(SaveData.TiledProjectPath, Singleton<ResourceManager>.Instance.tiledProject.bytes);
        }
        ProjectLoaded = true;
        RefreshData();
        FinishedLoading();
        GenerateTilesets();
        // Maps flagged as needing panel conversion get a warning first; the conversion runs only
        // from the dialog's confirm callback.
        if (MapDictionary.Values.Any(p => p.NeedsPanelConversion)) {
            Singleton<OverlayManager>.Instance.Confirm("WARNING", "Amiga level maps need to be updated to the new format where copper skies+parallax are in separate panels. Please make sure to take a copy of the project before going any further.\n\nClose the application if you haven't made the backup yet.", () => {
                // Each flagged map gets its own panel. It defaults to AmigaCopperSky named
                // key_sky; if a sprite parallax image is set, it instead becomes
                // AmigaSpriteParallax named key_plx and takes over that image and the slices.
                // Example: map "level1" with no parallax image writes "level1_sky.panel".
                foreach (var level in MapDictionary.Where(p => p.Value.NeedsPanelConversion)) {
                    var panelData = new Scorpion.Entities.Panel();
                    var baseFileName = level.Key + "_sky";
                    panelData.PanelSlot = PanelSlot.AmigaCopperSky;
                    if (!Functions.IsNullOrWhiteSpace(level.Value.SpriteParallaxPath)) {
                        panelData.PanelSlot = PanelSlot.AmigaSpriteParallax;
                        panelData.PanelImagePath = level.Value.SpriteParallaxPath;
                        level.Value.SpriteParallaxPath = null;
                        baseFileName = level.Key + "_plx";
                        foreach (var parallaxSlice in level.Value.ParallaxSlices) {
                            panelData.PanelSlices.Add(new Assets.Scripts.Entities.PanelSlice(panelData, parallaxSlice));
                        }
                    } else {
                        // With no parallax image, the panel uses the map's rainbow image, stored
                        // relative to the map folder. If that file is missing, a 16 by 256 solid
                        // black PNG is created as a placeholder.
                        if (File.Exists(level.Value.RainbowImagePath))
                            panelData.PanelImagePath = Functions.GetRelativePath(level.Value.FolderPath, level.Value.RainbowImagePath);
                        else {
                            panelData.PanelImagePath = baseFileName + ".blank.png";
                            var bitmap = new System.Drawing.Bitmap(16, 256);
                            for (int x = 0; x < 16; x++)
                                for (int y = 0; y < 256; y++)
                                    bitmap.SetPixel(x, y, System.Drawing.Color.Black);
                            bitmap.Save(level.Value.FolderPath + panelData.PanelImagePath);
                        }
                    }
                    // An existing copper image is moved, not copied, to baseFileName.copper.png,
                    // and the copper settings go with it.
                    if (level.Value.CopperPathExists()) {
                        File.Move(level.Value.CopperPath(), level.Value.FolderPath + baseFileName + ".copper.png");
                        panelData.FirstCopper = level.Value.FirstCopper;
                        panelData.Copper24 = level.Value.Copper24;
                    }
                    // Written as indented UTF-8 JSON beside the map, after which the map is told
                    // the base name of its new panel.
                    File.WriteAllBytes(level.Value.FolderPath + baseFileName + ".panel", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(panelData, Formatting.Indented)));
                    level.Value.FinishedConversion(baseFileName);
                }
                // Reloads so the new panels and updated maps are read back into the dictionaries.
                RefreshData();
            });
        }
    }


    /// <summary>
    /// Returns the ID of the first map, in sorted key order, whose enabled layers contain the tile,
    /// or null. IDs are shifted before the search: tile 3 is searched as 4, or as 260 when isBlock
    /// is set. An input of -1 always returns null.
    /// </summary>
    internal string LevelsContainsTileID(int tileID, bool isBlock) {
        if (tileID == -1)
            return null;
        // Add one to our tile id to resolve it being set to 0/-1/null.
        tileID++;
        if (isBlock)
            tileID += 256;
        foreach (var key in MapDictionary.Keys) {
            var level = MapDictionary[key];
            foreach (var layer in level.Data.layers.Where(p => p.IsEnabled())) {
                var tiles = layer.data.Tiles;
                for (var x = 0; x < level.Data.width; x++)
                    for (var y = 0; y < level.Data.height; y++)
                        if (tiles[x, y] == tileID)
                            return key;
            }
        }
        return null;
    }

    /// <summary>
    /// Maps a source ID, matched ignoring case, to pairs of display text and stored value. An
    /// unknown ID returns an empty list. Lists built from project data reflect the last
    /// RefreshData.
    /// </summary>
    public List<KeyValuePair<string, string>> GetDropdownValues(string sourceID) {
        List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
        switch (sourceID.ToLowerInvariant()) {
            case "winuaeconfigurations":
                // Only .uae files directly in the project folder are listed, not those in
                // subfolders.
                foreach (var path in Directory.GetFiles(SaveData.ProjectPath, "*.uae")) {
                    var relativePath = Functions.GetRelativePath(SaveData.ProjectPath, path);
                    result.Add(new KeyValuePair<string, string>(relativePath, relativePath));
                }
                break;
            case "actorlayers":
                AddEnum<ActorLayers>(result);
                break;
            case "mdplanes":
                AddEnum<MegaDrivePlaneModes>(result);
                break;
            case "tilemodesmd":
                AddEnum<TileModesMD>(result);
                break;
            case "eventtypes":
                AddEnum<FrameEventType>(result);
                break;
            case "easetypes":
                AddEnum<EaseType>(result);
                break;
            case "beziertypes":
                AddEnum<BezierType>(result);
                break;
            case "variableexpansions":
                AddEnum<ExpansionModes>(result);
                break;
            case "actortags":
                AddActorTags(result);
                break;
            case "allplatforms":
                foreach (var platform in TargetPlatformDictionary) {
                    result.Add(new KeyValuePair<string, string>(platform.Value.Data.Description, platform.Key));
                }
                break;
            // Two passes put platforms the project already has (per HasPlatform) first in bold and
            // the rest after in italics. Abstract platforms with Compilers.none are left out of
            // both.
            case "targetplatforms":
                foreach (var platform in TargetPlatformDictionary) {
                    if (platform.Value.Data.Compiler != Compilers.none && HasPlatform(platform.Key)) {
                        result.Add(new KeyValuePair<string, string>("<b>" + platform.Value.Data.Description + "</b>", platform.Key));
                    }
                }
                foreach (var platform in TargetPlatformDictionary) {
                    if (platform.Value.Data.Compiler != Compilers.none && !HasPlatform(platform.Key)) {
                        result.Add(new KeyValuePair<string, string>("<i>" + platform.Value.Data.Description + "</i>", platform.Key));
                    }
                }
                break;
            case "blockcollisionoverrides":
                AddEnum<BlockCollisionOverRide>(result);
                break;
            case "blocksolidtypes":
                AddEnum<BlockSolidType>(result);
                break;
            case "mdsounddrivers":
                AddEnum<MDSoundDrivers>(result);
                break;
            case "marsrendermodes":
                AddEnum<MarsRenderModes>(result);
                break;
            case "crunchmodes":
                AddEnum<CrunchMode>(result);
                break;
            case "players":
                AddEnum<Players>(result);
                break;
            case "slicemodes":
                AddEnum<MD_SliceModes>(result);
                break;
            case "paneltypes":
                AddEnum<PanelSlot>(result);
                break;
            case "panelprinttypes":
                result.Add(new KeyValuePair<string, string>("Print to main middle panel", PanelSlot.Middle.ToString()));
                result.Add(new KeyValuePair<string, string>("Print to top panel", PanelSlot.Top.ToString()));
                result.Add(new KeyValuePair<string, string>("Print to bottom panel", PanelSlot.Bottom.ToString()));
                result.Add(new KeyValuePair<string, string>("Print to parallax panel", PanelSlot.Parallax_MD.ToString()));
                result.Add(new KeyValuePair<string, string>("Print to Mega Drive window (ADVANCED)", PanelSlot.MDWindow.ToString()));
                result.Add(new KeyValuePair<string, string>("Print to Mega Drive plane A (ADVANCED)", PanelSlot.MDPlaneA.ToString()));
                result.Add(new KeyValuePair<string, string>("Print to Mega Drive plane B (ADVANCED)", PanelSlot.MDPlaneB.ToString()));
                result.Add(new KeyValuePair<string, string>("Print to Debug Console (ADVANCED)", PanelSlot.Debug.ToString()));
                break;
            case "amigaparallaxslicetypes":
                AddEnum<AmigaParallaxSliceModes>(result);
                break;
            case "memorysavers":
                AddEnum<MemorySaver>(result);
                break;
            case "maprestrictions":
                AddEnum<MapRestrictions>(result);
                break;
            case "maprestrictionsmd":
                AddEnum<MapRestrictionsMD>(result);
                break;
            case "panelelementtypes":
                AddEnum<PanelElement.PanelElementTypes>(result);
                break;
            case "lookdirs":
                AddEnum<LookDirs>(result);
                break;
            case "lookmovedirs":
                AddEnum<LookMoveDirs>(result);
                break;
            case "rendertypes":
                AddEnum<RenderTypes>(result);
                break;
            case "animationtypes":
                AddEnum<AnimationTypes>(result);
                // Drops the entry whose display text is "na". AddEnum uses an InlineDocument name
                // as display text, so a renamed value is kept.
                result.RemoveAll(p => p.Key == "na");
                break;
            case "rendermodes":
                AddEnum<RenderModes>(result);
                break;
            case "recycletypes":
                AddEnum<RecycleTypes>(result);
                break;
            case "movetypes":
                AddEnum<MoveTypes>(result);
                break;
            case "shootdirtypes":
                AddEnum<ShootDirTypes>(result);
                break;
            case "collisiontypes":
                // Collision choices are the enum values followed by every label from ValidLabels.
                AddEnum<CollisionTypes>(result);
                foreach (var label in ValidLabels) {
                    result.Add(new KeyValuePair<string, string>(label, label));
                }
                break;
            case "pushouts":
                AddEnum<Scorpion.XML.Object.Pushouts>(result);
                break;
            case "actorclasses":
                AddEnum<CodeBlockCommand.ActorClasses>(result);
                break;
            case "classtypes":
                AddEnum<ClassTypes>(result);
                break;
            case "spritetypes":
                AddEnum<AnimationStrip.SpriteTypes>(result);
                break;
            case "blocksandlabels":
                foreach (var block in BlockDictionary.Keys) {
                    result.Add(new KeyValuePair<string, string>(block, block));
                }
                foreach (var label in ValidLabels) {
                    result.Add(new KeyValuePair<string, string>(label, label));
                }
                break;
            case "strings":
                foreach (var item in ValidStrings()) {
                    result.Add(new KeyValuePair<string, string>(item, item));
                }
                break;
            case "setasnew":
                AddEnum<SetAsNewTypes>(result);
                break;
            case "labels":
                foreach (var label in ValidLabels) {
                    result.Add(new KeyValuePair<string, string>(label, label));
                }
                break;
            case "variables":
                foreach (var item in ValidVariables(false, false)) {
                    result.Add(new KeyValuePair<string, string>(item.Value, item.Key));
                }
                break;
            case "actorvariables":
                foreach (var item in ValidVariables(false, false)) {
                    if (item.Key.StartsWith("actor_")) {
                        result.Add(new KeyValuePair<string, string>(item.Value, item.Key));
                    }
                }
                break;
            case "variables+set":
                // The setOnly variant for assignment targets: arrays are included and given the
                // [0] index by default.
                foreach (var item in ValidVariables(true, true, true)) {
                    result.Add(new KeyValuePair<string, string>(item.Value, item.Key));
                }
                break;
            case "variables-dynamic":
                // Same as the previous case but without the synthetic entity variables and
                // vm_registers.
                foreach (var item in ValidVariables(true, true, true, true)) {
                    result.Add(new KeyValuePair<string, string>(item.Value, item.Key));
                }
                break;
            case "variables+true":
                result.Add(new KeyValuePair<string, string>("true", "true"));
                foreach (var item in ValidVariables(false, false)) {
                    result.Add(new KeyValuePair<string, string>(item.Value, item.Key));
                }
                break;
            case "symbols":
                foreach (var item in ValidVariables(false, false)) {
                    // The symbol picker merges variables, all labelled constants and all tags into
                    // one list, each marked by its prefix.
                    result.Add(new KeyValuePair<string, string>("Variable: " + item.Value, item.Key));
                }
                result.AddRange(LabelledConstants);
                AddActorTags(result);
                break;
            case "panels":
                foreach (var panelName in PanelDictionary.Keys) {
                    if (PanelDictionary[panelName].Data.PanelSlot == PanelSlot.Middle) {
                        result.Add(new KeyValuePair<string, string>(panelName, panelName));
                    }
                }
                break;
            case "talkpads":
                foreach (var panelName in PanelDictionary.Keys) {
                    if (PanelDictionary[panelName].HasTalkpad(false)) {
                        result.Add(new KeyValuePair<string, string>(panelName, panelName));
                    }
                }
                break;
            case "panelstop":
                foreach (var panelName in PanelDictionary.Keys) {
                    if (PanelDictionary[panelName].Data.PanelSlot == PanelSlot.Top) {
                        result.Add(new KeyValuePair<string, string>(panelName, panelName));
                    }
                }
                break;
            case "panelsbottom":
                foreach (var panelName in PanelDictionary.Keys) {
                    if (PanelDictionary[panelName].Data.PanelSlot == PanelSlot.Bottom) {
                        result.Add(new KeyValuePair<string, string>(panelName, panelName));
                    }
                }
                break;
            case "panelspecial":
                foreach (var panelName in PanelDictionary.Keys) {
                    if (PanelDictionary[panelName].Data.PanelSlot.IsSpecial()) {
                        result.Add(new KeyValuePair<string, string>(panelName, panelName));
                    }
                }
                break;
            case "panels_amigabackground":
                foreach (var panelName in PanelDictionary.Keys) {
                    if (PanelDictionary[panelName].Data.PanelSlot.IsAmigaBackground()) {
                        result.Add(new KeyValuePair<string, string>(panelName, panelName));
                    }
                }
                break;
            case "panels_mdparallax":
                foreach (var panelName in PanelDictionary.Keys) {
                    if (PanelDictionary[panelName].Data.PanelSlot == PanelSlot.Parallax_MD) {
                        result.Add(new KeyValuePair<string, string>(panelName, panelName));
                    }
                }
                break;
            case "actors":
                foreach (var actorName in ActorDictionary.Keys) {
                    result.Add(new KeyValuePair<string, string>(actorName, actorName));
                }
                break;
            case "animations":
                GetAllAnimations(result);
                break;
            case "animationtriggers":
                result.Add(new KeyValuePair<string, string>("Trigger the Attack Animation", "trigger_attackanimation"));
                result.Add(new KeyValuePair<string, string>("Cancel the Current Animation", "trigger_cancelanimation"));
                GetAllAnimations(result);
                break;
            case "anim5s":
                foreach (var anim5Id in Anim5Dictionary.Keys) {
                    result.Add(new KeyValuePair<string, string>(anim5Id, anim5Id));
                }
                break;
            case "soundtriggers":
                result.Add(new KeyValuePair<string, string>("Trigger the Actor's Attack Sound", "trigger_attacksound"));
                result.Add(new KeyValuePair<string, string>("Trigger the Actor's Jump Sound", "trigger_jumpsound"));
                result.Add(new KeyValuePair<string, string>("Cancel Sound - Channel/Priority 0", "trigger_cancelsound0"));
                result.Add(new KeyValuePair<string, string>("Cancel Sound - Channel/Priority 1", "trigger_cancelsound1"));
                result.Add(new KeyValuePair<string, string>("Cancel Sound - Channel/Priority 2", "trigger_cancelsound2"));
                result.Add(new KeyValuePair<string, string>("Cancel Sound - Channel/Priority 3", "trigger_cancelsound3"));
                // Adds the trigger pseudo-values, then falls through to the sounds case so the
                // real sounds follow them.
                goto case "sounds";
            case "cdmusics":
                foreach (var soundId in SoundDictionary.Keys) {
                    if (SoundDictionary[soundId].MetaData().IsMusic)
                        result.Add(new KeyValuePair<string, string>(soundId, soundId));
                }
                break;
            case "sounds":
                // With MDSDRV on megadrive, sound effects come from MML entries not marked as
                // music; otherwise from the shared sound dictionary, again without music.
                if (Compiler == Compilers.megadrive && ProjectBase.Data.MDSoundDriver == MDSoundDrivers.MDSDRV) {
                    foreach (var mmlId in MMLDictionary.Keys) {
                        if (!MMLDictionary[mmlId].MetaData.IsMusic)
                            result.Add(new KeyValuePair<string, string>(mmlId, mmlId));
                    }
                } else {
                    foreach (var soundId in SoundDictionary.Keys) {
                        if (!SoundDictionary[soundId].MetaData().IsMusic)
                            result.Add(new KeyValuePair<string, string>(soundId, soundId));
                    }
                }
                break;
            case "notes":
                foreach (var codeblock in CodeBlockDictionary.Values) {
                    foreach (var variable in codeblock.Data.GetVariables()) {
                        // Note constants are found by the note_ prefix, ignoring case. Their
                        // comment is used as the display text.
                        if (variable.VariableType == VariableTypes.Constant && variable.Variable.ToLowerInvariant().StartsWith("note_")) {
                            result.Add(new KeyValuePair<string, string>(variable.Comment, variable.Variable));
                        }
                    }
                }
                break;
            case "musics":
                if (Compiler == Compilers.megadrive) {
                    switch (ProjectBase.Data.MDSoundDriver) {
                        case MDSoundDrivers.MDSDRV:
                            foreach (var mmlId in MMLDictionary.Keys) {
                                if (MMLDictionary[mmlId].MetaData.IsMusic)
                                    result.Add(new KeyValuePair<string, string>(mmlId, mmlId));
                            }
                            break;
                        case MDSoundDrivers.XGM:
                            foreach (var musicId in MusicDictionary.Keys) {
                                result.Add(new KeyValuePair<string, string>(musicId, musicId));
                            }
                            break;
                    }
                } else {
                    foreach (var musicId in MusicDictionary.Keys) {
                        result.Add(new KeyValuePair<string, string>(musicId, musicId));
                    }
                }
                break;
            case "assetbundles":
                foreach (var assetBundleId in AssetBundleDictionary.Keys) {
                    result.Add(new KeyValuePair<string, string>(assetBundleId, assetBundleId));
                }
                break;
            case "assetbundles+levels":
                foreach (var assetBundleId in AssetBundleDictionary.Keys) {
                    result.Add(new KeyValuePair<string, string>("Asset Bundle: " + assetBundleId, assetBundleId));
                }
                foreach (var mapId in MapDictionary.Keys) {
                    // Maps with a Parent set are left out, so only top-level maps are offered next
                    // to asset bundles.
                    if (string.IsNullOrWhiteSpace(MapDictionary[mapId].Parent))
                        result.Add(new KeyValuePair<string, string>("Map: " + mapId, mapId));
                }
                break;
            case "backgrounds":
                foreach (var panel in PanelDictionary) {
                    // A panel counts as a background only for amiga (Amiga background slots) and
                    // megadrive (Parallax_MD); other compilers get an empty list.
                    switch (Compiler) {
                        case Compilers.amiga:
                            if (panel.Value.Data.PanelSlot.IsAmigaBackground())
                                result.Add(new KeyValuePair<string, string>(panel.Key, panel.Key));
                            break;
                        case Compilers.megadrive:
                            if (panel.Value.Data.PanelSlot == PanelSlot.Parallax_MD)
                                result.Add(new KeyValuePair<string, string>(panel.Key, panel.Key));
                            break;
                    }
                }
                break;
            case "levels":
                foreach (var level in MapDictionary) {
                    result.Add(new KeyValuePair<string, string>(level.Key, level.Key));
                }
                break;
            case "tilesets":
                foreach (var tileset in TilesetDictionary) {
                    result.Add(new KeyValuePair<string, string>(tileset.Key, tileset.Key));
                }
                break;
            case "blocks":
                // The first option stores "none" and is shown as destroying the block.
                result.Add(new KeyValuePair<string, string>("Destroy block", "none"));
                foreach (var block in BlockDictionary) {
                    result.Add(new KeyValuePair<string, string>(block.Key, block.Key));
                }
                break;
            case "teleports":
                foreach (var teleportID in MapContainer.AllTeleporters) {
                    result.Add(new KeyValuePair<string, string>(teleportID, teleportID));
                }
                break;
            case "keys":
                AddEnum<ProjectCommand.Keys>(result);
                break;
            case "commandcategories":
                AddEnum<CodeBlockCommand.Categories>(result);
                break;
            case "commandtypes":
                // Empty when no command is selected. Otherwise the options depend on the selected
                // command's category.
                if (Singleton<CodeManager>.Instance.SelectedCommand == null)
                    break;
                GetOptionsForCategory(Singleton<CodeManager>.Instance.SelectedCommand.Category, result);
                break;
            case "speedmodes":
                AddEnum<SpeedModes>(result);
                break;
            case "logicspeedmodes":
                AddEnum<LogicSpeedModes>(result);
                break;
            case "comparisons":
                AddEnum<Comparisons>(result);
                break;
            case "comparisonnext":
                AddEnum<ComparisonNext>(result);
                break;
            case "coretypes":
                AddEnum<CoreTypes>(result);
                break;
            case "variabletypes":
                AddEnum<VariableTypes>(result);
                break;
            case "tileproperties":
                AddEnum<TileProperties>(result);
                break;
            case "smoothing":
                AddEnum<Smoothing>(result);
                break;
            case "controlports":
                // Ports 0 to 2 are always listed, with extra labels on amiga. Ports 3 and 4 are
                // added only for amiga and megadrive.
                result.Add(new KeyValuePair<string, string>("Control 0 / None/AI", "0"));
                if (Compiler == Compilers.amiga) {
                    result.Add(new KeyValuePair<string, string>("Control 1 / Default Joy Port 2", "1"));
                    result.Add(new KeyValuePair<string, string>("Control 2 / Mouse Port 1", "2"));
                } else {
                    result.Add(new KeyValuePair<string, string>("Control 1", "1"));
                    result.Add(new KeyValuePair<string, string>("Control 2", "2"));
                }
                if (Compiler == Compilers.amiga) {
                    result.Add(new KeyValuePair<string, string>("Control 3 / Parallel Port", "3"));
                    result.Add(new KeyValuePair<string, string>("Control 4 / Parallel Port", "4"));
                } else if (Compiler == Compilers.megadrive) {
                    result.Add(new KeyValuePair<string, string>("Control 3 / Sega or EA multitap", "3"));
                    result.Add(new KeyValuePair<string, string>("Control 4 / Sega or EA multitap", "4"));
                }
                break;
            case "controlmodes":
                AddEnum<ControlModes>(result);
                break;
            case "fonts":
                foreach (var font in FontDictionary) {
                    result.Add(new KeyValuePair<string, string>(font.Key, font.Key));
                }
                break;
            case "numberfonts":
                foreach (var numberfont in NumberFontDictionary) {
                    result.Add(new KeyValuePair<string, string>(numberfont.Key, numberfont.Key));
                }
                break;
            case "amigamodels":
                foreach (var model in AmigaModels) {
                    result.Add(new KeyValuePair<string, string>(model, model));
                }
                break;
            case "fetchmodes":
                result.Add(new KeyValuePair<string, string>("Fetchmode 0", "0"));
                result.Add(new KeyValuePair<string, string>("Fetchmode 1 (On AGA)", "1"));
                result.Add(new KeyValuePair<string, string>("Fetchmode 3 (On AGA)", "3"));
                break;
            case "widthmodes":
                foreach (var width in ProjectManager.ProjectContainer.PlatformData.Data.WidthOptions()) {
                    result.Add(new KeyValuePair<string, string>(width + " pixels wide", width.ToString()));
                }
                break;
            case "xmodes":
                foreach (var width in ProjectManager.ProjectContainer.PlatformData.Data.XOptions()) {
                    result.Add(new KeyValuePair<string, string>(width + " pixels right", width.ToString()));
                }
                break;
            case "mdregions":
                AddEnum<MDRegions>(result);
                break;
            case "gfxmodes":
                switch (Compiler) {
                    case Compilers.amiga:
                        result.Add(new KeyValuePair<string, string>("Default", GraphicModes.Default.ToString()));
                        result.Add(new KeyValuePair<string, string>("1BP / 2 Colors", GraphicModes.BP1.ToString()));
                        result.Add(new KeyValuePair<string, string>("2BP / 4 Colors", GraphicModes.BP2.ToString()));
                        result.Add(new KeyValuePair<string, string>("3BP / 8 Colors", GraphicModes.BP3.ToString()));
                        result.Add(new KeyValuePair<string, string>("4BP / 16 Colors", GraphicModes.BP4.ToString()));
                        result.Add(new KeyValuePair<string, string>("5BP / 32 Colors", GraphicModes.BP5.ToString()));
                        result.Add(new KeyValuePair<string, string>("EHB / 64 Colors", GraphicModes.EHB.ToString()));
                        // The 6, 7 and 8 bitplane modes are added only when the target platform
                        // requires AGA.
                        if (ProjectBase.TargetPlatformContainer.Amiga_AGARequired) {
                            result.Add(new KeyValuePair<string, string>("6BP AGA / 64 Colors", GraphicModes.BP6.ToString()));
                            result.Add(new KeyValuePair<string, string>("7BP AGA / 128 Colors", GraphicModes.BP7.ToString()));
                            result.Add(new KeyValuePair<string, string>("8BP AGA / 256 Colors", GraphicModes.BP8.ToString()));
                        }
                        break;
                    case Compilers.megadrive:
                        // megadrive offers 1 to 4 palettes and neogeo 1 to 16. Any other compiler
                        // throws, so this list is only valid for these three compilers and amiga.
                        RequestPaletteOptions(result, 4);
                        break;
                    case Compilers.neogeo:
                        RequestPaletteOptions(result, 16);
                        break;
                    default:
                        throw new SimpleException("Unknown GFX mode options for " + Compiler);
                }
                break;
            case "spritecolors":
                // With AGA, 16 ranges are listed, starting at x * 16 + 1: x = 0 gives 001 - 015, x
                // = 1 gives 017 - 031 and x = 15 gives 241 - 255. Without AGA only 017 - 031 is
                // offered, under the value "1".
                if (ProjectBase.TargetPlatformContainer.Amiga_AGARequired) {
                    for (int x = 0; x < 16; x++) {
                        int start = (x * 16) + 1;
                        result.Add(new KeyValuePair<string, string>(string.Format("Sprite Range: {0:D3} - {1:D3}", start, start + 14), x.ToString()));
                    }
                } else {
                    result.Add(new KeyValuePair<string, string>("Sprite Range: 017 - 031", "1"));
                }
                break;
            case "spritemodes":
                result.Add(new KeyValuePair<string, string>("16 Pixels Wide Sprites", SpriteModes.Mode_0_16_Wide.ToString()));
                if (ProjectBase.TargetPlatformContainer.Amiga_AGARequired) {
                    result.Add(new KeyValuePair<string, string>("32 Pixels Wide Sprites", SpriteModes.Mode_1_32_Wide.ToString()));
                    result.Add(new KeyValuePair<string, string>("64 Pixels Wide Sprites", SpriteModes.Mode_2_64_Wide.ToString()));
                }
                break;
        }
        return result;
    }

    /// <summary>
    /// Fills result with the operation enum that matches the command category. Player, Actor,
    /// Projectile and New share the actor operations; any category not listed adds nothing.
    /// </summary>
    internal static void GetOptionsForCategory(CodeBlockCommand.Categories category, List<KeyValuePair<string, string>> result) {
        switch (category) {
            case CodeBlockCommand.Categories.Player:
            case CodeBlockCommand.Categories.Actor:
            case CodeBlockCommand.Categories.Projectile:
            case CodeBlockCommand.Categories.New:
                AddEnum<CodeBlockCommand.ActorOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Audio:
                AddEnum<CodeBlockCommand.AudioOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Base:
                AddEnum<CodeBlockCommand.BasicOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Conditional:
                AddEnum<CodeBlockCommand.ConditionalOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Dialogue:
                AddEnum<CodeBlockCommand.DialogueOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Display:
                AddEnum<CodeBlockCommand.DisplayOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Palette:
                AddEnum<CodeBlockCommand.PaletteOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Level:
                AddEnum<CodeBlockCommand.LevelOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Data:
                AddEnum<CodeBlockCommand.DataOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Controls:
                AddEnum<CodeBlockCommand.ControlOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Maths:
                AddEnum<CodeBlockCommand.MathOperationTypes>(result);
                break;
            case CodeBlockCommand.Categories.Variable:
                AddEnum<VariableTypes>(result);
                break;
        }
    }

    /// <summary>
    /// One entry per palette count, 16 colours each. Example with 2: "1 Palette / 16 colors" and "2
    /// Palettes / 32 colors", with values "1" and "2".
    /// </summary>
    private static void RequestPaletteOptions(List<KeyValuePair<string, string>> result, int palettes) {
        for (int pl = 1; pl <= palettes; pl++)
            result.Add(new KeyValuePair<string, string>(
                string.Format("{0} Palette{1} / {2} colors", pl, pl > 1 ? "s" : "", pl * 16).Trim(),
                pl.ToString()));
    }

    /// <summary>
    /// A platform counts as present if its .platformdata file exists in the project folder or it is
    /// the current target, even before that file has been written.
    /// </summary>
    private bool HasPlatform(string key) {
        return File.Exists(SaveData.ProjectPath + key + ".platformdata") || ProjectBase.Data.TargetPlatform == key;
    }

    private void GetAllAnimations(List<KeyValuePair<string, string>> result) {
        foreach (var animation in AllAnimationNames) {
            result.Add(new KeyValuePair<string, string>(animation, animation));
        }
    }

    /// <summary>
    /// Collects every valid tag from actor variables and suggested tags, map event tags, animation
    /// frame events, and the suggested tags of strips and blocks. Tags are trimmed, lower-cased and
    /// held in a set, so each appears once.
    /// </summary>
    public HashSet<string> ActorAndEventTags() {
        HashSet<string> result = new HashSet<string>();

        foreach (var actor in ActorDictionary.Values) {
            foreach (var tag in actor.Data.Vars) {
                TryAddTag(result, tag);
            }
            TryAddTag(result, actor.SuggestedTag);
        }

        foreach (var level in MapDictionary.Values) {
            foreach (var item in level.Data.events) {
                TryAddTag(result, item.EventTag);
            }
        }

        foreach (var animationStrip in AnimationStripDictionary.Values) {
            TryAddTag(result, animationStrip.SuggestedTag);
            // Every frame of every strip is visited, so the cost grows with the total frame count.
            for (int x = 0; x < animationStrip.FrameCount; x++) {
                animationStrip.GetFrame(x);
                foreach (var ev in animationStrip.GetEventContainer(x).Events) {
                    TryAddTag(result, ev.Tag);
                }
            }
        }

        foreach (var block in BlockDictionary.Values) {
            TryAddTag(result, block.SuggestedTag);
        }

        return result;
    }

    /// <summary>
    /// Tags failing IsValidTag are dropped. Valid ones are normalised before they are added, so
    /// "Enemy " and "enemy" count as one tag.
    /// </summary>
    private static void TryAddTag(HashSet<string> tagHashSet, string actorTag) {
        if (actorTag.IsValidTag())
            tagHashSet.Add(actorTag.TrimToLowerInvariant());
    }

    private void AddActorTags(List<KeyValuePair<string, string>> result) {
        foreach (var tag in ActorAndEventTags()) {
            result.Add(new KeyValuePair<string, string>("Tag: " + tag, tag));
        }
    }

    /// <summary>
    /// Lists an enum's names as options. Names starting with an underscore and fields marked
    /// Dangerous are left out. A field with an InlineDocument attribute shows that attribute's Name
    /// but still stores the enum name. SingleOrDefault throws if a field has two attributes of
    /// either type.
    /// </summary>
    internal static void AddEnum<T>(List<KeyValuePair<string, string>> result) {
        var enumType = typeof(T);
        foreach (var name in Enum.GetNames(enumType)) {
            if (name.StartsWith("_")) {
                continue; // Skip deprecated Entity Enum entries.
            }

            if (enumType.GetField(name).GetCustomAttributes(false).OfType<DangerousAttribute>().SingleOrDefault() != null) {
                continue; // Skip values that are no longer functional or malfunctioning
            }

            var inlineText = enumType.GetField(name).GetCustomAttributes(false).OfType<InlineDocumentAttribute>().SingleOrDefault();
            if (inlineText == null) {
                result.Add(new KeyValuePair<string, string>(name, name));
            } else {
                result.Add(new KeyValuePair<string, string>(inlineText.Name, name));
            }
        }
    }

    /// <summary>
    /// Rebuilds the actor, block and template tilesets, then writes one .tx template for each actor
    /// with a tile ID of 0 or more. Any .tx file whose name no longer matches such an actor is
    /// deleted. A duplicate or out-of-range tile ID throws in GenerateTileset, before any template
    /// is written.
    /// </summary>
    internal void GenerateTilesets() {
        GenerateTileset(true, 16, ActorTileset, Singleton<ResourceManager>.Instance.TilesetTemplateBG, "actors", true);
        GenerateTileset(false, 16, BlockTileset, Singleton<ResourceManager>.Instance.TilesetTemplateBG, "blocks", false);
        GenerateTileset(true, 256, TemplateTileset, Singleton<ResourceManager>.Instance.BigTemplateTemplateBG, "templates", true);
        Directory.CreateDirectory(SaveData.ProjectPath + "/templates/");
        HashSet<string> preserveTemplates = new HashSet<string>();
        // Saved templates are named after the actor's key, and the same key, trimmed and
        // lower-cased, is kept in preserveTemplates so the clean-up below spares the file.
        foreach (var actor in ActorDictionary) {
            if (actor.Value.TileID >= 0) {
                new TemplateContainer {
                    FilePath = SaveData.ProjectPath + "/templates/" + actor.Key + ".tx",
                    Data = new Template(actor.Value.TileID, actor.Value.IconImage)
                }.Save();
                preserveTemplates.Add(actor.Key.TrimToLowerInvariant());
            }
        }
        
        foreach (var file in Functions.FindFiles("*.tx", SaveData.ProjectPath + "/templates/")) {
            var name = Path.GetFileNameWithoutExtension(file).TrimToLowerInvariant();
            if (!preserveTemplates.Contains(name)) {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Places each actor or block icon at its tile ID in a 16-column grid of cells size pixels
    /// wide, saves the image as output.png and updates the tileset data. Two entries with the same
    /// tile ID (other than -1), or any ID of 256 or more, throw before anything is written.
    /// </summary>
    private void GenerateTileset(bool isActorTileSet, int size, TilesetContainer tileSet, System.Drawing.Bitmap tileSetBaseImage, string output, bool trimToEdges) {
        var allTiles = new List<ITilesetObject>();
        if (isActorTileSet) {
            foreach (var actor in ActorDictionary.Values) {
                // Actors have their direction and default animation checked before use.
                actor.CheckValidDirection();
                actor.CheckDefaultAnimation();
                var dupe = allTiles.FirstOrDefault(p => p.TileID != -1 && p.TileID == actor.TileID);
                if (dupe != null) {
                    throw new SimpleException(string.Format("Actor {0} and Actor {1} both have the tile ID {2}", actor.Name, dupe.Name, actor.TileID));
                }
                allTiles.Add(actor);
            }
        } else {
            foreach (var block in BlockDictionary.Values) {
                var dupe = allTiles.FirstOrDefault(p => p.TileID != -1 && p.TileID == block.TileID);
                if (dupe != null) {
                    throw new SimpleException(string.Format("Block {0} and Block {1} both have the tile ID {2}", block.Name, dupe.Name, block.TileID));
                }
                allTiles.Add(block);
            }
        }
        // The tile list is rebuilt from scratch. It is padded so each tile's index equals its id;
        // an item with TileID 5 in an empty list adds tiles 0 to 5, leaving tiles 0 to 4 unnamed
        // and without icons.
        tileSet.Data.tiles.Clear();
        foreach (var item in allTiles) {
            // Items with a blank name or a negative tile ID get no tile here, yet stay usable
            // elsewhere as the exception message says.
            if (!string.IsNullOrWhiteSpace(item.Name) && item.TileID >= 0) {
                if (item.TileID >= 256)
                    throw new SimpleException("Tile IDs greater than 255 are not allowed, please check " + output + " " + item.Name + ". (Setting the Tile ID to less than 0 will exclude the Tile ID from the tileset but still allow access to the entity from codeblocks)");
                while (tileSet.Data.tiles.Count <= item.TileID)
                    tileSet.Data.tiles.Add(new Tile { id = tileSet.Data.tiles.Count });
                var tile = tileSet.Data.tiles[item.TileID];
                tile.Name = item.Name;
                tile.IconImage = item.IconImage;
            }
        }

        // Draws on a copy so the shared base image is not changed between runs.
        using (var grabbedBitmap = (System.Drawing.Bitmap)tileSetBaseImage.Clone()) {
            foreach (var tile in tileSet.Data.tiles) {
                // Cell position comes from the id: id 37 is column 5, row 2, which at size 16 is
                // the 16 by 16 square starting at pixel (80, 32).
                var x = tile.id % 16;
                var y = tile.id / 16;
                if (tile.IconImage != null) {
                    // The icon is disposed after copying. trimToEdges picks EdgeRectangle over
                    // FullRectangle as the source area, and the chosen area is scaled into the
                    // cell.
                    using (var srcTile = tile.IconImage) {
                        var fullRect = trimToEdges ? Functions_Drawing.EdgeRectangle(srcTile) : Functions_Drawing.FullRectangle(srcTile);
                        Functions_Drawing.CopyToAnotherBitmap(
                            srcTile, new System.Drawing.Rectangle(fullRect.X, fullRect.Y, fullRect.Width, fullRect.Height),
                            grabbedBitmap, new System.Drawing.Rectangle(x * size, y * size, size, size));
                    }
                }
            }
            var savePath = SaveData.ProjectPath + output + ".png";
            // Any existing file is deleted before saving, so the new image replaces it.
            if (File.Exists(savePath))
                File.Delete(savePath);
            grabbedBitmap.Save(savePath, ImageFormat.Png);
        }

        tileSet.Data.name = output;
        // Written as a 256-tile set on a 256 by 256 image, whatever the cell size.
        tileSet.Data.tilecount = 256;
        tileSet.Data.tileheight = size;
        tileSet.Data.tilewidth = size;
        tileSet.Data.image = new TileSetImage {
            source = output + ".png",
            width = 256,
            height = 256
        };
        tileSet.Save();
    }

    /// <summary>
    /// Looks for a platform-specific copy under platform_assets/platform/path, starting with the
    /// current target and moving up through ParentPlatform. The first existing file wins, and if
    /// none is found the plain project path is returned even when that file does not exist. A blank
    /// path gives null.
    /// </summary>
    internal string FindPath(string path) {
        if (string.IsNullOrWhiteSpace(path))
            return null;
        var platform = ProjectBase.Data.TargetPlatform;
        while (platform != null) {
            var platformOverride = SaveData.ProjectPath + "platform_assets/" + platform + "/" + path;
            if (File.Exists(platformOverride)) {
                return platformOverride;
            }
            platform = GetPlatform(platform).Data.ParentPlatform;
        }
        return SaveData.ProjectPath + path;
    }

    /// <summary>
    /// An exact key returns that strip's own AutoFlip setting. Otherwise an auto-flip left or right
    /// name counts as flipped when its mirrored counterpart exists, since GetAnimation would return
    /// a flipped copy. Unlike ValidAnimation, side is used as given, without trimming or
    /// lower-casing.
    /// </summary>
    internal bool AnimationFlipped(string side) {
        if (AnimationStripDictionary.ContainsKey(side)) {
            return AnimationStripDictionary[side].AutoFlip;
        }
        if (side.IsAutoFlipLeft()) {
            return AnimationStripDictionary.ContainsKey(side.AutoFlipRight());
        } else if (side.IsAutoFlipRight()) {
            return AnimationStripDictionary.ContainsKey(side.AutoFlipLeft());
        }
        return false;
    }
}
