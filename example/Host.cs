// The example plays the engine's part: it starts the program on its first scene and runs each
// command, one a line, as frames (see README.md for the commands).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// Turns each text command into one or more engine frames, setting Input for each frame before
/// Engine.Frame runs it; replies and the Show tree go to output.
/// </summary>
public class Host
{
    readonly TextWriter output;

    public Host(TextWriter output)
    {
        this.output = output;
        // Scenes are registered before Engine.Start, which looks the first scene up by its name.
        Scenes.Register();
        // The camera starts at FRAME_QUALITY_NONE; only a later "quality" command changes it.
        CameraDevice.Instance.SetFrameQuality(ImageTargetBuilder.FrameQuality.FRAME_QUALITY_NONE);
        Engine.Start(Scenes.AdScene);
        // Wait(0f) runs exactly one frame, so the first scene's scripts have had Start and one
        // Update before the first command is read.
        Wait(0f);
    }

    public static void Main()
    {
        // The loop ends at the end of input, or once Application.Quit has set QuitRequested.
        var host = new Host(Console.Out);
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) host.Run(line);
    }

    public void Run(string line)
    {
        // Empty entries are dropped, so repeated spaces are harmless and a blank line does
        // nothing.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        try {
            switch (words[0]) {
                // "tap x y" presses and releases at once; "hold x y s" keeps the pointer down for
                // about s seconds.
                case "tap": Tap(new Vector2(Number(words[1]), Number(words[2])), 0f); break;
                case "hold": Tap(new Vector2(Number(words[1]), Number(words[2])), Number(words[3])); break;
                // "press name" takes the first match; an optional third word picks a later one,
                // counting from 0.
                case "press": Press(words[1], words.Length > 2 ? int.Parse(words[2]) : 0); break;
                // A key frame also moves the pointer to (0, 0), and the Wait frames that follow
                // keep it there. Enum.Parse here is case-sensitive, so "escape" is a bad command.
                case "key": Frame(false, false, false, Vector2.zero, Enum.Parse<KeyCode>(words[1])); break;
                case "wait": Wait(Number(words[1])); break;
                case "quality":
                    // For example, "quality HIGH" sets FRAME_QUALITY_HIGH. Wait(0.04) then runs
                    // two frames: the first, then one loop step at t = 0.02.
                    CameraDevice.Instance.SetFrameQuality(Enum.Parse<ImageTargetBuilder.FrameQuality>("FRAME_QUALITY_" + words[1]));
                    Wait(2 * Engine.Step);
                    break;
                case "track":
                    CameraDevice.Instance.SetTrackingStatus(Enum.Parse<TrackableBehaviour.Status>(words[1]));
                    Wait(2 * Engine.Step);
                    break;
                case "show": Show(); break;
                default: output.WriteLine("unknown command: " + words[0]); break;
            }
        } catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) {
            output.WriteLine("bad command: " + line);
        }
    }

    static float Number(string word)
    {
        // With the invariant culture, "0.5" parses the same whatever the machine's locale.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    static void Frame(bool down, bool held, bool up, Vector2 point, KeyCode key = KeyCode.None)
    {
        // After a quit request no more frames run, and the rest of the command has no effect.
        if (Engine.QuitRequested) return;
        // Input holds these values for this one frame only, because the next call overwrites them.
        Input.SetFrame(down, held, up, point, key);
        Engine.Frame();
    }

    /// <summary>At least one frame, then as many as the seconds take.</summary>
    static void Wait(float seconds)
    {
        // For example, Wait(0.1) runs this frame and four more from the loop (t = 0.02 to 0.08).
        // The 0.0001 margin stops float drift in t from adding a sixth.
        Frame(false, false, false, Input.mousePosition);
        for (float t = Engine.Step; t < seconds - 0.0001f; t += Engine.Step) Frame(false, false, false, Input.mousePosition);
    }

    static void Tap(Vector2 point, float seconds)
    {
        // A tap is a press frame, roughly seconds / 0.02 held frames, a release frame and then a
        // frame with nothing pressed. Unlike Wait, the loop here has no margin for float drift.
        Frame(true, true, false, point);
        for (float t = 0f; t < seconds; t += Engine.Step) Frame(false, true, false, point);
        Frame(false, false, true, point);
        Frame(false, false, false, point);
    }

    /// <summary>A tap at the centre of the index-th active button or toggle of that name.</summary>
    void Press(string name, int index)
    {
        // Only objects active in the hierarchy, with exactly this name and a Selectable, are
        // counted, in Engine.Objects order. An index past the end gives null.
        Selectable target = Engine.Objects.Where(o => o.activeInHierarchy && o.name == name)
            .Select(o => o.GetComponent<Selectable>()).Where(s => s != null).ElementAtOrDefault(index);
        if (target == null) {
            output.WriteLine("no active button " + name + " " + index);
            return;
        }
        // The tap goes to the centre of the rect: x = 10 and width = 100 gives 60.
        Rect r = ((RectTransform)target.transform).screenRect;
        Tap(new Vector2(r.x + r.width / 2f, r.y + r.height / 2f), 0f);
    }

    /// <summary>The active objects as an indented tree, with what a person would see of each.</summary>
    public void Show()
    {
        // Only root objects are listed here; Show(Transform) then recurses into the children.
        foreach (GameObject root in Engine.Objects.Where(o => o.transform.parent == null).ToArray()) Show(root.transform, "");
    }

    void Show(Transform t, string indent)
    {
        // Stopping at an object whose activeSelf is false also hides all of its descendants, so
        // the inactive Prefabs tree is never listed.
        if (!t.gameObject.activeSelf) return;
        string line = indent + t.name;
        Text text = t.GetComponent<Text>();
        if (text != null && text.enabled) line += " \"" + text.text + "\"";
        Image image = t.GetComponent<Image>();
        // A sprite without a texture prints just its name, such as "[search0]". Trim drops the
        // leading space when the name is empty.
        if (image != null && image.enabled && image.sprite != null) line += " [" + (image.sprite.name + (image.sprite.texture != null ? " " + image.sprite.texture.width + "x" + image.sprite.texture.height : "")).Trim() + "]";
        Toggle toggle = t.GetComponent<Toggle>();
        if (toggle != null) line += toggle.isOn ? " (on)" : " (off)";
        // For a block, the line shows its local position, its texture name, its index count
        // divided by three and "hidden" when its renderer is off. The line expects the renderer,
        // material, texture and mesh all to be present.
        if (t.GetComponent<BlockMeshScript>() != null) {
            Renderer renderer = t.GetComponent<Renderer>();
            line += " cube " + t.localPosition + " " + renderer.material.mainTexture.name + " " + t.GetComponent<MeshFilter>().mesh.triangles.Length / 3 + " triangles" + (renderer.enabled ? "" : " hidden");
        }
        output.WriteLine(line);
        foreach (Transform child in t) Show(child, indent + "  ");
    }
}
