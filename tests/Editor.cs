using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The editor started as host/ starts it, on a temporary folder, driven by the same action lines a user types.</summary>
public sealed class Editor : IDisposable
{
    /// <summary>
    /// Each editor gets a fresh folder, so tests never see each other's files.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "scorpion-test-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly HostSession session;

    static Editor()
    {
        // settings.savedata lives beside the program's data folder: one per test run.
        Application.dataPath = Path.Combine(Path.GetTempPath(), "scorpion-test-settings-" + Guid.NewGuid().ToString("N"), "Data");
        Directory.CreateDirectory(Application.dataPath);
    }

    /// <summary>Starts the editor with no project open.</summary>
    public Editor()
    {
        Directory.CreateDirectory(Folder);
        // Output is captured so that Run can return what each batch of lines printed.
        Console.SetOut(output);
        // Static state carries over between tests in one process, so it is cleared here.
        SaveData.ProjectFile = null;
        session = new HostSession(output);
        session.Start();
    }

    /// <summary>A path in the test's folder.</summary>
    public string InFolder(string relative) => Path.Combine(Folder, relative);

    /// <summary>Runs action lines as host/ does: a file dialog reads the next line.</summary>
    public string Run(params string[] lines)
    {
        // Only output printed after this point is returned.
        var before = output.ToString().Length;
        var input = new StringReader(string.Join("\n", lines));
        var stdin = Console.In;
        // A file dialog opened by a line reads its answer from this same reader, so that answer
        // line is used up before the loop sees it.
        Console.SetIn(input);
        try
        {
            string line;
            while ((line = input.ReadLine()) != null) session.Run(line);
        }
        finally
        {
            // Restored in finally, so a line that throws does not leave later code reading the
            // test's input.
            Console.SetIn(stdin);
        }
        return output.ToString().Substring(before);
    }

    public string Output => output.ToString();

    public void Dispose()
    {
        // Quit runs before the console is restored, so anything printed on the way out is still
        // captured.
        session.Quit();
        Console.SetOut(console);
        // A file still held open only leaves the folder behind and does not fail the test.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
