using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the example as a player would: a new start, typed commands, what it printed.
public static class Play
{
    static readonly string prefs = Path.Combine(Path.GetTempPath(), "flight-combat-test-prefs.txt");

    // A new start of the program (the saved prefs kept only when asked), then the commands.
    public static string Run(string commands, bool keepPrefs = false)
    {
        if (!keepPrefs) File.Delete(prefs);
        PlayerPrefs.path = prefs;
        UnityEngine.Random.InitState(3);
        Program.Start();
        return More(commands);
    }

    // More commands in the same run.
    public static string More(string commands)
    {
        var output = new StringWriter();
        System.Console.SetOut(output);
        Program.Run(new StringReader(commands));
        return output.ToString();
    }

    public static PlaneController Local { get { return GameObject.FindGameObjectWithTag("LocalPlayer")?.GetComponent<PlaneController>(); } }

    public static List<GameObject> All(string name) { return Host.objects.FindAll(go => go.name == name); }

    public static string Label(GameObject go) { return go.name + "#" + go.GetInstanceID(); }

    public static PlaneController Joined(string username)
    {
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("NonLocalPlayer"))
            if (go.GetComponent<PlaneController>()?.username == username) return go.GetComponent<PlaneController>();
        return null;
    }

    public static T Part<T>(string part) where T : Component
    {
        foreach (Transform child in Local.transform)
            if (child.name == part) return child.GetComponent<T>();
        return null;
    }
}
