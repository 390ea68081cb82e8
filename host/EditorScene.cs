// The host's part of Unity: the editor's scene (Unity scenes are not written, so it is built here),
// its serialized fields, the shipped resources, and the start of the lifecycle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class EditorScene
{
    /// <summary>The screens of the main window, each behind a tab toggle.</summary>
    public static readonly Type[] Screens =
    {
        typeof(ProjectManager), typeof(FontManager), typeof(PanelManager), typeof(CodeManager), typeof(BlockManager),
        typeof(MapManager), typeof(ActorManager), typeof(AudioAnim5Manager), typeof(AnimationManager)
    };

    /// <summary>The dialogs drawn over the main window.</summary>
    public static readonly Type[] Dialogs =
    {
        typeof(OverlayManager), typeof(LookupManager), typeof(SoundTestManager), typeof(AdvancedConditionManager)
    };

    static GameObject prefabs;

    /// <summary>Builds the scene with every object inactive, wires it, then starts it as Unity loads a scene.</summary>
    public static void Load()
    {
        foreach (var root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
            UnityEngine.Object.DestroyImmediate(root);
        var roots = Build();
        foreach (var root in roots) root.SetActive(true);
    }

    static List<GameObject> Build()
    {
        prefabs = Inactive("Prefabs");
        var eventSystem = Inactive("EventSystem");
        eventSystem.AddComponent<EventSystem>();
        EventSystem.current = eventSystem.GetComponent<EventSystem>();

        var resources = Inactive("ResourceManager");
        FillResources(resources.AddComponent<ResourceManager>());

        var canvas = Inactive("Canvas");
        canvas.AddComponent<Canvas>();
        var startup = Child(canvas, "Startup").AddComponent<StateSwitcher>();
        var mainWindow = Child(canvas, "MainWindow").AddComponent<StateSwitcher>();
        mainWindow.gameObject.SetActive(false);
        var tabs = Child(mainWindow.gameObject, "Tabs").AddComponent<ToggleGroup>();
        var screens = Child(mainWindow.gameObject, "Screens");
        foreach (var type in Screens)
        {
            var screen = Child(screens, type.Name);
            screen.AddComponent<StateSwitcher>();
            var component = screen.AddComponent(type);
            var toggle = Child(tabs.gameObject, type.Name + "Tab").AddComponent<Toggle>();
            toggle.onValueChanged.AddPersistentListener(screen, "SetActive");
            toggle.group = tabs;
            type.GetField("Toggle").SetValue(component, toggle);
            Wire(component);
            screen.SetActive(false);
        }
        foreach (var type in Dialogs)
        {
            var dialog = Child(canvas, type.Name);
            Wire(dialog.AddComponent(type));
            dialog.SetActive(false);
        }

        var overlay = canvas.GetComponentInChildren<OverlayManager>(true);
        overlay.ModalWindowManager.confirmButton.onClick.AddPersistentListener(overlay.ModalWindowManager, nameof(ModalWindowManager.Confirm));
        overlay.ModalWindowManager.cancelButton.onClick.AddPersistentListener(overlay.ModalWindowManager, nameof(ModalWindowManager.Cancel));
        var lookup = canvas.GetComponentInChildren<LookupManager>(true);
        lookup.InputField.onValueChanged.AddPersistentListener(lookup, nameof(LookupManager.filter));

        var managerObject = Inactive("Manager");
        var manager = managerObject.AddComponent<Manager>();
        manager.Startup = startup;
        manager.MainWindow = mainWindow;
        manager.ProjectManagerButton = canvas.GetComponentInChildren<ProjectManager>(true).Toggle;
        manager.OnRefresh = new UnityEvent();
        manager.CanvasScaler = canvas.AddComponent<CanvasScaler>();
        manager.GenericListTemplate = ListTemplate();
        manager.Version = manager.MajorVersion + "." + manager.MinorVersion;
        using (var md5 = MD5.Create())
            manager.Hash = md5.ComputeHash(Encoding.UTF8.GetBytes(manager.Version));
        Wire(manager);
        manager.ScaleSlider.onValueChanged.AddPersistentListener(manager, nameof(Manager.SetUIScale));
        return new List<GameObject> { eventSystem, resources, canvas, managerObject };
    }

    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>A row of the selection lists: a selector with its highlight, label and button.</summary>
    static Binder_SingleSelector ListTemplate()
    {
        var row = Child(prefabs, "GenericListTemplate");
        var selector = row.AddComponent<Binder_SingleSelector>();
        Wire(selector);
        row.AddComponent<Button>().onClick.AddPersistentListener(selector, nameof(Binder_SingleSelector.Selected));
        return selector;
    }

    /// <summary>What the code asks of a template it instantiates, besides its serialized fields.</summary>
    static readonly Dictionary<string, Type[]> TemplateParts = new Dictionary<string, Type[]>
    {
        { "KeyframeTemplate", new[] { typeof(Image), typeof(Binder_DragObject) } },
        { "KeyframeEventTemplate", new[] { typeof(Image) } },
        { "DotTemplate", new[] { typeof(Image) } },
        { "PaletteEntryTemplate", new[] { typeof(Image) } },
    };

    /// <summary>The size the scene's layout gives a root whose width the code reads (the actor timeline's keyframe bar).</summary>
    static readonly Dictionary<string, Vector2> LaidOutSizes = new Dictionary<string, Vector2>
    {
        { "KeyframeRoot", new Vector2(500, 16) },
    };

    /// <summary>The lists the code opens itself: their bound ID, value source and list name, as the scene sets them.</summary>
    static readonly Dictionary<string, string[]> DropDownLists = new Dictionary<string, string[]>
    {
        { "PopupListGoto", new[] { "commandgoto", "labels", "Goto" } },
        { "PopupListVariable", new[] { "commandvariable", "variables+set", "Variable" } },
    };

    /// <summary>Gives every empty serialized field of the component an object of its own, as the scene does.</summary>
    static void Wire(Component component)
    {
        foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.GetValue(component) != null && !(field.GetValue(component) is UnityEngine.Object o && !o)) continue;
            var type = field.FieldType;
            var isTemplate = field.Name.EndsWith("Template");
            if (type == typeof(GameObject))
            {
                var go = Child(isTemplate ? prefabs : component.gameObject, field.Name);
                if (TemplateParts.TryGetValue(field.Name, out var parts))
                    foreach (var part in parts) Wire(go.AddComponent(part));
                field.SetValue(component, go);
            }
            else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform) && type != typeof(RectTransform))
            {
                var go = Child(isTemplate ? prefabs : component.gameObject, field.Name);
                var part = go.AddComponent(type);
                if (TemplateParts.TryGetValue(field.Name, out var parts))
                    foreach (var extra in parts) Wire(go.AddComponent(extra));
                if (part is Binder_DropDownList) Wire(go.AddComponent<CustomDropdown>());
                if (part is Binder_DropDownList list && DropDownLists.TryGetValue(field.Name, out var binding))
                {
                    list.ID = binding[0];
                    list.SourceID = binding[1];
                    list.BigListName = binding[2];
                }
                Wire(part);
                field.SetValue(component, part);
            }
            else if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                var transform = Child(component.gameObject, field.Name).transform;
                if (LaidOutSizes.TryGetValue(field.Name, out var size)) ((RectTransform)transform).sizeDelta = size;
                field.SetValue(component, transform);
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Unity deserializes a serialized list the scene leaves empty as an empty list.
                field.SetValue(component, Activator.CreateInstance(type));
            }
        }
    }

    /// <summary>The folder of the shipped resources (src/Assets/Resources, copied beside the program).</summary>
    public static string ResourcesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

    /// <summary>Each TextAsset field of ResourceManager reads the shipped file named after it (a splash group's as group.member).</summary>
    static void FillResources(ResourceManager resources)
    {
        foreach (var field in typeof(ResourceManager).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.FieldType == typeof(TextAsset))
                field.SetValue(resources, Asset(field.Name));
            else if (field.FieldType == typeof(SplashScreenGroup))
            {
                var group = new SplashScreenGroup();
                foreach (var member in typeof(SplashScreenGroup).GetFields())
                    member.SetValue(group, Asset(field.Name + "." + member.Name));
                field.SetValue(resources, group);
            }
        }
    }

    static TextAsset Asset(string name)
    {
        var file = Directory.Exists(ResourcesPath)
            ? Directory.GetFiles(ResourcesPath).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
            : null;
        return file == null ? new TextAsset((byte[])null) { name = name } : TextAsset.FromFile(file);
    }
}
