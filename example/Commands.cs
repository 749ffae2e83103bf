/*
 * Runs one typed command line at a time and returns the text to print, with an empty string
 * meaning nothing to show. Run splits the line into words with Split, switches on the first word,
 * and most commands find their target through FindObject, which Need wraps to throw on a miss.
 * call uses reflection to run a method or read a field, and screen lists visible text and players.
 * Commands that span frames advance time through the replaceable Step delegate. Quit and the
 * onChange bindings are static state that persists between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The typed commands of the start. Run executes one line between frames and returns the text to print;
/// wait and key step frames through Step, which tests may replace.
/// </summary>
public static class Commands
{
    /// <summary>
    /// One frame at 60 frames per second, the unit that key, look and wait pass to Step.
    /// </summary>
    public const float Frame = 1 / 60f;
    /// <summary>
    /// Step can be reassigned, so anything that advances frames runs through whatever delegate is
    /// set here.
    /// </summary>
    public static Action<float> Step = EngineHost.Step;
    /// <summary>Set by quit.</summary>
    public static bool Quit;
    /// <summary>What a scene's UI does when a Slider or Dropdown changes (its onValueChanged binding).</summary>
    static readonly Dictionary<GameObject, Action> onChange = new Dictionary<GameObject, Action>();

    /// <summary>Binds a Slider's or Dropdown's change (the slider and dropdown commands run it after setting the value).</summary>
    public static void Bind(GameObject go, Action onChanged)
    {
        // A destroyed GameObject tests false, so entries for objects that no longer exist are
        // dropped before the new one is stored. Binding the same object again replaces its earlier
        // action.
        foreach (GameObject dead in onChange.Keys.Where(k => !k).ToList()) onChange.Remove(dead);
        onChange[go] = onChanged;
    }

    /// <summary>
    /// Returned by help and appended to the reply for any unknown first word.
    /// </summary>
    public const string Help = "commands: press <obj> | call <obj> <Component>.<method> [args] (or .<field> to read it) | type <obj> <text> | slider <obj> <v> | " +
        "dropdown <obj> <i> | joy <h> <v> | look <dx> <dy> | fire down|up | key <KeyCode> [down|up] | mouse <x> <y> | load <scene> | wait <s> | screen | quit";

    public static string Run(string line)
    {
        List<string> a = Split(line);
        // A blank line or a line starting with # is treated as a comment and prints nothing.
        if (a.Count == 0 || a[0].StartsWith("#")) return "";
        // A missing word (a[1] past the end), a bad number or a failed lookup throws here and
        // comes back as an "error:" line instead of escaping.
        try
        {
            switch (a[0].ToLowerInvariant())
            {
                case "press":
                    {
                        // Only active objects that have a Button count, and their onClick
                        // listeners are invoked directly, with no pointer event.
                        GameObject go = FindObject(a[1], true, typeof(Button));
                        if (go == null) return "no active button " + a[1];
                        go.GetComponent<Button>().onClick.Invoke();
                        return "";
                    }
                case "call": return Call(a);
                case "load": EngineHost.LoadScene(a[1]); return "";
                case "type":
                    {
                        // Need also accepts an inactive field, and Rest keeps the text's inner
                        // spaces as typed.
                        Need(a, 1, typeof(InputField)).GetComponent<InputField>().text = Rest(line, 2);
                        return "";
                    }
                case "slider":
                    {
                        GameObject go = Need(a, 1, typeof(Slider));
                        go.GetComponent<Slider>().value = Num(a[2]);
                        // After the value is set, Changed runs the action registered with Bind for
                        // this object, if there is one.
                        Changed(go);
                        return "";
                    }
                case "dropdown":
                    {
                        GameObject go = Need(a, 1, typeof(Dropdown));
                        // The number is truncated, so "1.9" selects option 1.
                        go.GetComponent<Dropdown>().value = (int)Num(a[2]);
                        Changed(go);
                        return "";
                    }
                case "joy":
                    {
                        bl_Joystick j = UnityEngine.Object.FindObjectOfType<bl_Joystick>();
                        if (j == null) return "no joystick in this scene";
                        // Writes the axes straight onto the first joystick found. They stay at
                        // those values until the next joy command.
                        j.Horizontal = Num(a[1]);
                        j.Vertical = Num(a[2]);
                        return "";
                    }
                case "look": return Look(Num(a[1]), Num(a[2]));
                case "fire":
                    {
                        GameObject go = GameObject.Find("FireBtn");
                        if (go == null) return "no FireBtn in this scene";
                        // Each pointer handler on FireBtn gets an empty event. Any second word
                        // other than down or up calls nothing.
                        PointerEventData d = new PointerEventData(null);
                        foreach (Component c in go.GetComponents<Component>())
                        {
                            if (a[1] == "down" && c is IPointerDownHandler dh) dh.OnPointerDown(d);
                            if (a[1] == "up" && c is IPointerUpHandler uh) uh.OnPointerUp(d);
                        }
                        return "";
                    }
                case "key":
                    {
                        // The key name is parsed case-insensitively. With no third word the key is
                        // pressed, which holds it for one Step and then releases it. "down" holds
                        // it, "up" releases it, and any other word holds it without a release.
                        KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                        string how = a.Count > 2 ? a[2] : "press";
                        EngineHost.SetKey(k, how != "up");
                        if (how == "press") { Step(Frame); EngineHost.SetKey(k, false); }
                        return "";
                    }
                case "mouse":
                    EngineHost.MousePosition = new Vector3(Num(a[1]), Num(a[2]), 0);
                    return "";
                case "wait":
                    {
                        // Seconds become rounded frames with a minimum of one: 0.5 gives 30
                        // frames, and 0.001 rounds to 0, which is raised to 1. The loop ends early
                        // once quit is set during a step.
                        int frames = Mathf.Max(1, Mathf.RoundToInt(Num(a[1]) * 60));
                        for (int i = 0; i < frames && !Quit; i++) Step(Frame);
                        return "";
                    }
                case "screen": return Screen();
                case "quit": Quit = true; return "bye";
                case "help": return Help;
            }
            return "unknown command. " + Help;
        }
        catch (Exception e)
        {
            // Reflection wraps exceptions thrown by the called method, so the inner exception is
            // reported in its place.
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            return "error: " + e.GetType().Name + ": " + e.Message;
        }
    }

    static void Changed(GameObject go)
    {
        Action act;
        // An object with no binding changes silently.
        if (onChange.TryGetValue(go, out act)) act();
    }

    /// <summary>A right-half finger moved by (dx, dy) for one frame (what TouchControl reads), or a drag
    /// on the scene's TouchCamera when it has one.</summary>
    static string Look(float dx, float dy)
    {
        // A scene with a TouchCamera gets a single drag event. Otherwise a finger is placed at
        // three quarters of the screen width and half its height for one frame, and then the
        // touches are cleared.
        TouchCamera cam = UnityEngine.Object.FindObjectOfType<TouchCamera>();
        if (cam != null)
        {
            cam.OnDrag(new PointerEventData(null) { delta = new Vector2(dx, dy) });
            return "";
        }
        Touch t = new Touch { fingerId = 0, phase = TouchPhase.Moved, position = new Vector2(UnityEngine.Screen.width * 0.75f, UnityEngine.Screen.height / 2f), deltaPosition = new Vector2(dx, dy) };
        EngineHost.SetTouches(t);
        Step(Frame);
        EngineHost.SetTouches();
        return "";
    }

    // ---- call ----

    static string Call(List<string> a)
    {
        GameObject go = Need(a, 1, null);
        // The component and member are split at the last dot. With no dot, Substring(0, -1) throws
        // and the reply is an error line.
        int dot = a[2].LastIndexOf('.');
        string compName = a[2].Substring(0, dot), method = a[2].Substring(dot + 1);
        // Components are compared by their short type name, and the first match on the object
        // wins.
        Component comp = go.GetComponents<Component>().FirstOrDefault(c => c != null && c.GetType().Name == compName);
        if (comp == null) return "no " + compName + " on " + a[1];
        string[] args = a.Skip(3).ToArray();
        // Public and non-public, instance and static methods are tried in the order reflection
        // returns them. The first one whose name and argument count fit and whose arguments all
        // convert is invoked.
        foreach (MethodInfo m in comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
        {
            if (m.Name != method || m.GetParameters().Length != args.Length) continue;
            object[] vals = new object[args.Length];
            bool ok = true;
            ParameterInfo[] ps = m.GetParameters();
            for (int i = 0; i < args.Length && ok; i++) ok = Convert(args[i], ps[i].ParameterType, out vals[i]);
            if (!ok) continue;
            object r = m.Invoke(m.IsStatic ? null : comp, vals);
            // A void method prints nothing. Any other result is printed as text, and a null result
            // becomes an empty string.
            return m.ReturnType == typeof(void) ? "" : "" + r;
        }
        // No such method: with no arguments, a field or property is read (lists shown item by item).
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        // Only a call with no arguments falls back to reading a member, and a field is tried
        // before a property.
        FieldInfo f = args.Length == 0 ? comp.GetType().GetField(method, all) : null;
        PropertyInfo p = args.Length == 0 && f == null ? comp.GetType().GetProperty(method, all) : null;
        if (f != null || p != null)
        {
            object v = f != null ? f.GetValue(f.IsStatic ? null : comp) : p.GetValue(p.GetMethod.IsStatic ? null : comp);
            // Collections print as comma-separated items. Strings are excluded because they are
            // also enumerable.
            return v is System.Collections.IEnumerable e && !(v is string) ? string.Join(", ", e.Cast<object>()) : "" + v;
        }
        return "no " + compName + "." + method + " taking those " + args.Length + " argument(s)";
    }

    /// <summary>
    /// Converts one typed word to a parameter type and returns false when it cannot, which makes
    /// Call skip that overload. Numbers use the invariant culture, so "0.5" parses under any
    /// locale.
    /// </summary>
    static bool Convert(string s, Type t, out object v)
    {
        v = null;
        CultureInfo inv = CultureInfo.InvariantCulture;
        if (t == typeof(string)) { v = s; return true; }
        if (t == typeof(int)) { int i; bool ok = int.TryParse(s, NumberStyles.Integer, inv, out i); v = i; return ok; }
        if (t == typeof(float)) { float f; bool ok = float.TryParse(s, NumberStyles.Float, inv, out f); v = f; return ok; }
        if (t == typeof(bool)) { bool b; bool ok = bool.TryParse(s, out b); v = b; return ok; }
        if (t.IsEnum) { try { v = Enum.Parse(t, s, true); return true; } catch { return false; } }
        if (t == typeof(GameObject) || t == typeof(Transform) || typeof(Component).IsAssignableFrom(t))
        {
            // Object parameters are found by name, inactive ones included, and a component
            // parameter also needs that component on the object found.
            GameObject go = FindObject(s, false);
            if (go == null) return false;
            if (t == typeof(GameObject)) v = go;
            else if (t == typeof(Transform)) v = go.transform;
            else v = go.GetComponent(t);
            return v != null;
        }
        return false;
    }

    // ---- objects ----

    static GameObject Need(List<string> a, int i, Type with)
    {
        // These exceptions become the "error:" reply in Run.
        if (a.Count <= i) throw new ArgumentException("missing object name");
        GameObject go = FindObject(a[i], false, with);
        if (go == null) throw new ArgumentException("no object " + a[i] + (with != null ? " with a " + with.Name : ""));
        return go;
    }

    /// <summary>
    /// "Name", "Parent/Name" (any depth) and an optional "#n" for the n-th match (from 0, in creation order).
    /// Active objects are preferred; unless activeOnly, an inactive one is taken when no active one matches. With a
    /// component type, only objects that have one count.
    /// </summary>
    public static GameObject FindObject(string spec, bool activeOnly, Type with = null)
    {
        // A trailing "#n" picks the n-th match: "Slot1#1" gives the second Slot1. The hash must
        // not be the first character, and a non-numeric suffix leaves the name whole with n set to
        // 0.
        int n = 0, hash = spec.LastIndexOf('#');
        if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out n)) spec = spec.Substring(0, hash);
        string[] path = spec.Split('/');
        // A path matches from the object upward without needing to reach the root, so
        // "Menu/ResumeBtn" finds any ResumeBtn whose parent is named Menu.
        List<GameObject> all = EngineHost.SceneObjects.Where(g => g && PathMatches(g.transform, path) && (with == null || g.GetComponent(with) != null)).ToList();
        List<GameObject> active = all.Where(g => g.activeInHierarchy).ToList();
        if (active.Count > n) return active[n];
        // The inactive fallback indexes the full list, active objects included.
        if (!activeOnly && all.Count > n) return all[n];
        // Else an active button by its label: the text of one of its direct children (a store card, map, room slot).
        List<GameObject> labelled = EngineHost.SceneObjects.Where(g => g && g.activeInHierarchy && g.GetComponent<Button>() != null &&
            g.transform.Cast<Transform>().Any(c => c.gameObject.activeInHierarchy && c.GetComponent<Text>() != null && c.GetComponent<Text>().text == spec)).ToList();
        // The label fallback compares the whole spec, slashes included, with the exact text of an
        // active Text child.
        return labelled.Count > n ? labelled[n] : null;
    }

    static bool PathMatches(Transform t, string[] path)
    {
        // Walks the names from last to first while climbing parents. Running out of parents before
        // the path is used up fails the match.
        for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
            if (t == null || t.name != path[i]) return false;
        return true;
    }

    // ---- screen ----

    public static string Screen()
    {
        StringBuilder sb = new StringBuilder();
        // Both passes read a snapshot of the scene objects.
        foreach (GameObject go in EngineHost.SceneObjects.ToList())
        {
            if (!go || !go.activeInHierarchy) continue;
            // When an object carries several text sources, later checks overwrite earlier ones, so
            // InputField text beats TextMeshPro text, which beats TextMesh and then Text. Disabled
            // Text and TextMeshPro are skipped.
            string text = null;
            Text t = go.GetComponent<Text>();
            if (t != null && t.enabled) text = t.text;
            TextMesh tm = go.GetComponent<TextMesh>();
            if (tm != null) text = tm.text;
            TextMeshProUGUI tp = go.GetComponent<TextMeshProUGUI>();
            if (tp != null && tp.enabled) text = tp.text;
            InputField f = go.GetComponent<InputField>();
            if (f != null) text = f.text;
            if (string.IsNullOrEmpty(text)) continue;
            // Line breaks inside the text are shown as " | " so each object stays on one line.
            sb.Append(Label(go)).Append(": ").Append(text.Replace("\n", " | ")).Append('\n');
        }
        foreach (GameObject go in EngineHost.SceneObjects.ToList())
        {
            if (!go || !go.activeInHierarchy) continue;
            TouchControl tc = go.GetComponent<TouchControl>();
            // The local player is the one with an enabled TouchControl and a PhotonView that is
            // its own. Other objects are listed only if they have NetworkPlayer or SurvivalAI.
            bool local = tc != null && tc.enabled && go.GetComponent<PhotonView>() != null && go.GetComponent<PhotonView>().isMine;
            if (go.GetComponent<NetworkPlayer>() == null && go.GetComponent<SurvivalAI>() == null && !local) continue;
            Vector3 p = go.transform.position;
            PhotonView pv = go.GetComponent<PhotonView>();
            // The owner's name is added for networked players but never for AI.
            string who = pv != null && pv.owner != null && go.GetComponent<SurvivalAI>() == null ? " '" + pv.owner.name + "'" : "";
            sb.Append(local ? "local player " : "player ").Append(go.name).Append(who)
              .Append(string.Format(CultureInfo.InvariantCulture, " at ({0:F1}, {1:F1}, {2:F1})", p.x, p.y, p.z)).Append('\n');
        }
        // Drops the final newline. The result is empty when nothing was listed.
        return sb.ToString().TrimEnd('\n');
    }

    /// <summary>A button's label child "Text" is shown as "Button/Text".</summary>
    static string Label(GameObject go)
    {
        Transform p = go.transform.parent;
        // A child named "Text" under "SendBtn" prints as "SendBtn/Text".
        return go.name == "Text" && p != null ? p.name + "/" + go.name : go.name;
    }

    // ---- parsing ----

    /// <summary>Words split on spaces; "double quotes" keep spaces inside one word.</summary>
    static List<string> Split(string line)
    {
        List<string> r = new List<string>();
        StringBuilder cur = new StringBuilder();
        bool q = false, any = false;
        // A quote mark toggles quoting and is itself dropped. Because it also sets any, a bare ""
        // gives an empty word: type ChatInput "hi there" splits into type, ChatInput and hi there.
        foreach (char ch in line.Trim())
        {
            if (ch == '"') { q = !q; any = true; }
            else if (char.IsWhiteSpace(ch) && !q) { if (any) r.Add(cur.ToString()); cur.Clear(); any = false; }
            else { cur.Append(ch); any = true; }
        }
        if (any) r.Add(cur.ToString());
        return r;
    }

    /// <summary>The text after the first n words, as typed (quotes around the whole of it dropped).</summary>
    static string Rest(string line, int n)
    {
        string s = line.Trim();
        for (int i = 0; i < n; i++)
        {
            int sp = s.IndexOf(' ');
            // Each step removes one word up to the next space, then trims the following spaces, so
            // extra spacing between words does not shift the text.
            s = sp < 0 ? "" : s.Substring(sp + 1).TrimStart();
        }
        // Only quotes around the whole remaining text are removed, so inner quotes stay.
        if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
        return s;
    }

    static float Num(string s)
    {
        // Bad text throws FormatException, which Run's catch reports.
        return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
