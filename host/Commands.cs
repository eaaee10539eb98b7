/*
 * Runs one text command at a time against the live scene, using reflection to call methods, set
 * members, send clicks and print the object tree. Run splits off the command word and hands the
 * rest to a handler. Call and Set both go through Resolve, which finds a type with TryFindType and
 * an object with FirstActive or a static member chain. Convert and TryConvert then turn the text
 * words into typed values. Any failure becomes one "error:" line instead of an exception. Every
 * Run stores its writer in a field, so the handlers write to whichever writer the latest Run call
 * received.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandIn;
using Object = UnityEngine.Object;

/// <summary>
/// The start's commands: load, run, call, click, set, show, server, quit (README.md).
/// </summary>
public sealed class Commands
{
    /// <summary>
    /// The lookups include non-public and static members, so commands can reach private members of
    /// the game's types; Set narrows this for members declared outside SystemSFX's assembly.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    public bool Quit { get; private set; }
    /// <summary>The game server stand-in, which `server down` and `server up` stop and start.</summary>
    public GameServer.Server Server { get; set; }
    /// <summary>
    /// Assigned at the start of every Run; Call, Click, Show and Print write through it.
    /// </summary>
    TextWriter output;

    public void Run(string line, TextWriter output)
    {
        this.output = output;
        line = line.Trim();
        // Blank lines and lines starting with # return before the try, so they also skip the
        // Player.EndOfFrame call at the end.
        if (line.Length == 0 || line.StartsWith("#")) return;
        // Splits only at the first space or tab: "call Foo.Bar 1 2" gives "call" and "Foo.Bar 1
        // 2".
        string[] parts = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = parts.Length > 1 ? parts[1].Trim() : "";
        try
        {
            switch (parts[0])
            {
                case "load": Load(rest); break;
                // The invariant culture makes "0.5" parse the same in any locale; an empty or
                // non-numeric argument throws FormatException, which is reported below.
                case "run": Player.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "call": Call(rest); break;
                case "click": Click(rest); break;
                case "set": Set(rest); break;
                case "show": Show(rest); break;
                // "up" sets true and "down" sets false; any other word throws and is reported as
                // an error line.
                case "server": Server.Up = rest == "up" || (rest == "down" ? false : throw new ArgumentException("server up|down")); break;
                case "quit": Quit = true; break;
                default: output.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception e) when (!(e is OutOfMemoryException))
        {
            // Methods invoked by reflection wrap what they throw in TargetInvocationException;
            // unwrapping it reports the game's own exception type and message.
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // The first non-empty stack trace line is the innermost frame, so the error line shows
            // where the exception was thrown.
            string at = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
            output.WriteLine("error: " + e.GetType().Name + ": " + e.Message + (at.Length > 0 ? " " + at : ""));
        }
        // Reached after every non-comment line, including failed and unknown commands.
        Player.EndOfFrame();
    }

    static void Load(string scene)
    {
        // A number loads by build index, so "load 3" loads index 3 and a scene actually named "3"
        // cannot be loaded by name.
        if (int.TryParse(scene, out int index)) Application.LoadLevel(index);
        else Application.LoadLevel(scene);
    }

    // ---- call TYPE.METHOD [ARG...] ----------------------------------------------------------

    void Call(string rest)
    {
        string[] words = Words(rest);
        // The method name is whatever follows the last dot; the part before it goes to Resolve:
        // "A.B.Start" gives path "A.B" and method "Start".
        int dot = words[0].LastIndexOf('.');
        if (dot < 0) throw new ArgumentException("call TYPE.METHOD [ARG...]");
        object target = Resolve(words[0].Substring(0, dot), out Type type);
        string name = words[0].Substring(dot + 1);
        string[] args = words.Skip(1).ToArray();
        // The OrderBy puts instance overloads ahead of static ones. The first overload that
        // accepts the argument words is invoked and the loop returns; instance overloads are
        // skipped when Resolve found no object.
        foreach (MethodInfo m in type.GetMethods(Any).Where(m => m.Name == name).OrderBy(m => m.IsStatic ? 1 : 0))
        {
            if (!m.IsStatic && target == null) continue;
            ParameterInfo[] ps = m.GetParameters();
            object[] values = Convert(ps, args);
            // A null from Convert means these parameters cannot take the given words, so the next
            // overload is tried.
            if (values == null) continue;
            object result = m.Invoke(m.IsStatic ? null : target, values);
            // A returned IEnumerator is started as a coroutine instead of being printed. It runs
            // on the target when that is a MonoBehaviour, otherwise on the hidden runner, as
            // happens for static methods and plain-class targets.
            if (result is IEnumerator routine)
            {
                MonoBehaviour runner = (target as MonoBehaviour) ?? CoroutineRunner();
                runner.StartCoroutine(routine);
            }
            else if (m.ReturnType != typeof(void)) output.WriteLine(Describe(result));
            // Invoke writes out-parameter results back into values, and they are printed here as
            // "name = value".
            for (int i = 0; i < ps.Length; i++)
                if (ps[i].IsOut) output.WriteLine(ps[i].Name + " = " + Describe(values[i]));
            return;
        }
        // If no object was found but an instance method of that name exists, the message names the
        // missing object; otherwise the arguments were the problem.
        throw new MissingMethodException(target == null && type.GetMethods(Any).Any(m => m.Name == name && !m.IsStatic)
            ? "no active " + type.Name : type.Name + "." + name + " takes other arguments");
    }

    /// <summary>
    /// What a call or set acts on: the first active TYPE (or the singleton of a plain class); or,
    /// for TYPE.MEMBER[.MEMBER...], the value that static member chain leads to.
    /// </summary>
    static object Resolve(string path, out Type type)
    {
        int nth = 1;
        int hash = path.IndexOf('#');
        // "Enemy#2" picks the second active Enemy. Because hash must be greater than 0, a leading
        // # is not treated as a selector.
        if (hash > 0)
        {
            nth = int.Parse(path.Substring(hash + 1), CultureInfo.InvariantCulture);
            path = path.Substring(0, hash);
        }
        string[] parts = path.Split('.');
        // Tries the longest prefix as a type first. For "A.B.C" it tries type "A.B.C", then type
        // "A.B" with member C, then type "A" with members B.C, so a namespace-qualified type name
        // wins over a member chain.
        for (int n = parts.Length; n > 0; n--)
        {
            Type t = TryFindType(string.Join(".", parts.Take(n)));
            if (t == null) continue;
            type = t;
            // The #N selector only applies when the whole path is a type; when members follow, the
            // first one is read on the type itself.
            object value = n == parts.Length ? FirstActive(t, nth) : null;
            for (int i = n; i < parts.Length; i++)
            {
                const BindingFlags flags = Any;
                FieldInfo f = type.GetField(parts[i], flags);
                PropertyInfo p = f == null ? type.GetProperty(parts[i], flags) : null;
                if (f == null && p == null) throw new MissingMemberException(type.Name + "." + parts[i]);
                // An instance member is read from the value reached so far, or for the first
                // member from FirstActive(type), where #N is ignored.
                object holder = (f != null ? f.IsStatic : p.GetGetMethod(true).IsStatic) ? null : (value ?? FirstActive(type));
                value = f != null ? f.GetValue(holder) : p.GetValue(holder);
                // A null link stops the chain with a message naming the path up to that member.
                if (value == null) throw new NullReferenceException(string.Join(".", parts.Take(i + 1)) + " is null");
                // Later members are looked up on the runtime type of the value, not on the
                // declared member type.
                type = value.GetType();
            }
            // For a bare type with no active instance this returns null with type set, so Call and
            // Set can then use only static members.
            return value;
        }
        throw new TypeLoadException("no type " + path);
    }

    static MonoBehaviour CoroutineRunner()
    {
        // GameObject.Find sees only active objects. The runner is created once and kept across
        // scene loads, so coroutines started by call survive a later load.
        GameObject go = GameObject.Find("(host coroutines)");
        if (go == null)
        {
            go = new GameObject("(host coroutines)") { hideFlags = HideFlags.HideInHierarchy };
            Object.DontDestroyOnLoad(go);
            go.AddComponent<HostCoroutines>();
        }
        return go.GetComponent<HostCoroutines>();
    }

    /// <summary>The arguments as the parameters' types: out parameters take none, a params array the rest.</summary>
    static object[] Convert(ParameterInfo[] ps, string[] args)
    {
        object[] values = new object[ps.Length];
        // a counts the argument words used so far; values stays in parameter order for Invoke.
        int a = 0;
        for (int i = 0; i < ps.Length; i++)
        {
            ParameterInfo p = ps[i];
            // An out parameter uses no word, and its slot stays null until Invoke fills it.
            if (p.IsOut) continue;
            // A params array takes every remaining word: with (int x, params int[] r) and words "1
            // 2 3", x is 1 and r is [2, 3].
            if (p.IsDefined(typeof(ParamArrayAttribute)))
            {
                Type et = p.ParameterType.GetElementType();
                Array extra = Array.CreateInstance(et, Math.Max(0, args.Length - a));
                for (int j = 0; a < args.Length; j++, a++)
                {
                    if (!TryConvert(args[a], et, out object v)) return null;
                    extra.SetValue(v, j);
                }
                values[i] = extra;
                continue;
            }
            // When the words run out, an optional parameter takes its default; a required one
            // rejects this overload.
            if (a >= args.Length)
            {
                if (!p.IsOptional) return null;
                values[i] = p.DefaultValue;
                continue;
            }
            if (!TryConvert(args[a++], p.ParameterType, out values[i])) return null;
        }
        // Leftover words also reject the overload, so "call T.M 1 2" does not match M(int).
        return a == args.Length ? values : null;
    }

    static bool TryConvert(string text, Type t, out object value)
    {
        value = null;
        try
        {
            // The word "null" gives a null string, so there is no way to pass the literal text
            // "null".
            if (t == typeof(string)) value = text == "null" ? null : text;
            else if (t.IsEnum) value = Enum.Parse(t, text, true);
            else if (t == typeof(bool)) value = bool.Parse(text);
            else if (t == typeof(GameObject)) value = GameObject.Find(text);
            else if (typeof(Component).IsAssignableFrom(t)) value = GameObject.Find(text)?.GetComponent(t);
            else if (t.IsPrimitive || t == typeof(decimal)) value = System.Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            else if (t.IsArray && t.GetElementType() == typeof(string)) value = text.Split(',');
            else if (t == typeof(List<int>)) value = text.Length == 0 ? new List<int>() : text.Split(',').Select(int.Parse).ToList();
            else if (t.IsValueType && t.GetConstructor(new[] { typeof(int), typeof(int) }) != null && text.Contains(','))
                value = Activator.CreateInstance(t, text.Split(',').Select(int.Parse).Cast<object>().ToArray());
            else if (t == typeof(List<string>)) value = text.Split(',').ToList();
            else if (text == "new" && t.IsClass && t.GetConstructor(Type.EmptyTypes) != null) value = Activator.CreateInstance(t);
            else return text == "null" && !t.IsValueType;
            return true;
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { return false; }
    }

    // ---- click NAME -------------------------------------------------------------------------

    /// <summary>What NGUI's camera does with a click (on NAME#N: the Nth active object of that name): UIEventListener.onClick, each UIButton's onClick, then OnClick;
    /// then what Unity sends an object under the pointer: OnMouseDown and OnMouseUp.</summary>
    void Click(string name)
    {
        int hash = name.LastIndexOf('#'), nth;
        // With a numeric "#N" suffix the Nth active object of that name is taken, in the order
        // FindObjectsOfType returns them; otherwise the whole text, # included, goes to
        // GameObject.Find.
        GameObject go = hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)
            ? UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name == name.Substring(0, hash)).ElementAtOrDefault(nth - 1)
            : GameObject.Find(name);
        if (go == null) { output.WriteLine("no active object " + name); return; }
        UIButton[] buttons = go.GetComponents<UIButton>();
        // A single disabled UIButton on the object cancels the whole click, so no handler is
        // reached.
        if (buttons.Any(b => !b.isEnabled)) { output.WriteLine(name + " is disabled"); return; }
        UIEventListener listener = go.GetComponents<UIEventListener>().FirstOrDefault();
        if (listener != null && listener.onClick != null) listener.onClick(go);
        foreach (UIButton b in buttons)
        {
            // UIButton.current is set while each button's delegates run so they can see which
            // button fired; it is reset to null afterwards.
            UIButton.current = b;
            EventDelegate.Execute(b.onClick);
            UIButton.current = null;
        }
        // Each check uses Unity's overloaded bool, so if an earlier handler destroyed the object
        // the remaining messages are skipped.
        if (go) go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        if (go) go.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
        if (go) go.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
    }

    // ---- set TYPE.FIELD VALUE ---------------------------------------------------------------

    void Set(string rest)
    {
        // The path is split from the value at the first space; a value fully enclosed in double
        // quotes loses its quotes, and a missing value becomes "".
        string[] parts = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string text = parts.Length > 1 ? Unquote(parts[1].Trim()) : "";
        int dot = parts[0].LastIndexOf('.');
        object target = Resolve(parts[0].Substring(0, dot), out Type type);
        string name = parts[0].Substring(dot + 1);
        FieldInfo field = type.GetField(name, Any);
        PropertyInfo prop = field == null ? type.GetProperty(name, Any) : null;
        if (field == null && prop == null) throw new MissingFieldException(type.Name + "." + name);
        // A stand-in's own levers (Biller.Paid) are out of reach, as they are of the game's code: only its public members.
        if ((field != null ? field.DeclaringType : prop.DeclaringType).Assembly != typeof(SystemSFX).Assembly
            && !(field != null ? field.IsPublic : prop.GetSetMethod() != null))
            throw new MemberAccessException(type.Name + "." + name + " is the stand-in's own");
        // Whether a property counts as static is read from its getter.
        bool isStatic = field != null ? field.IsStatic : prop.GetGetMethod(true).IsStatic;
        if (!isStatic && target == null) throw new MissingMemberException("no active " + type.Name);
        object holder = isStatic ? null : target;
        object current = field != null ? field.GetValue(holder) : prop.GetValue(holder);
        // When the member holds one of these controls, the text goes into the control's value and
        // the member itself is left unchanged, so the control's onChange delegates fire. For
        // example, "set Form.name Bob" types Bob into the input.
        switch (current)
        {
            case UIInput input: input.value = text; return;
            case UIToggle toggle: toggle.value = bool.Parse(text); return;
            case UIPopupList list: list.value = text; return;
            case UIProgressBar bar: bar.value = float.Parse(text, CultureInfo.InvariantCulture); return;
        }
        Type vt = field != null ? field.FieldType : prop.PropertyType;
        // Conversion follows TryConvert, so "null" clears a reference and the name of an absent
        // object assigns null.
        if (!TryConvert(text, vt, out object value)) throw new FormatException("\"" + text + "\" is no " + vt.Name);
        if (field != null) field.SetValue(holder, value); else prop.SetValue(holder, value);
    }

    // ---- show [NAME] ------------------------------------------------------------------------

    void Show(string name)
    {
        if (name.Length > 0)
        {
            GameObject go = GameObject.Find(name);
            if (go == null) { output.WriteLine("no active object " + name); return; }
            Print(go, 0);
            return;
        }
        // Without a name, every active root from Player.Roots is printed.
        foreach (GameObject root in Player.Roots)
            if (root.activeInHierarchy) Print(root, 0);
    }

    void Print(GameObject go, int depth)
    {
        // Hidden objects, such as the coroutine and tween runners, are left out together with
        // their children.
        if ((go.hideFlags & HideFlags.HideInHierarchy) != 0) return;
        List<string> parts = new List<string>();
        foreach (Component c in go.GetComponents<Component>())
        {
            // Transform is skipped because every object has one.
            if (c is Transform) continue;
            string text = Text(c);
            parts.Add(text == null ? c.GetType().Name : c.GetType().Name + " " + text);
        }
        // Two spaces of indent per level, e.g. `Panel [UILabel "Hi", UIButton disabled]`.
        output.WriteLine(new string(' ', depth * 2) + go.name + (parts.Count > 0 ? " [" + string.Join(", ", parts) + "]" : ""));
        foreach (Transform child in go.transform)
            if (child.gameObject.activeSelf) Print(child.gameObject, depth + 1);
    }

    static string Text(Component c)
    {
        switch (c)
        {
            // The widget cases come first because a later case would also match them. A null
            // result prints only the type name.
            case UILabel l: return Quote(l.text) + Alpha(l);
            case UIInput i: return Quote(i.value);
            case UISprite s: return s.spriteName.Length > 0 ? Quote(s.spriteName) + Alpha(s) : null;
            case UIToggle t: return t.value ? "on" : "off";
            case UIPopupList p: return Quote(p.value);
            case UIProgressBar b: return b.value.ToString("0.##", CultureInfo.InvariantCulture);
            // UIButton reports its own isEnabled rather than the plain enabled flag that the
            // Behaviour case below would use.
            case UIButton b: return b.isEnabled ? null : "disabled";
            case Behaviour b: return b.enabled ? null : "disabled";
        }
        return null;
    }

    // ---- helpers ----------------------------------------------------------------------------

    static string Alpha(UIWidget w) { return w.alpha < 1f ? " alpha " + w.alpha.ToString("0.00", CultureInfo.InvariantCulture) : ""; }
    /// <summary>
    /// Carriage returns are dropped and newlines are written as \n, so every object stays on one
    /// output line.
    /// </summary>
    static string Quote(string s) { return "\"" + (s ?? "").Replace("\r", "").Replace("\n", "\\n") + "\""; }
    /// <summary>
    /// Quotes are removed only when they open and close the whole string.
    /// </summary>
    static string Unquote(string s) { return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s; }

    /// <summary>
    /// Whitespace separates words, and a double-quoted span is one word without its quotes:
    /// `Foo.Bar "a b" 3` gives Foo.Bar, a b and 3. An unclosed quote runs to the end, and there are
    /// no escapes.
    /// </summary>
    static string[] Words(string s)
    {
        List<string> words = new List<string>();
        int i = 0;
        while (i < s.Length)
        {
            if (char.IsWhiteSpace(s[i])) { i++; continue; }
            if (s[i] == '"')
            {
                int end = s.IndexOf('"', i + 1);
                if (end < 0) end = s.Length;
                words.Add(s.Substring(i + 1, end - i - 1));
                i = end + 1;
                continue;
            }
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i])) i++;
            words.Add(s.Substring(start, i - start));
        }
        return words.ToArray();
    }

    /// <summary>A returned value: text as it is, numbers and engine objects by name, data objects as JSON.</summary>
    static string Describe(object value)
    {
        if (value == null) return "null";
        if (value is string s) return s;
        // A destroyed Unity object tests false and is printed as "null".
        if (value is Object o) return o ? o.name : "null";
        Type t = value.GetType();
        if (t.IsPrimitive || t.IsEnum || value is decimal) return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        return LitJson.JsonMapper.ToJson(value);
    }

    /// <summary>A type by name: the game's first, then the stand-ins' (nested types as Outer.Inner).</summary>
    static Type TryFindType(string name)
    {
        // The first pass matches full names, with nested types written Outer.Inner, in both
        // assemblies before the second pass tries plain names of top-level types. A full match in
        // the second assembly therefore beats a plain-name match in the first.
        IEnumerable<Assembly> assemblies = new[] { typeof(SystemSFX).Assembly, typeof(Object).Assembly };
        foreach (Assembly a in assemblies)
            foreach (Type t in a.GetTypes())
                if (t.FullName == name || t.FullName.Replace('+', '.') == name) return t;
        foreach (Assembly a in assemblies)
            foreach (Type t in a.GetTypes())
                if (t.Name == name && !t.IsNested) return t;
        return null;
    }

    /// <summary>The first active component of the type; for a plain class, its singleton (instance or GetInstance()).</summary>
    static object FirstActive(Type type, int nth = 1)
    {
        if (!typeof(Component).IsAssignableFrom(type))
        {
            PropertyInfo p = type.GetProperty("instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            // A static instance property of exactly this type is returned even when it holds null,
            // so the field and GetInstance are then never tried.
            if (p != null && p.PropertyType == type) return p.GetValue(null);
            FieldInfo f = type.GetField("instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (f != null && f.FieldType == type && f.GetValue(null) != null) return f.GetValue(null);
            MethodInfo g = type.GetMethod("GetInstance", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
            return g != null && g.ReturnType == type ? g.Invoke(null, null) : null;
        }
        // Components are searched depth-first from Player.Roots. nth counts down, so nth 2 returns
        // the second matching component.
        foreach (GameObject root in Player.Roots)
            foreach (Component c in root.GetComponentsInChildren<Component>())
                if (type.IsInstanceOfType(c) && --nth == 0) return c;
        return null;
    }
}

/// <summary>Runs the coroutines that a static method called by the host returns.</summary>
public sealed class HostCoroutines : MonoBehaviour { }
