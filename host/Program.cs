// The start of the Scorpion editor: builds the scene, runs the lifecycle and the player loop,
// and reads the user's actions from standard input, one a line (see README), printing what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Michsky.UI.ModernUIPack;
using UnityEngine;

public class Program
{
    public static int Main(string[] args)
    {
        Console.Out.Flush();
        var session = new HostSession(Console.Out);
        session.Start();
        string line;
        while (!Application.QuitRequested && (line = Console.In.ReadLine()) != null)
            session.Run(line);
        session.Quit();
        return 0;
    }
}

/// <summary>A running editor driven by action lines: what host/ reads from standard input, and what the tests send.</summary>
public class HostSession
{
    readonly TextWriter output;
    string shownLookup;
    string shownScreen;
    KeyCode[] held = { };

    public HostSession(TextWriter output)
    {
        this.output = output;
    }

    void ShowWindow(ModalWindowManager window)
    {
        var overlay = OverlayManager.Instance;
        output.WriteLine($"[{window.titleText}] {window.descriptionText}");
        if (overlay != null && overlay.PromptGameObject.activeSelf)
            output.WriteLine($"  (prompt: \"{overlay.PromptInput.text}\")");
    }

    /// <summary>Loads the scene; Manager.OnEnable opens the .sproject given on the command line, or the last one.</summary>
    public void Start()
    {
        ModalWindowManager.WindowOpened += ShowWindow;
        Application.QuitRequested = false;
        EditorScene.Load();
        Frames(2);
        Describe();
    }

    /// <summary>Quits as the player does: OnApplicationQuit on every behaviour (Manager saves all).</summary>
    public void Quit()
    {
        Application.RunQuit();
        ModalWindowManager.WindowOpened -= ShowWindow;
    }

