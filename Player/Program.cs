/*
 * Runs the game without a window: Main loads a starting scene through Start, then hands each line
 * of standard input to Run. Start makes Scenes.Build the engine's scene builder. When the start is
 * not MainMenu, it first lays the persistent Loader and locale texts that the menu would have
 * left. Run dispatches on the first word. Commands reach components through Pick (by type and
 * optional index), and member paths through Walk. Parse turns text into a parameter or member
 * type, and Show turns values back into text. Frames advances the engine and prints the active
 * scene's name whenever it differs from shownScene, which persists across calls.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// Does the engine's part: lays each scene, runs the frames and turns typed commands into the taps
/// and clicks a user makes. Usage: Player [SCENE], then one command a line on standard input.
/// </summary>
public static class Program
{
    /// <summary>
    /// The last scene name printed; it starts empty, so the first frame after a load prints that
    /// scene.
    /// </summary>
    static string shownScene = "";

    public static int Main(string[] args)
    {
        // With no argument the run starts at MainMenu, which lays its own Loader.
        Start(args.Length > 0 ? args[0] : "MainMenu");
        string line;
        // ReadLine gives null at the end of input, which ends the loop; it also stops once
        // Application.isQuitting reads true.
        while (!Application.isQuitting && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            Run(line);
        }
        return 0;
    }

    /// <summary>
    /// Loads the first scene. Any scene but the menu starts with the menu's persistent Loader and
    /// texts in place, as the menu would have left them.
    /// </summary>
    public static void Start(string scene)
    {
        // Cleared so that a second Start prints its scene even when the name matches the one shown
        // before.
        shownScene = "";
        Engine.SceneBuilder = Scenes.Build;
        // Skipped when a Loader-tagged object is already found, so repeated starts don't lay a
        // second one.
        if (scene != "MainMenu" && GameObject.FindGameObjectWithTag("Loader") == null)
        {
            GameObject loader = new GameObject("Loader");
            loader.tag = "Loader";
            loader.AddComponent<Loader>();
            // Kept across later LoadScene calls, as the menu's Loader would be.
            UnityEngine.Object.DontDestroyOnLoad(loader);
            Locale.Init();
            Locale.LoadLocalDescriptionData(JsonUtility.FromJson<DescriptionsData>(Resources.Load<TextAsset>("Langbase").text));
        }
        SceneManager.LoadScene(scene);
        // One frame lets the load take effect and prints the new scene's name.
        Frames(1);
    }

    /// <summary>Runs frames, printing each scene that becomes active.</summary>
    public static void Frames(int count)
    {
        // A count of zero or less runs no frames.
        for (int i = 0; i < count && !Application.isQuitting; i++)
        {
            Engine.Frame();
            string active = SceneManager.GetActiveScene().name;
            // Prints only on a change, so frames within one scene stay silent.
            if (active != shownScene)
            {
                shownScene = active;
                Console.WriteLine("scene: " + active);
            }
        }
    }

    /// <summary>Carries out one command; a wrong name or a throw prints an error and nothing stops.</summary>
    public static void Run(string line)
    {
        // A null separator splits on whitespace into at most two pieces, so "set
        // Map.pagesCounter.text 2 of 4" gives "set" and "Map.pagesCounter.text 2 of 4". Blank
        // lines and lines starting with # are ignored.
        string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        string rest = words.Length > 1 ? words[1].Trim() : "";
        try
        {
            switch (words[0])
            {
                case "call": Call(rest); break;
                case "tap": Tap(rest); break;
                case "set": Set(rest); break;
                case "get": Console.WriteLine(rest + ": " + Show(Walk(rest, out _, out _, out _))); break;
                case "texts": Texts(); break;
                case "axis": Axis(rest); break;
                case "click": Input.Press(); break;
                case "frames": Frames(int.Parse(rest, CultureInfo.InvariantCulture)); break;
                // Seconds become a whole number of frames: with a frame time of 0.02, "wait 0.5"
                // runs 25 frames.
                case "wait": Frames(Mathf.RoundToInt(float.Parse(rest, CultureInfo.InvariantCulture) / Engine.FrameTime)); break;
                case "quit": Application.Quit(); break;
                // An unknown word throws, and the catch below prints it like any other failure.
                default: throw new ArgumentException("unknown command " + words[0]);
            }
        }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            // The loop above unwraps reflection's TargetInvocationException, so the message shown
            // is the one the invoked method threw.
            Console.WriteLine("error: " + e.Message);
        }
    }

    static Type FindType(string name)
    {
        // The game's assembly is searched before the engine's, by simple name, and the first match
        // wins.
        foreach (Assembly a in new[] { typeof(Manager).Assembly, typeof(GameObject).Assembly })
        {
            Type t = a.GetTypes().FirstOrDefault(x => x.Name == name);
            if (t != null) return t;
        }
        throw new ArgumentException("no type " + name);
    }

    /// <summary>
    /// The first component of the type on an active object; Type[i] picks the i-th, in the order
    /// texts lists them (a list's rows).
    /// </summary>
    static Component Pick(string typeName)
    {
        // "Text[2]" becomes index 2 of type Text; with no bracket the index stays 0.
        int index = 0, bracket = typeName.IndexOf('[');
        if (bracket >= 0)
        {
            index = int.Parse(typeName.Substring(bracket + 1, typeName.IndexOf(']') - bracket - 1), CultureInfo.InvariantCulture);
            typeName = typeName.Substring(0, bracket);
        }
        Type type = FindType(typeName);
        // Matching by IsInstanceOfType lets a base class or interface name pick subclasses too; an
        // index past the count throws.
        Component[] active = UnityEngine.Object.FindObjectsOfType<Component>().Where(type.IsInstanceOfType).ToArray();
        if (index >= active.Length) throw new ArgumentException("no active " + typeName + (bracket >= 0 ? "[" + index + "]" : ""));
        return active[index];
    }

    /// <summary>Calls the public method on the active component of the type, as a wired click does.</summary>
    static void Call(string rest)
    {
        string[] parts = rest.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        // The last dot splits the type part from the method, so "Button[1].Select" picks the
        // second active Button.
        int dot = parts[0].LastIndexOf('.');
        Component target = Pick(parts[0].Substring(0, dot));
        string name = parts[0].Substring(dot + 1);
        string argText = parts.Length > 1 ? parts[1] : "";
        string[] args = argText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        MethodInfo[] methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .Where(m => m.Name == name).ToArray();
        if (methods.Length == 0) throw new ArgumentException("no method " + parts[0]);
        // An overload whose parameter count equals the argument words is chosen first. Otherwise a
        // method with one string parameter is used.
        MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length)
            ?? methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string));
        if (method == null) throw new ArgumentException(parts[0] + " takes other arguments");
        ParameterInfo[] ps = method.GetParameters();
        // A single-parameter method given other than one word receives the whole argument text:
        // Say(string) called with "hello world" gets "hello world". Otherwise each word is parsed
        // to its parameter's type.
        object[] values = ps.Length == 1 && args.Length != 1 ? new object[] { argText } : ps.Select((p, i) => Parse(args[i], p.ParameterType)).ToArray();
        method.Invoke(target, values);
    }

    static void Tap(string name)
    {
        // Matches the object's name among active buttons; the first match is used.
        GameObject go = UnityEngine.Object.FindObjectsOfType<Button>().Select(b => b.gameObject).FirstOrDefault(g => g.name == name);
        if (go == null) throw new ArgumentException("no active button " + name);
        Button button = go.GetComponent<Button>();
        // A disabled Button component is passed over without an error.
        if (button.enabled) button.onClick.Invoke();
    }

    static void Set(string rest)
    {
        string[] parts = rest.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        // Walk yields the holder of the last member, a setter for it and its declared type; the
        // value text is parsed to that type, and a missing value is parsed from "".
        Walk(parts[0], out object owner, out Action<object, object> assign, out Type type);
        // A path of only a type name has no member to assign.
        if (assign == null) throw new ArgumentException("nothing to set in " + parts[0]);
        assign(owner, Parse(parts.Length > 1 ? parts[1] : "", type));
    }

    /// <summary>Follows a dotted path of fields, properties and [i] indexes from Type's (or Type[i]'s) active component.</summary>
    static object Walk(string path, out object owner, out Action<object, object> assign, out Type type)
    {
        // For "Map.addPartButton[2].interactable", the first segment picks the component, and each
        // later segment reads one member and then at most one index.
        string[] segs = path.Split('.');
        object value = Pick(segs[0]);
        owner = null;
        assign = null;
        type = value.GetType();
        for (int s = 1; s < segs.Length; s++)
        {
            string seg = segs[s];
            int bracket = seg.IndexOf('[');
            string name = bracket < 0 ? seg : seg.Substring(0, bracket);
            // A null reached mid-path throws, naming the member it couldn't read.
            if (value == null) throw new NullReferenceException(name + " of null");
            object holder = value;
            // A field is tried before a property, public or not.
            FieldInfo f = holder.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            PropertyInfo p = f == null ? holder.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
            if (f == null && p == null) throw new ArgumentException("no member " + name);
            value = f != null ? f.GetValue(holder) : p.GetValue(holder);
            owner = holder;
            // The setter and owner are rebuilt at every step, so a set changes the final member on
            // the object that holds it.
            assign = f != null ? (o, v) => f.SetValue(o, v) : (Action<object, object>)((o, v) => p.SetValue(o, v));
            type = f != null ? f.FieldType : p.PropertyType;
            // With an index, the list becomes the owner and the setter writes that slot. The
            // element type comes from the array or from the list's first generic argument.
            if (bracket >= 0)
            {
                int index = int.Parse(seg.Substring(bracket + 1, seg.IndexOf(']') - bracket - 1), CultureInfo.InvariantCulture);
                IList list = (IList)value;
                owner = list;
                assign = (o, v) => ((IList)o)[index] = v;
                type = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                value = list[index];
            }
        }
        return value;
    }

    static object Parse(string text, Type type)
    {
        // "true"/"False" go through bool.Parse, enums by member name, and Vector3 from "(1,2.5,0)"
        // or "1,2.5,0". Other types use Convert.ChangeType in the invariant culture, so decimals
        // take a point.
        if (type == typeof(string)) return text;
        if (type == typeof(bool)) return bool.Parse(text);
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(Vector3))
        {
            float[] v = text.Trim('(', ')').Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static string Show(object value)
    {
        // Numbers print in the invariant culture; other collections print only their count, as
        // "[4]".
        if (value is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
        if (value is ICollection c && !(value is string)) return "[" + c.Count + "]";
        // A destroyed Unity object tests false and prints as null.
        return value == null || (value is UnityEngine.Object o && !o) ? "null" : value.ToString();
    }

    static void Texts()
    {
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            // Line breaks are escaped so each Text takes one output line.
            Console.WriteLine(t.name + ": " + t.text.Replace("\r", "").Replace("\n", "\\n"));
        }
    }

    static void Axis(string rest)
    {
        string[] parts = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // "axis Horizontal 1" sets that virtual axis to 1.
        CrossPlatformInputManager.SetAxis(parts[0], float.Parse(parts[1], CultureInfo.InvariantCulture));
    }
}
