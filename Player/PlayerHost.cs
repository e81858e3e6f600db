using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The engine's part of a run: settings, scene list, frames, and the player's typed taps. Program and
/// the tests drive the game through it.
/// </summary>
public static class PlayerHost
{
    /// <summary>
    /// At the cap Settle returns even when the game is still busy; the caller sees only the frame
    /// count.
    /// </summary>
    public const int SettleCap = 600;   // frames (20 s of game time)
    public const int QuietFrames = 10;  // frames with no pending server answer

    static List<Button> listed = new List<Button>();
    static bool settle = true;

    /// <summary>Reads settings.json (beside the program; defaults when missing) into EngineHost.Settings; a value that is not a string is kept as its JSON text.</summary>
    public static void LoadSettings(string path = null)
    {
        path = path ?? System.IO.Path.Combine(AppContext.BaseDirectory, "settings.json");
        // Built-in defaults; any key present in settings.json replaces the matching default, and
        // keys the file adds are kept beside them.
        var s = new Dictionary<string, string> { { "version", "1.0.0" }, { "localUserId", "100000000000001" }, { "localUserName", "Local Player" } };
        if (File.Exists(path))
            foreach (var kv in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(File.ReadAllText(path)))
                s[kv.Key] = kv.Value.ValueKind == System.Text.Json.JsonValueKind.String ? kv.Value.GetString() : kv.Value.GetRawText();
        // The whole dictionary is replaced, so keys set earlier in code do not survive a reload.
        EngineHost.Settings = s;
    }

