// Unity's part: builds the scene, runs the frame loop and feeds it the typed commands, one a line
// (see README). `show` prints the screen and the scene's objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Runs the game headless from typed commands. Start builds the scene and runs one frame. Run reads
/// lines until input ends or Host.quit is set. Command hands each line to a helper that holds keys
/// across frames, calls UI handlers found by reflection, adds a remote player or prints the scene.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Start();
        Run(Console.In);
    }

    // A new world with the scene built and its first frame run.
    public static void Start()
    {
        Host.Reset();
        Scene.Build();
        // One frame runs before any line is read, so a `show` given as the first command already
        // sees the scene after one frame.
        Host.Frame();
    }

    public static void Run(TextReader input)
    {
        string line;
        // The loop stops at the end of input or as soon as Host.quit turns true, and any lines
        // after that are left unread.
        while (!Host.quit && (line = input.ReadLine()) != null)
        {
            // At most three words are kept and the third keeps its inner spaces, so `type
            // usernameInput red baron` sets the text to `red baron`.
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // A missing word (IndexOutOfRangeException from w[1] or w[2]), a bad number, an
            // unknown key name or an unknown object label is printed after "? " and the loop goes
            // on. Other exceptions are not caught here.
            try { Command(words); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("? " + line + ": " + e.Message);
            }
        }
    }

    static void Command(string[] w)
    {
        switch (w[0])
        {
            case "key": Hold(w[1], 1); break;
            // `hold W 30` keeps W down for 30 frames, and `key W` does the same for one frame.
            case "hold": Hold(w[1], int.Parse(w[2])); break;
            // The button number is appended to Mouse, so `mouse 1 10` holds Mouse1 for 10 frames.
            case "mouse": Hold("Mouse" + w[1], int.Parse(w[2])); break;
            // Seconds become frames by dividing by Time.fixedDeltaTime and rounding. At 0.02,
            // `wait 1.5` runs 75 frames, while `wait 0.01` rounds 0.5 down to 0 and runs none.
            case "wait": Frames((int)Math.Round(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture) / Time.fixedDeltaTime)); break;
            case "click": Click(w[1]); break;
            // Without a third word, the field is set to empty text.
            case "type": Type(w[1], w.Length > 2 ? w[2] : ""); break;
            case "slide": Slide(w[1], float.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture)); break;
            case "join": Join(w[1]); break;
            case "fire": Fire(w[1]); break;
            // Both labels go through Find, so the names that show prints can be used, as in `hit
            // Bullet Body`.
            case "hit": Host.Contact(Find(w[1]), Find(w[2])); break;
            case "show": Show(); break;
            // An unknown command is echoed after "?" and does nothing.
            default: Console.WriteLine("? " + string.Join(" ", w)); break;
        }
    }

    // Keys joined by '+' are held together, e.g. Mouse1+D.
    static void Hold(string keys, int frames)
    {
        // All names are parsed, ignoring case, before the first Press. So `hold d+nokey 5` throws
        // ArgumentException without ever pressing D.
        KeyCode[] held = Array.ConvertAll(keys.Split('+'), k => Enum.Parse<KeyCode>(k, true));
        foreach (KeyCode key in held) Input.Press(key);
        Frames(frames);
        // Release follows even when Frames stopped early on Host.quit, so no key stays pressed.
        foreach (KeyCode key in held) Input.Release(key);
    }

    static void Frames(int n)
    {
        // A count of zero or less runs no frame.
        for (int i = 0; i < n && !Host.quit; i++) Host.Frame();
    }

    /// <summary>
    /// Returns null when no object carries the LocalPlayer tag.
    /// </summary>
    static PlaneController LocalPlayer()
    {
        GameObject local = GameObject.FindGameObjectWithTag("LocalPlayer");
        return local != null ? local.GetComponent<PlaneController>() : null;
    }

    // A button: the public handler of that name on the lobby, the waiting room or the local player's HUD.
    static void Click(string handler)
    {
        // The lobby is tried first, then the waiting room, then the HUD, so a name found on
        // several targets goes to the first one. A null LocalPlayer is passed over by the ?.
        // check. Only public parameterless instance methods match.
        foreach (object target in new object[] { Scene.room, Scene.waitingRoom, LocalPlayer() })
        {
            MethodInfo m = target?.GetType().GetMethod(handler, BindingFlags.Public | BindingFlags.Instance, System.Type.EmptyTypes);
            if (m != null)
            {
                m.Invoke(target, null);
                return;
            }
        }
        Console.WriteLine("no button " + handler);
    }

    // An input field of the lobby: selected, changed and left, with the handlers the scene wires to it.
    static void Type(string field, string text)
    {
        // The field is looked up by its C# name on NetworkRoomController, so `type portInput 7778`
        // sets room.portInput's text.
        var input = (TMP_InputField)typeof(NetworkRoomController).GetField(field).GetValue(Scene.room);
        Scene.room.StartTyping();
        input.text = text;
        // Only the username field gets a change call between StartTyping and StopTyping.
        if (field == "usernameInput") Scene.room.UsernameChanged();
        Scene.room.StopTyping();
    }

    static void Slide(string slider, float value)
    {
        // `slide sensSlider 0.8` sets that public Slider on the local plane and calls
        // SensitivityChanged. Any other slider name calls LinearityChanged.
        PlaneController pC = LocalPlayer();
        ((Slider)typeof(PlaneController).GetField(slider).GetValue(pC)).value = value;
        if (slider == "sensSlider") pC.SensitivityChanged();
        else pC.LinearityChanged();
    }

    // A player from another machine joins the server, 300 ahead of the local plane; its own client moves it.
    static void Join(string username)
    {
        if (!NetworkServer.active)
        {
            Console.WriteLine("no server to join");
            return;
        }
        GameObject other = UnityEngine.Object.Instantiate(Scene.room.playerPrefab);
        PlaneController local = LocalPlayer();
        if (local != null)
        {
            // The offset runs along the local plane's right axis. A plane at (0, 100, 0) with no
            // rotation puts the new one at (300, 100, 0). With no local plane, it stays where
            // Instantiate put it.
            other.transform.position = local.transform.position + local.transform.right * 300;
            other.transform.rotation = local.transform.rotation;
        }
        // The new plane is kinematic, so this process's physics does not move it.
        other.GetComponent<Rigidbody>().isKinematic = true;
        other.GetComponent<PlaneController>().username = username;
        // A fresh NetworkConnection is not this process's own, so the new player gets
        // isLocalPlayer false and no authority here.
        NetworkServer.AddPlayerForConnection(new NetworkConnection(), other, 0);
    }

    // That joined player fires one volley, as its own client's command would.
    static void Fire(string username)
    {
        // Objects are matched by tag, then by username. Objects sharing the tag but without a
        // PlaneController are skipped, and every plane with that username fires.
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("NonLocalPlayer"))
        {
            PlaneController pC = go.GetComponent<PlaneController>();
            if (pC != null && pC.username == username)
                pC.CmdSpawnBullets(go, 0, pC.rb.angularVelocity, Time.time, pC.netId);
        }
    }

    // An object by the label that show prints; a shared name means the local player's part, else the first.
    static GameObject Find(string label)
    {
        // A label that matches exactly wins at once. A plain name shared by several objects
        // resolves to the active one inside the local plane, or else to the first active one in
        // Host.objects order. So `hit Bullet Body` means the local plane's Body.
        GameObject first = null;
        PlaneController local = LocalPlayer();
        foreach (GameObject go in Host.objects)
        {
            if (Label(go) == label || go.name + "#" + go.GetInstanceID() == label) return go;
            if (go.name == label && go.activeInHierarchy)
            {
                if (local != null && go.GetComponentInParent<PlaneController>() == local) return go;
                if (first == null) first = go;
            }
        }
        // An inactive object that shares its name can only be found by its name#id label.
        if (first == null) throw new ArgumentException("no object " + label);
        return first;
    }

    static string Label(GameObject go)
    {
        // Every object in Host.objects counts, active or not, so a hidden duplicate still adds the
        // #id suffix to both names.
        int same = Host.objects.FindAll(o => o.name == go.name).Count;
        return same > 1 ? go.name + "#" + go.GetInstanceID() : go.name;
    }

    static void Show()
    {
        Console.WriteLine("--- time " + Time.time.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
        int terrains = 0;
        // A snapshot of Host.objects is walked. Terrain tiles are only counted, and each root
        // prints with its children nested under it, so no child is printed twice.
        foreach (GameObject go in Host.objects.ToArray())
        {
            if (go.GetComponent<Terrain>() != null) terrains++;
            else if (go.transform.parent == null) Print(go, "");
        }
        Console.WriteLine("terrain tiles: " + terrains);
    }

    static void Print(GameObject go, string indent)
    {
        Console.WriteLine(indent + Label(go) + (go.activeSelf ? "" : " (hidden)") + Describe(go));
        // Each level down adds two spaces of indent.
        foreach (Transform child in go.transform) Print(child.gameObject, indent + "  ");
    }

    static string Describe(GameObject go)
    {
        string s = "", stats = "";
        // Only objects with a Rigidbody, a Camera or a WaitingRotater show position and rotation.
        if (go.GetComponent<Rigidbody>() != null || go.GetComponent<Camera>() != null || go.GetComponent<WaitingRotater>() != null)
            s += " at " + go.transform.position + " rot " + go.transform.eulerAngles;
        // Each component is described by the first type it matches in this chain, so a
        // SpriteRenderer shows its tint and never reaches the Renderer cutoff branch. An
        // AudioSource without a clip, or a NetworkIdentity with netId 0, adds nothing.
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is Text t) s += " text \"" + t.text + "\" " + ColorName(t.color);
            else if (c is Image img) s += " image " + img.sprite + (go.transform.parent != null && go.transform.parent.name == "MarkerPanel" ? " at " + go.transform.localPosition : "");
            else if (c is TMP_InputField f) s += " field \"" + f.text + "\"";
            else if (c is Button b) s += b.interactable ? " button usable" : " button unusable";
            else if (c is Slider sl) s += " slider " + sl.value;
            else if (c is MeshFilter m) s += " mesh " + m.mesh;
            else if (c is SpriteRenderer sr) s += " tint " + sr.color.a.ToString("0.00");
            else if (c is Renderer r) s += " cutoff " + r.material.GetFloat("_Cutoff");
            else if (c is AudioSource a && a.clip != null) s += " sound " + a.clip + (a.isPlaying ? " playing" : " stopped") + " pitch " + a.pitch + " volume " + a.volume + " range " + a.maxDistance;
            else if (c is Rigidbody rb) s += " velocity " + rb.velocity;
            else if (c is NetworkIdentity id && !id.netId.IsEmpty()) s += " netId " + id.netId;
            else if (c is PlaneController p) s += " player \"" + p.username + "\" score " + p.scoreLocal + " alive " + p.isAlive + " overWorld " + p.overWorld + " velocities " + p.velocities;
            else if (c is ServerController sc)
                foreach (ServerController.PlayerStatList e in sc._syncPlayerStats)
                    stats += "\n    stats player " + e.playerID + " alive " + e.isAlive + " score " + e.score + " elevator " + Part(e.eA, e.eC) + " body " + Part(e.bA, e.bC)
                        + " propellor " + Part(e.pA, e.pC) + " wing " + Part(e.wA, e.wC) + " rudder " + Part(e.rA, e.rC);
            else if (c is CameraController cam) s += cam.isCrashed ? " crash view of " + Label(cam.plane) : " behind " + (cam.plane ? Label(cam.plane) : "nothing");
            else if (c is NetworkPartController n) s += " owner " + n.parentNetID + " cut " + n.cutVal + " selfColliding " + n.selfColliding;
            else if (c is BulletController bc) s += " sender " + bc.senderID;
        }
        // Server stats go last, each on its own indented line after the object's line.
        return s + stats;
    }

    /// <summary>
    /// Part(false, 0.5f) gives "detached cut 0.5".
    /// </summary>
    static string Part(bool attached, float cut) { return (attached ? "attached" : "detached") + " cut " + cut; }

    /// <summary>
    /// Only exact red, yellow or white get a name; any other colour prints through Color.ToString.
    /// </summary>
    static string ColorName(Color c)
    {
        if (c == Color.red) return "red";
        if (c == Color.yellow) return "yellow";
        if (c == Color.white) return "white";
        return c.ToString();
    }
}
