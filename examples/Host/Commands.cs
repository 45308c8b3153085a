// The host's part of a Unity player: reads one user action a line and passes it to the scene.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static partial class Host
{
    /// <summary>Frames run after each action, so that what it starts can happen before the next one.</summary>
    public const float SECONDS_AFTER_ACTION = 0.5f;

    /// <summary>Reads actions until "quit" or the end of the input.</summary>
    public static void Run(TextReader input, TextWriter output)
    {
        string line;
        while (!FrameLoop.QuitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") break;
            output.WriteLine("> " + line);
            output.Write(Execute(line));
        }
    }

    /// <summary>Runs one action: click PATH, type PATH TEXT, key escape, wait SECONDS or show; gives what it prints.</summary>
    public static string Execute(string line)
    {
        string[] parts = line.Split(new[] { ' ' }, 3);
        string verb = parts[0], path = parts.Length > 1 ? parts[1] : "";
        switch (verb)
        {
            case "show":
                return Show();
            case "wait":
                FrameLoop.RunFor(float.Parse(path, System.Globalization.CultureInfo.InvariantCulture));
                return "";
            case "key":
                if (!path.Equals("escape", StringComparison.OrdinalIgnoreCase)) return "unknown key: " + path + "\n";
                Input.Press(KeyCode.Escape);
                FrameLoop.RunFor(SECONDS_AFTER_ACTION);
                return "";
            case "click":
            case "type":
                GameObject target = GameObject.Find(path);
                if (target == null) return "not found: " + path + "\n";
                if (verb == "click")
                {
                    Collider collider = target.GetComponent<Collider>();
                    if (collider != null && !collider.enabled) return "disabled: " + path + "\n";
                    target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    UIInput field = target.GetComponent<UIInput>();
                    if (field == null) return "not an input: " + path + "\n";
                    field.text = parts.Length > 2 ? parts[2] : "";
                }
                FrameLoop.RunFor(SECONDS_AFTER_ACTION);
                return "";
            default:
                return ExecuteGameplay(verb, line.Substring(verb.Length).Trim()) ?? "unknown action: " + line + "\n";
        }
    }

    /// <summary>The active tree: names, label and input texts, checkbox states.</summary>
    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (GameObject root in Scene.Roots.ToArray())
            Show(root.transform, 0, sb);
        return sb.ToString();
    }

    private static void Show(Transform t, int depth, StringBuilder sb)
    {
        // Inactive objects, and menus the menu controller keeps alive but hides behind the camera, are not seen.
        if (!t.gameObject.activeSelf || PerpetuousObjectBehaviour.Instance != null
            && t.localPosition.z >= PerpetuousObjectBehaviour.Instance.ConfigMenus.ZHidden) return;
        sb.Append(' ', depth * 2).Append(t.name);
        UIInput input = t.GetComponent<UIInput>();
        UILabel label = t.GetComponent<UILabel>();
        UICheckbox checkbox = t.GetComponent<UICheckbox>();
        if (input != null) sb.Append(" [input: \"").Append(input.text).Append("\"]");
        else if (label != null) sb.Append(" \"").Append(label.text).Append('"');
        if (checkbox != null) sb.Append(checkbox.isChecked ? " [x]" : " [ ]");
        sb.Append('\n');
        foreach (Transform child in t) Show(child, depth + 1, sb);
    }
}