    public static string DefaultDataFolder()
    {
        string env = Environment.GetEnvironmentVariable("PLAYER_DATA");
        // A non-empty PLAYER_DATA wins; an empty value counts as unset.
        if (!string.IsNullOrEmpty(env)) return env;
        return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "motocross-player");
    }

    /// <summary>Resets the engine on dataFolder, registers the scenes, loads firstScene and settles.</summary>
    public static void Start(string firstScene = "StartLoading", string dataFolder = null)
    {
        // Settings already loaded or set by a test are kept as long as they carry localUserId.
        if (EngineHost.Settings == null || !EngineHost.Settings.ContainsKey("localUserId")) LoadSettings();
        dataFolder = dataFolder ?? DefaultDataFolder();
        // The folder must exist before EngineHost.Reset is pointed at it.
        Directory.CreateDirectory(dataFolder);
        EngineHost.Reset(dataFolder);
        // Button numbers from a previous run would refer to destroyed objects.
        listed.Clear();
        // With no baseline, the first settle treats every pending coroutine or invoke as work
        // still to finish.
        longLived = 0;
        // Scenes.Register must follow EngineHost.Reset.
        Scenes.Register();
        // An empty or null name falls back to the login scene.
        SceneManager.LoadScene(string.IsNullOrEmpty(firstScene) ? "StartLoading" : firstScene);
        Settle();
    }

    /// <summary>
    /// Runs frames until, for QuietFrames frames in a row, no server answer is pending and no coroutine or
    /// invoke is pending beyond the long-lived ones left at the end of the last settle (a scene load
    /// clears those); at most cap frames. Returns the frames run.
    /// </summary>
    public static int Settle(int cap = SettleCap)
    {
        int quiet = 0, n = 0;
        string scene = SceneManager.GetActiveScene().name;
        // With nothing pending, a settle takes exactly QuietFrames (10) frames; a quit request
        // stops it at once.
        while (n < cap && quiet < QuietFrames && !EngineHost.QuitRequested)
        {
            EngineHost.RunFrame();
            n++;
            string now = SceneManager.GetActiveScene().name;
            // A scene load clears the old long-lived work, so the baseline starts again from zero.
            if (now != scene) longLived = 0;
            // A frame that changes the scene is never quiet, even when nothing else is pending.
            bool busy = EngineHost.PendingPosts > 0 || now != scene || Waiting() > longLived;
            quiet = busy ? 0 : quiet + 1;
            scene = now;
        }
        // Whatever is still pending when the loop ends, whether quiet or capped, becomes the
        // baseline for the next settle.
        longLived = Waiting();
        return n;
    }

    static int longLived;

    static int Waiting()
    {
        return EngineHost.PendingCoroutines + EngineHost.PendingInvokes;
    }

    /// <summary>Runs one typed command and returns what it prints.</summary>
    public static string Run(string line)
    {
        line = (line ?? "").Trim();
        // Blank lines and lines starting with # print nothing and run no frame.
        if (line.Length == 0 || line.StartsWith("#")) return "";
        var words = Split(line);
        // "call X" taps as X does but lets no frame pass, to look at a screen that lives only a frame or two.
        settle = words[0] != "call" || words.Count == 1;
        if (!settle) words.RemoveAt(0);
        string cmd = words[0];
        try
        {
            switch (cmd)
            {
                case "quit":
                case "exit":
                    Quit();
                    return "quit";
                case "frames":
                    // A non-numeric count throws, and the catch below reports it as an error.
                    int f = words.Count > 1 ? int.Parse(words[1]) : 1;
                    EngineHost.RunFrames(f);
                    return "ran " + f + " frames" + SceneNote();
                case "settle":
                    return "ran " + Settle() + " frames" + SceneNote();
                case "scene":
                    if (words.Count > 1) { SceneManager.LoadScene(words[1]); Settle(); }
                    return "scene " + SceneManager.GetActiveScene().name;
                case "buttons":
                    return Buttons();
                case "click":
                    // "click" without a number throws on words[1], which is also reported through
                    // the catch.
                    return Click(int.Parse(words[1]));
                case "show":
                    return words.Count > 1 ? Show(words[1]) : "error: show Class";
                case "help":
                    return "Class.Method [args] | buttons | click N | call (Class.Method or click N, no frames after) | show Class | frames N | settle | scene [Name] | quit";
            }
            // The last dot splits the class from the method, so "BAG.SXMobile.BikeController.Stop"
            // reaches class "BAG.SXMobile.BikeController". A leading dot counts as no class.
            int dot = cmd.LastIndexOf('.');
            if (dot <= 0) return "error: unknown command '" + cmd + "' (try help)";
            string result = Call(cmd.Substring(0, dot), cmd.Substring(dot + 1), words.Skip(1).ToList());
            // Failed calls and "call" commands run no frames.
            if (result.StartsWith("error") || !settle) return result;
            int frames = Settle();
            return result + " (" + frames + " frames)" + SceneNote();
        }
        catch (Exception e)
        {
            // Method.Invoke wraps the game's exception; the inner one carries the useful type and
            // message.
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // Only the first non-empty stack line is shown, which is where the exception was
            // thrown.
            string at = (e.StackTrace ?? "").Split('\n').Select(x => x.Trim()).FirstOrDefault(x => x.Length > 0) ?? "";
            return "error: " + e.GetType().Name + ": " + e.Message + (at.Length > 0 ? " (" + at + ")" : "");
        }
    }

    public static void Quit()
    {
        Application.Quit();
        PlayerPrefs.Save();
    }

    static string SceneNote()
    {
        return " [scene " + SceneManager.GetActiveScene().name + "]";
    }

    // ---------------------------------------------------------------- Class.Method

    static Type FindType(string name)
    {
        // The game's own types are looked up before any assembly scan.
        Type t = Scenes.GameType(name);
        if (t != null) return t;
        // Besides the game's classes, only the engine's: a player cannot reach the server's or the billing stand-in's hooks.
        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
        {
            // The "UnityEngine." retry lets a short name such as "Time" reach the engine type.
            t = a.GetType(name, false) ?? a.GetType("UnityEngine." + name, false);
            if (t != null && (t.Assembly == typeof(PlayerData).Assembly || (t.Namespace ?? "").StartsWith("UnityEngine"))) return t;
        }
        return null;
    }

    /// <summary>
    /// The live component of that type: the first active one, else the first one in a scene hierarchy
    /// (an inactive panel), else any (a blank placeholder).
    /// </summary>
    public static Component Find(Type type)
    {
        Component best = null;
        int rank = 0;
        foreach (var go in EngineHost.AllObjects.ToList())
        {
            if (go == null) continue;
            foreach (var c in go.GetComponents<Component>())
            {
                if (c == null || !type.IsInstanceOfType(c)) continue;
                // 3 means the object is active and the component enabled (a non-Behaviour counts
                // as enabled); 2 means it is inactive or disabled but parented; 1 means a root
                // object.
                int r = go.activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c).enabled) ? 3 : go.transform.parent != null ? 2 : 1;
                // The first rank-3 hit wins at once. Among lower ranks the first one found is
                // kept, because a tie does not replace it.
                if (r == 3) return c;
                if (r > rank) { best = c; rank = r; }
            }
        }
        return best;
    }

    public static Component Find(string className)
    {
        Type t = FindType(className);
        return t == null ? null : Find(t);
    }

    static string Call(string className, string methodName, List<string> args)
    {
        Type t = FindType(className);
        if (t == null) return "error: unknown class " + className;
        // Open generic methods are skipped because they cannot be invoked without type arguments.
        var methods = t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Where(m => m.Name == methodName && !m.IsGenericMethodDefinition).ToList();
        if (methods.Count == 0) return "error: " + className + " has no public method " + methodName;
        Component target = null;
        // A live component is looked up only when some overload needs an instance.
        if (methods.Any(m => !m.IsStatic))
        {
            target = Find(t);
        }
        // The overload whose parameter count is nearest the argument count is tried first. With 2
        // arguments and overloads of 1, 2 and 3 parameters, the 2 comes first; the stable sort
        // keeps reflection order among ties.
        foreach (var m in methods.OrderBy(m => Math.Abs(m.GetParameters().Length - args.Count)))
        {
            // Without a target, instance overloads are passed over and static ones can still
            // match.
            if (!m.IsStatic && target == null) continue;
            object[] values;
            if (!Convert(m.GetParameters(), args, out values)) continue;
            string where = m.IsStatic ? className : className + " on " + Path(target.transform);
            // An exception thrown here is not caught in Call; it reaches Run's catch.
            object r = m.Invoke(m.IsStatic ? null : target, values);
            return "called " + methodName + " of " + where + (m.ReturnType == typeof(void) ? "" : " -> " + Describe(r));
        }
        // "no live" is reported only when every overload needs an instance; a mix falls through to
        // the argument-mismatch message.
        if (methods.All(m => !m.IsStatic) && target == null) return "error: no live " + className;
        return "error: arguments do not fit " + className + "." + methodName + "(" +
            string.Join("; ", methods.Select(m => string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name)))) + ")";
    }

    static bool Convert(ParameterInfo[] ps, List<string> args, out object[] values)
    {
        values = new object[ps.Length];
        // Extra arguments never match. Missing ones are accepted only if every remaining parameter
        // is optional.
        if (args.Count > ps.Length) return false;
        for (int i = 0; i < ps.Length; i++)
        {
            if (i >= args.Count)
            {
                if (!ps[i].IsOptional) return false;
                values[i] = ps[i].DefaultValue;
                continue;
            }
            object v;
            if (!ConvertOne(ps[i].ParameterType, args[i], out v)) return false;
            values[i] = v;
        }
        return true;
    }

    static bool ConvertOne(Type t, string s, out object v)
    {
        v = null;
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        try
        {
            // "null" yields null for any reference type, so the literal text "null" can never
            // reach a string parameter. Value types, nullable ones included, reject it.
            if (s == "null" && !t.IsValueType) return true;
            if (t == typeof(string)) { v = s; return true; }
            if (t == typeof(bool)) { v = bool.Parse(s); return true; }
            // Enum names match case-insensitively.
            if (t.IsEnum) { v = Enum.Parse(t, s, true); return true; }
            if (t == typeof(int) || t == typeof(float) || t == typeof(double) || t == typeof(long) || t == typeof(short) || t == typeof(byte) || t == typeof(decimal))
            {
                // Every number goes through a double in the invariant culture, so '.' is always
                // the decimal point. "2.7" for an int becomes 3, and an out-of-range value throws
                // and counts as no fit.
                v = System.Convert.ChangeType(double.Parse(s, inv), t, inv);
                return true;
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(t))
            {
                // An object of the scene by name (a panel for ClosePanel, ...).
                foreach (var go in EngineHost.AllObjects.ToList())
                {
                    // The first object with that exact name wins; for a component type it is the
                    // first such object that carries the component.
                    if (go == null || go.name != s) continue;
                    if (t == typeof(GameObject)) { v = go; return true; }
                    if (typeof(Component).IsAssignableFrom(t)) { var c = go.GetComponent(t); if (c != null) { v = c; return true; } }
                }
                // Any other engine object type, and a name with no match, fail the conversion.
                return false;
            }
        }
        catch (Exception) { }
        // Parse failures and unsupported types such as Vector3 count as no fit, so the next
        // overload is tried.
        return false;
    }

    static string Describe(object r)
    {
        if (r == null) return "null";
        // Strings are quoted so that a text reading "null" is not confused with a null result.
        if (r is string) return "\"" + r + "\"";
        if (r is UnityEngine.Object) return ((UnityEngine.Object)r).name;
        return r.ToString();
    }

    static List<string> Split(string line)
    {
        var words = new List<string>();
        var sb = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char ch in line)
        {
            // Quotes only toggle grouping and are dropped; there is no escape. `a"b c"d` gives one
            // word, "ab cd", and an unclosed quote runs to the end of the line.
            if (ch == '"') { quoted = !quoted; any = true; continue; }
            if (char.IsWhiteSpace(ch) && !quoted)
            {
                if (any) words.Add(sb.ToString());
                sb.Clear(); any = false;
                continue;
            }
            // A quote pair with nothing between still yields a word, because any is already set.
            sb.Append(ch); any = true;
        }
        if (any) words.Add(sb.ToString());
        return words;
    }

    // ---------------------------------------------------------------- buttons, click, show

    static int ListenerCount(Button b)
    {
        return EngineHost.ListenerCount(b.onClick);
    }

    public static List<Button> ActiveButtons()
    {
        var list = new List<Button>();
        foreach (var go in EngineHost.AllObjects.ToList())
        {
            if (go == null || !go.activeInHierarchy) continue;
            foreach (var b in go.GetComponents<Button>())
                if (b != null && b.enabled && b.interactable && ListenerCount(b) > 0) list.Add(b);
        }
        return list;
    }

    static string Buttons()
    {
        // Numbers given to click refer to this list until a settled click clears it.
        listed = ActiveButtons();
        if (listed.Count == 0) return "no active buttons with listeners";
        var sb = new StringBuilder();
        for (int i = 0; i < listed.Count; i++)
        {
            string text = NearestText(listed[i].transform);
            // Numbering starts at 1 to match click N.
            sb.Append(i + 1).Append(": ").Append(Path(listed[i].transform));
            if (!string.IsNullOrEmpty(text)) sb.Append("  \"").Append(text.Replace("\n", " ")).Append('"');
            if (i < listed.Count - 1) sb.Append('\n');
        }
        return sb.ToString();
    }

    static string Click(int n)
    {
        // A click with no listing first builds the list silently from the current screen.
        if (listed.Count == 0) listed = ActiveButtons();
        if (n < 1 || n > listed.Count) return "error: no button " + n + " (type buttons)";
        var b = listed[n - 1];
        // Unity's == treats a destroyed button as null.
        if (b == null || !b.gameObject.activeInHierarchy) return "error: button " + n + " is gone (type buttons)";
        string name = Path(b.transform);
        // The handlers run even if the button has turned non-interactable since the listing.
        b.onClick.Invoke();
        // After "call click N" the list is kept, so the same numbers still apply.
        if (!settle) return "clicked " + name;
        int frames = Settle();
        // The screen may have changed, so the next click renumbers from what is active then.
        listed.Clear();
        return "clicked " + name + " (" + frames + " frames)" + SceneNote();
    }

    static string NearestText(Transform t)
    {
        // Only the button and its parent are searched, including their active descendants; the
        // first non-empty Text found is used.
        for (int up = 0; t != null && up < 2; up++, t = t.parent)
        {
            foreach (var x in t.GetComponentsInChildren<Text>(false))
                if (x != null && !string.IsNullOrEmpty(x.text)) return x.text;
        }
        return "";
    }

    public static string Path(Transform t)
    {
        string p = t.name;
        for (t = t.parent; t != null; t = t.parent) p = t.name + "/" + p;
        return p;
    }

    static string Show(string className)
    {
        Type type = FindType(className);
        if (type == null) return "error: unknown class " + className;
        var c = Find(type);
        if (c == null) return "error: no live " + className;
        var sb = new StringBuilder();
        sb.Append(className).Append(" on ").Append(Path(c.transform)).Append(c.gameObject.activeInHierarchy ? " (active)" : " (inactive)");
        var seen = new HashSet<UnityEngine.Object>();
        // Fields are read level by level up to, but not including, MonoBehaviour, private ones
        // too; DeclaredOnly stops the same field appearing twice.
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                object v = f.GetValue(c);
                // The seen set lets the child listings below skip anything already shown through a
                // field.
                if (v is Text && (Text)v != null && seen.Add((Text)v))
                    sb.Append("\n  ").Append(f.Name).Append(": \"").Append(((Text)v).text).Append('"');
                else if (v is GameObject && (GameObject)v != null && seen.Add((GameObject)v))
                    sb.Append("\n  [").Append(((GameObject)v).activeSelf ? "on " : "off").Append("] ").Append(f.Name);
            }
        }
        foreach (var x in c.GetComponentsInChildren<Text>(true))
            if (x != null && seen.Add(x) && !string.IsNullOrEmpty(x.text))
                sb.Append("\n  ").Append(Path(x.transform).Substring(Path(c.transform).Length + 1)).Append(": \"").Append(x.text).Append('"');
        foreach (Transform child in c.transform)
            if (seen.Add(child.gameObject) && child.GetComponents<Text>().Length == 0)
                sb.Append("\n  [").Append(child.gameObject.activeSelf ? "on " : "off").Append("] ").Append(child.name);
        // Where the object stands and faces (when moved or turned), and what its Animators were told to play.
        if (c.transform.position != Vector3.zero || c.transform.rotation != Quaternion.identity)
            sb.Append("\n  position ").Append(c.transform.position).Append(" rotation ").Append(c.transform.eulerAngles);
        foreach (var a in c.GetComponentsInChildren<Animator>(true))
            if (EngineHost.AnimatorState(a) != null) sb.Append("\n  ").Append(Path(a.transform)).Append(" plays \"").Append(EngineHost.AnimatorState(a)).Append('"');
        return sb.ToString();
    }
}
