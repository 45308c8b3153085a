// The host's part of a Unity player: reads one user action a line and passes it to the scene.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static partial class Host
{
    /// <summary>Frames run after each action, so that what it starts can happen before the next one.</summary>
    public const float SECONDS_AFTER_ACTION = 0.5f;

    /// <summary>Reads actions until "quit", Application.Quit or the end of the input; then the player quits.</summary>
    public static void Run(TextReader input, TextWriter output)
    {
        string line;
        // The quit request is checked before each read, so once the scene asks to quit no further
        // line is taken from the input.
        while (!FrameLoop.QuitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") break;
            output.WriteLine("> " + line);
            output.Write(Execute(line));
        }
        // This is reached on "quit", on a quit request or at the end of the input, and the player
        // quits in each case.
        FrameLoop.Quit();
    }

    /// <summary>Runs one action: click PATH, type PATH TEXT, key escape, wait SECONDS or show; gives what it prints.</summary>
    public static string Execute(string line)
    {
        // The line splits into at most three parts: the verb, the first word after it, and the
        // rest unsplit.
        string[] parts = line.Split(new[] { ' ' }, 3);
        string verb = parts[0], path = parts.Length > 1 ? parts[1] : "";
        switch (verb)
        {
            case "show":
                return Show();
            case "wait":
                float seconds;
                // The invariant culture makes "0.5" parse the same on every locale. Thousands
                // separators are allowed, so "1,000" waits a thousand seconds.
                if (!float.TryParse(path, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out seconds)) return "usage: wait SECONDS\n";
                FrameLoop.RunFor(seconds);
                return "";
            case "key":
                if (!path.Equals("escape", StringComparison.OrdinalIgnoreCase)) return "unknown key: " + path + "\n";
                Input.Press(KeyCode.Escape);
                FrameLoop.RunFor(SECONDS_AFTER_ACTION);
                return "";
            case "page":
                // The web page's JavaScript SendMessage(OBJECT, METHOD, TEXT) to the player
                string[] call = line.Split(new[] { ' ' }, 4);
                GameObject receiver = GameObject.Find(path);
                // Splitting into four keeps TEXT's spaces, so "page Menu Open a b" calls Open with
                // "a b".
                if (call.Length < 3) return "usage: page OBJECT METHOD [TEXT]\n";
                if (receiver == null) return "not found: " + path + "\n";
                // Without TEXT the method gets an empty string, so it is always called with one
                // string argument.
                receiver.SendMessage(call[2], call.Length > 3 ? call[3] : "");
                FrameLoop.RunFor(SECONDS_AFTER_ACTION);
                return "";
            case "click":
            case "type":
                // The game's names hold spaces ("Clipped Panel"): the path is the longest run of words naming an object
                string rest = line.Substring(verb.Length).Trim(), text = "";
                GameObject target = null;
                // Prefixes are tried longest first, dropping one word each time. For "Name Field
                // abc" it tries "Name Field abc", then "Name Field", then "Name", and the words
                // after the match become TEXT. The loop ends when LastIndexOf finds no space. An
                // empty rest finds nothing.
                for (int end = rest.Length; end > 0 && target == null; end = rest.LastIndexOf(' ', end - 1))
                    if ((target = Find(rest.Substring(0, end))) != null) text = rest.Substring(end).Trim();
                if (target == null) return "not found: " + rest + "\n";
                if (verb == "click")
                {
                    Collider collider = target.GetComponent<Collider>();
                    // A switched-off collider is what marks the object disabled. An object with no
                    // collider still gets OnClick.
                    if (collider != null && !collider.enabled) return "disabled: " + rest + "\n";
                    target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    UIInput field = target.GetComponent<UIInput>();
                    if (field == null) return "not an input: " + rest + "\n";
                    field.text = text;
                }
                FrameLoop.RunFor(SECONDS_AFTER_ACTION);
                return "";
            default:
                string arguments = line.Substring(verb.Length).Trim();
                // Social actions are tried before gameplay ones, so a verb both know goes to the
                // social one. Each gives null for a verb it does not know.
                return ExecuteSocial(verb, arguments) ?? ExecuteGameplay(verb, arguments) ?? "unknown action: " + line + "\n";
        }
    }

    /// <summary>The active object at PATH, as GameObject.Find gives it; a part "Name#2" is the second shown child of that name.</summary>
    public static GameObject Find(string path)
    {
        if (!path.Contains("#")) return GameObject.Find(path);
        Transform found = null;
        var level = Scene.Roots.Select(r => r.transform);
        // Leading and trailing slashes are dropped, so "/A/B" and "A/B" walk the same way down
        // from the scene roots.
        foreach (string part in path.Trim('/').Split('/'))
        {
            int hash = part.LastIndexOf('#'), n;
            // A "#" at the start, or a suffix that is not a number, leaves the whole part as the
            // name with n = 1. So "Row#2" is the second "Row", while "#2" names an object called
            // "#2".
            if (hash <= 0 || !int.TryParse(part.Substring(hash + 1), out n)) { n = 1; hash = part.Length; }
            // Only activeSelf siblings are counted, in child order, as Show numbers them. An n of
            // 0 or less gives the first match, since Skip with a count below one skips nothing.
            found = level.Where(t => t.gameObject.activeSelf && t.name == part.Substring(0, hash)).Skip(n - 1).FirstOrDefault();
            if (found == null) return null;
            level = found.Cast<Transform>();
        }
        return found.gameObject;
    }

    /// <summary>The active tree: names, label and input texts, checkbox states.</summary>
    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (GameObject root in Scene.Roots.ToArray())
            Show(root.transform, "", 0, sb);
        return sb.ToString();
    }

    private static void Show(Transform t, string suffix, int depth, StringBuilder sb)
    {
        // Inactive objects, and menus the menu controller keeps alive but hides behind the camera, are not seen.
        if (!t.gameObject.activeSelf || PerpetuousObjectBehaviour.Instance != null
            && t.localPosition.z >= PerpetuousObjectBehaviour.Instance.ConfigMenus.ZHidden) return;
        sb.Append(' ', depth * 2).Append(t.name).Append(suffix);
        UIInput input = t.GetComponent<UIInput>();
        UILabel label = t.GetComponent<UILabel>();
        UICheckbox checkbox = t.GetComponent<UICheckbox>();
        // An object with both an input and a label shows only the input's text.
        if (input != null) sb.Append(" [input: \"").Append(input.text).Append("\"]");
        else if (label != null) sb.Append(" \"").Append(label.text).Append('"');
        if (checkbox != null) sb.Append(checkbox.isChecked ? " [x]" : " [ ]");
        sb.Append('\n');
        // A child named as an earlier shown sibling is shown (and clicked) as "Name#2", "Name#3", ...
        var seen = new System.Collections.Generic.Dictionary<string, int>();
        foreach (Transform child in t)
        {
            // Inactive children are skipped before counting, so they take no number, as in Find.
            // Children hidden behind the camera are still counted, since their z test runs inside
            // the call.
            if (!child.gameObject.activeSelf) continue;
            int n;
            // The first child of a name gets no suffix. Siblings "Row", "Row", "Row" show as
            // "Row", "Row#2", "Row#3".
            seen[child.name] = n = seen.TryGetValue(child.name, out n) ? n + 1 : 1;
            Show(child, n > 1 ? "#" + n : "", depth + 1, sb);
        }
    }
}