    void Describe()
    {
        if (!Manager.Instance.MainWindow.gameObject.activeSelf)
            output.WriteLine("(start screen: NewScorpionProject, OpenScorpionProject, ImportPico8Project, ImportBackboneProject)");
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Frame();
            ShowScreen();
            ShowLookup();
        }
    }

    /// <summary>The open screen, when it changes.</summary>
    void ShowScreen()
    {
        var manager = Manager.Instance;
        var screen = !manager.MainWindow.gameObject.activeSelf ? null
            : EditorScene.Screens.Select(t => UnityEngine.Object.FindObjectOfType(t)).FirstOrDefault(c => c != null)?.GetType().Name;
        if (screen == shownScreen) return;
        shownScreen = screen;
        if (screen != null) output.WriteLine($"(screen {screen}, project {SaveData.ProjectFile})");
    }

    void ShowLookup()
    {
        var lookup = LookupManager.Instance;
        if (lookup == null || !lookup.gameObject.activeSelf) { shownLookup = null; return; }
        var shown = $"<{lookup.ListName.text}>" + string.Concat(lookup.VariableList.Where(row => row.gameObject.activeSelf)
            .Select(row => "\n  " + (row.OverrideLabel == row.Value ? row.Value : $"{row.Value}: {row.OverrideLabel}")));
        if (shown == shownLookup) return;
        shownLookup = shown;
        output.WriteLine(shown);
    }

    /// <summary>Runs one action line, then two frames so that what it started (coroutines, windows) shows.</summary>
    public void Run(string line)
    {
        var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        if (words[0] == "hold") { held = words.Skip(1).Select(KeyOf).ToArray(); return; }
        foreach (var key in held) Input.Press(key);
        try
        {
            switch (words[0])
            {
                case "quit": Application.Quit(); return;
                case "frames": Frames(int.Parse(words[1])); return;
                case "key": Key(words); return;
                case "confirm": OverlayManager.Instance.ModalWindowManager.confirmButton.Click(); break;
                case "cancel": OverlayManager.Instance.ModalWindowManager.cancelButton.Click(); break;
                case "type": Type(Rest(line, 1)); break;
                case "pick": Pick(Rest(line, 1)); break;
                default: Call(words[0], words.Length > 1 ? words[1] : null, line); break;
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex is TargetInvocationException t ? t.InnerException : ex);
        }
        finally
        {
            foreach (var key in held) Input.Release(key);
            held = new KeyCode[0];
        }
        Frames(2);
    }

    static string Rest(string line, int words)
    {
        var rest = line.Trim();
        for (int i = 0; i < words; i++)
        {
            var space = rest.IndexOf(' ');
            rest = space < 0 ? "" : rest.Substring(space + 1).TrimStart();
        }
        return rest;
    }

    void Key(string[] words)
    {
        var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
        // Keys reach the screen, not the last clicked widget, unless a text field has the focus.
        var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        if (selected != null && selected.GetComponent<TMPro.TMP_InputField>() == null)
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        foreach (var modifier in words.Skip(2))
            Input.Press(KeyOf(modifier));
        Input.Press(key);
        Frames(1);
        Input.ReleaseAll();
        Frames(1);
    }

    static KeyCode KeyOf(string word) => word == "ctrl" ? KeyCode.LeftControl : word == "shift" ? KeyCode.LeftShift : word == "alt" ? KeyCode.LeftAlt : (KeyCode)Enum.Parse(typeof(KeyCode), word, true);

    /// <summary>Text typed into the open prompt, or else into the open lookup list's filter.</summary>
    void Type(string text)
    {
        var overlay = OverlayManager.Instance;
        if (overlay.ModalWindowManager.isOn && overlay.PromptGameObject.activeSelf)
            overlay.PromptInput.text = text;
        else if (LookupManager.Instance.gameObject.activeSelf)
            LookupManager.Instance.InputField.text = text;
        else
            throw new InvalidOperationException("Nothing to type into");
    }

    /// <summary>A click on the shown row of the open lookup list whose value (or label) is the given text.</summary>
    void Pick(string value)
    {
        var lookup = LookupManager.Instance;
        if (!lookup.gameObject.activeSelf) throw new InvalidOperationException("No list is open");
        var rows = lookup.VariableList.Where(r => r.gameObject.activeSelf).ToList();
        var row = rows.FirstOrDefault(r => r.Value == value)
            ?? rows.FirstOrDefault(r => string.Equals(r.Value, value, StringComparison.OrdinalIgnoreCase) || r.OverrideLabel == value);
        if (row == null) { output.WriteLine("(not shown in the list: " + value + ")"); return; }
        row.GetComponent<UnityEngine.UI.Button>().Click();
    }

    /// <summary>A bound button or field: a public method of a scene component, with the line's words as its arguments.</summary>
    void Call(string componentName, string methodName, string line)
    {
        var component = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(true).FirstOrDefault(c => c.GetType().Name == componentName)
            ?? throw new InvalidOperationException("No such component: " + componentName);
        if (!component.gameObject.activeInHierarchy && EditorScene.Screens.Contains(component.GetType()))
        {
            // The user first opens the screen's tab.
            var toggle = (UnityEngine.UI.Toggle)component.GetType().GetField("Toggle").GetValue(component);
            toggle.isOn = true;
            Frames(1);
        }
        // A click on a bound button or field takes the focus from the text field that had it.
        var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        if (selected != null && selected.GetComponent<TMPro.TMP_InputField>() != null)
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        var rest = Rest(line, 2);
        var methods = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
            .Where(m => string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase)).ToList();
        if (methods.Count == 0) throw new InvalidOperationException($"{componentName} has no method {methodName}");
        var words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var method = methods.FirstOrDefault(m => m.GetParameters().Length == words.Length)
            ?? methods.Where(m => m.GetParameters().Length > 0 && m.GetParameters().Length < words.Length).OrderByDescending(m => m.GetParameters().Length).FirstOrDefault()
            ?? methods.First(m => m.GetParameters().Count(p => !p.HasDefaultValue) <= words.Length);
        var parameters = method.GetParameters();
        var values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            string word = i < words.Length ? (i == parameters.Length - 1 ? Rest(rest, i) : words[i]) : null;
            values[i] = word == null && parameters[i].HasDefaultValue ? parameters[i].DefaultValue : Convert(word, parameters[i].ParameterType);
        }
        var result = method.Invoke(method.IsStatic ? null : component, values);
        if (method.ReturnType != typeof(void))
            output.WriteLine("= " + Show(result));
    }

    static object Convert(string word, Type type)
    {
        if (type == typeof(string)) return word ?? "";
        if (type.IsEnum) return Enum.Parse(type, word, true);
        if (type == typeof(Vector2Int)) { var p = word.Split(','); return new Vector2Int(int.Parse(p[0]), int.Parse(p[1])); }
        if (type == typeof(Rect)) { var p = word.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray(); return new Rect(p[0], p[1], p[2], p[3]); }
        return System.Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
    }

    static string Show(object value)
    {
        switch (value)
        {
            case null: return "(null)";
            case string s: return s;
            case Rect r: return $"{r.x},{r.y},{r.width},{r.height}";
            case Vector2Int v: return $"{v.x},{v.y}";
            default: return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
