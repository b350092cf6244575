// The player's typed commands (one a line): what a player does with the game, fed to the engine stand-in.
// Pointer commands work as uGUI's input module would for the object under the pointer: enter, down,
// potential drag, begin drag past the drag threshold, drag, up, click, end drag, exit; Input's mouse is
// set to match. Command output goes to Console.Out; what the game logs goes through Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Parses one typed line at a time and runs it against the loaded scene. Pointer commands keep the
/// pointers they press in s_Held between lines, so a `down` on one line and an `up` on a later line
/// act as one press, and `drag` is a `down`, a series of moves and an `up` in a single line.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Printed for any word Run does not know, including a line that was empty after trimming.
    /// </summary>
    const string Usage = "Commands: play | multiplayer | exit | down|up|click <path> <x> <y> | drag <path> <x1> <y1> <x2> <y2> | "
        + "press <path> | type <path> <text> | wait <seconds> | load <scene> | show [path] | quit";
    /// <summary>
    /// A drag moves in this many equal steps from start to end. With 8, a drag from (0,0) to (80,0)
    /// moves to x = 10, 20, …, 80, so the last step lands exactly on the end point.
    /// </summary>
    const int DragSteps = 8;

    // The pointers held down by `down` (or a drag), each until its own release; a `down` while one is
    // held adds another finger. The last one held is the one that moves.
    static readonly List<PointerEventData> s_Held = new List<PointerEventData>();

    // True once `quit` ran.
    public static bool Stopped;

    public static void Run(string line)
    {
        // The line splits at its first space. "DRAG Canvas/Board 1 2 3 4" gives command "drag",
        // lower-cased so any case works, and rest "Canvas/Board 1 2 3 4". A line without a space
        // gives an empty rest.
        line = line.Trim();
        int space = line.IndexOf(' ');
        string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        // Any exception thrown by a command is logged through Debug.LogException and does not
        // leave Run, so one failing line does not end the caller's read loop.
        try
        {
            switch (command)
            {
                case "play":
                    Play();
                    break;
                case "multiplayer":
                    Multiplayer();
                    break;
                case "exit":
                    SkillzCrossPlatform.ExitSkillz();
                    break;
                case "down":
                case "up":
                case "click":
                case "drag":
                    Pointer(command, rest);
                    break;
                case "press":
                    Press(rest);
                    break;
                case "type":
                    TypeText(rest);
                    break;
                case "wait":
                    Wait(rest);
                    break;
                case "load":
                    Load(rest);
                    break;
                case "show":
                    // Without an argument this prints the whole object tree; with a path it prints
                    // that one object's components and values.
                    Console.Out.Write(rest.Length == 0 ? Tree() : Describe(rest));
                    break;
                case "quit":
                    // This only sets the flag; the caller's loop checks it before it reads the
                    // next line, so nothing else runs on this line.
                    Stopped = true;
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // ---- buttons of the home screen ----

    static void Play()
    {
        // TransitionView.Instance is static and can be null when the home scene is not the one
        // loaded, so the command stops here instead of throwing.
        if (TransitionView.Instance == null)
        {
            Debug.LogError("play: no TransitionView in the scene");
            return;
        }
        // The game scene comes from the active config, then one second of engine time runs so the
        // transition can get going before the next command.
        TransitionView.LoadScene(true, AppModel.GameScene(AppModel.ActiveConfig));
        Engine.RunSeconds(1f);
    }

    static void Multiplayer()
    {
        // This is only a notice: the launch below still runs when the flag is off.
        if (!AppModel.SkillzEnabled)
        {
            Console.WriteLine("multiplayer: Skillz is off in the build config");
        }
        MultiplayerModel.Launch();
        Engine.RunSeconds(1f);
    }

    /// <summary>
    /// Invokes onClick directly, without pointer events, and only when the Button exists and is
    /// both active and interactable. The engine is stepped in every case where the object was
    /// found, including after an error was logged.
    /// </summary>
    static void Press(string path)
    {
        GameObject go = Resolve(path);
        if (go == null)
        {
            return;
        }
        Button button = go.GetComponent<Button>();
        if (button == null)
        {
            Debug.LogError("press: no Button on " + path);
        }
        else if (!button.IsActive() || !button.IsInteractable())
        {
            Debug.LogError("press: the Button on " + path + " is not active and interactable");
        }
        else
        {
            button.onClick.Invoke();
        }
        Engine.Step();
    }

    // Types text into a TMP_InputField as a player would: the field takes the text (onValueChanged), then
    // the editing ends (onEndEdit).
    static void TypeText(string rest)
    {
        // The first token is the path and everything after the first space is the text, with its
        // spaces kept. "type Canvas/Name Ann Lee" sets "Ann Lee", and a line with no text clears
        // the field. Unlike the pointer commands, a path with a space cannot be given here.
        int space = rest.IndexOf(' ');
        GameObject go = Resolve(space < 0 ? rest : rest.Substring(0, space));
        if (go == null)
        {
            return;
        }
        TMP_InputField field = go.GetComponent<TMP_InputField>();
        if (field == null)
        {
            Debug.LogError("type: no TMP_InputField on " + go.name);
        }
        else if (!field.IsActive() || !field.IsInteractable())
        {
            Debug.LogError("type: the TMP_InputField on " + go.name + " is not active and interactable");
        }
        else
        {
            // The text is assigned first, and onEndEdit then receives the field's own text, which
            // is what the field holds after the assignment.
            field.text = space < 0 ? "" : rest.Substring(space + 1);
            field.onEndEdit.Invoke(field.text);
        }
        Engine.Step();
    }

    static void Wait(string arg)
    {
        float seconds;
        // The invariant culture makes "0.5" parse the same everywhere. Negative values and
        // non-numbers print the usage and run nothing.
        if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0f)
        {
            Console.WriteLine("wait <seconds>");
            return;
        }
        Engine.RunSeconds(seconds);
    }

    static void Load(string scene)
    {
        // An empty name prints the usage instead of asking SceneManager for a scene called "".
        if (scene.Length == 0)
        {
            Console.WriteLine("load <scene name>");
            return;
        }
        SceneManager.LoadScene(scene);
        Engine.Step();
    }

    // ---- pointer ----

    // The coordinates are the last numeric tokens; the path is what comes before them.
    static void Pointer(string command, string rest)
    {
        // The numbers are read from the end of the line, so the path may contain spaces. For
        // "click Canvas/Start Button 540 960" the tokens are [Canvas/Start, Button, 540, 960]: the
        // two numbers are 540 and 960, and the path is joined back as "Canvas/Start Button".
        int count = command == "drag" ? 4 : 2;
        string[] tokens = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        float[] numbers = new float[count];
        // There must be more tokens than numbers, so that at least one token is left for the path.
        // Parsing stops at the first token that does not parse.
        bool ok = tokens.Length > count;
        for (int i = 0; ok && i < count; i++)
        {
            ok = float.TryParse(tokens[tokens.Length - count + i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]);
        }
        if (!ok)
        {
            Console.WriteLine(command == "drag" ? "drag <object path> <x1> <y1> <x2> <y2>" : command + " <object path> <x> <y>");
            return;
        }
        // Empty entries were dropped by the split, so runs of spaces inside a path come back as
        // single spaces.
        string path = string.Join(" ", tokens, 0, tokens.Length - count);
        GameObject target = Resolve(path);
        if (target == null)
        {
            return;
        }
        Vector2 at = new Vector2(numbers[0], numbers[1]);
        switch (command)
        {
            case "down":
                Down(target, at);
                break;
            case "up":
                Up(target, at);
                break;
            case "click":
                // A click is a `down` followed by an `up` at the same point, each with its own
                // engine step.
                Down(target, at);
                Up(target, at);
                break;
            default:
                Vector2 to = new Vector2(numbers[2], numbers[3]);
                Down(target, at);
                // Starting at i = 1 skips the press point, which Down already used, and ends at t
                // = 1, which is the `to` point itself.
                for (int i = 1; i <= DragSteps; i++)
                {
                    Move(Vector2.Lerp(at, to, (float)i / DragSteps));
                }
                Up(target, to);
                break;
        }
    }

    public static void Down(GameObject target, Vector2 position)
    {
        s_Held.RemoveAll(p => p.pointerEnter == null);   // fingers on objects of an unloaded scene
        PointerEventData data = new PointerEventData(EventSystem.current);
        // The first finger gets id -1 and each finger added while others are held gets the last
        // held id plus one: -1, 0, 1, …
        data.pointerId = s_Held.Count > 0 ? s_Held[s_Held.Count - 1].pointerId + 1 : -1;
        data.button = PointerEventData.InputButton.Left;
        data.position = position;
        data.pressPosition = position;
        data.delta = Vector2.zero;
        data.eligibleForClick = true;
        data.clickTime = Time.unscaledTime;
        data.clickCount = 1;
        Input.SetMouse(position, true);

        data.pointerEnter = target;
        // Enter is executed on the target and on each ancestor in turn, not bubbled, so every
        // object up the chain that has an enter handler receives it.
        for (Transform t = target.transform; t != null; t = t.parent)
        {
            ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
        }
        // The press goes to the first object from the target upward that handles pointer down. If
        // there is none, the click handler above the target becomes the pressed object, so an
        // object that only handles clicks can still be clicked.
        GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
        if (pressed == null)
        {
            pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
        }
        data.pointerPress = pressed;
        // rawPointerPress keeps the object actually under the pointer, while pointerPress may be
        // one of its ancestors.
        data.rawPointerPress = target;
        // The drag handler is also searched from the target upward. initializePotentialDrag is
        // sent only when such a handler exists.
        data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
        if (data.pointerDrag != null)
        {
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        }
        // The new pointer goes to the end of the list, which makes it the one Move moves.
        s_Held.Add(data);
        Engine.Step();
    }

    // The held pointer moves: drag begins once it is past the drag threshold, then each move drags.
    public static void Move(Vector2 position)
    {
        // Only the last held pointer moves. With none held, the mouse is only moved with its
        // button up and no pointer events are sent.
        PointerEventData data = s_Held.Count > 0 ? s_Held[s_Held.Count - 1] : null;
        if (data == null)
        {
            Input.SetMouse(position, false);
            Engine.Step();
            return;
        }
        // delta is measured from the previous move or the press, not from the press point.
        data.delta = position - data.position;
        data.position = position;
        Input.SetMouse(position, true);
        if (data.pointerDrag != null && !data.dragging)
        {
            // Without an EventSystem a threshold of 10 is used. With 10, a move of (6, 8) from the
            // press point gives 100 >= 100, so the drag begins.
            float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10f;
            if (!data.useDragThreshold || (position - data.pressPosition).sqrMagnitude >= threshold * threshold)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
                // When the drag handler is not the pressed object, that object gets its pointer up
                // now and loses pressPress and click eligibility, so the later release cannot
                // click it.
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
            }
        }
        // Drag events go out on every move once dragging, including the move that began the drag.
        if (data.dragging)
        {
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }
        Engine.Step();
    }

    // Release over target (of the pointer held on it, else of the last one held): up to the pressed
    // object, click when it is also the click handler under the pointer, end drag, exit.
    public static void Up(GameObject target, Vector2 position)
    {
        Release(target, position);
        Engine.Step();
    }

    static void Release(GameObject target, Vector2 position)
    {
        // The pointer released is the last one held on this target or, failing that, the last one
        // held. It leaves s_Held either way, so later moves apply to the finger held before it.
        PointerEventData data = s_Held.FindLast(p => p.pointerEnter == target) ?? (s_Held.Count > 0 ? s_Held[s_Held.Count - 1] : null);
        s_Held.Remove(data);
        if (data == null)
        {
            data = new PointerEventData(EventSystem.current);
            data.button = PointerEventData.InputButton.Left;
            data.pressPosition = position;
            data.position = position;
            data.pointerPress = ExecuteEvents.GetEventHandler<IPointerUpHandler>(target);
        }
        data.delta = position - data.position;
        data.position = position;
        Input.SetMouse(position, false);

        ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
        // A click needs the pressed object to also be the click handler found above the release
        // target, and the press to still be eligible. A release over another object, or after a
        // drag that cleared the press, sends only the up.
        GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
        if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
        }
        if (data.pointerDrag != null && data.dragging)
        {
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
        }
        // All press and drag state is cleared so the finished event data cannot act again.
        data.dragging = false;
        data.pointerDrag = null;
        data.eligibleForClick = false;
        data.pointerPress = null;
        data.rawPointerPress = null;
        GameObject entered = data.pointerEnter;
        data.pointerEnter = null;
        // Exit walks from the entered object through its ancestors, the same chain that received
        // enter in Down.
        for (Transform t = entered != null ? entered.transform : null; t != null; t = t.parent)
        {
            ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
        }
    }

    // ---- finding objects ----

    static GameObject Resolve(string path)
    {
        GameObject go = Find(path);
        if (go == null)
        {
            Console.WriteLine("No object " + path);
        }
        return go;
    }

    // "Root/Child/Grandchild" among every root object (DontDestroyOnLoad and inactive ones too), preferring
    // an object active in the hierarchy when several match.
    public static GameObject Find(string path)
    {
        // Surrounding spaces and slashes are removed: "/Canvas/Board/" gives ["Canvas", "Board"].
        // A null or empty path returns null before any search.
        string[] parts = (path ?? "").Trim().Trim('/').Split('/');
        if (parts[0].Length == 0)
        {
            return null;
        }
        List<Transform> matches = new List<Transform>();
        // Matching starts at each root, so a path always names a root object first.
        foreach (Transform root in Transform.s_Roots.ToArray())
        {
            Collect(root, parts, 0, matches);
        }
        // Matches are kept in root order and, within a root, in child order. The first one that is
        // active in the hierarchy wins; otherwise the first match is used, even when it is
        // inactive.
        foreach (Transform t in matches)
        {
            if (t.gameObject.activeInHierarchy)
            {
                return t.gameObject;
            }
        }
        return matches.Count > 0 ? matches[0].gameObject : null;
    }

    static void Collect(Transform t, string[] parts, int index, List<Transform> matches)
    {
        // Destroyed objects end the search down their branch. Names are compared exactly and
        // case-sensitively.
        if (t.gameObject.m_Destroyed || t.name != parts[index])
        {
            return;
        }
        if (index == parts.Length - 1)
        {
            matches.Add(t);
            return;
        }
        // Every child is explored, so two siblings with the same name can both lead to matches.
        for (int i = 0; i < t.childCount; i++)
        {
            Collect(t.GetChild(i), parts, index + 1, matches);
        }
    }

    // ---- show ----

    // Every root object and its children: "name [Component, ...]", two spaces a level.
    public static string Tree()
    {
        StringBuilder sb = new StringBuilder();
        foreach (Transform root in Transform.s_Roots.ToArray())
        {
            if (!root.gameObject.m_Destroyed)
            {
                AppendTree(sb, root, 0);
            }
        }
        // Destroyed roots are left out; if nothing is left, the output reads "(no objects)".
        return sb.Length > 0 ? sb.ToString() : "(no objects)\n";
    }

    static void AppendTree(StringBuilder sb, Transform t, int depth)
    {
        GameObject go = t.gameObject;
        sb.Append(' ', depth * 2).Append(go.name);
        List<string> names = new List<string>();
        foreach (Component c in go.GetComponents<Component>())
        {
            // Only Transform itself is left out of the component list; every other component, and
            // any Behaviour that is disabled, is shown.
            if (c.GetType() != typeof(Transform))
            {
                Behaviour b = c as Behaviour;
                names.Add(c.GetType().Name + (b != null && !b.enabled ? " (disabled)" : ""));
            }
        }
        if (names.Count > 0)
        {
            sb.Append(" [").Append(string.Join(", ", names)).Append(']');
        }
        if (!go.activeSelf)
        {
            sb.Append(" (inactive)");
        }
        // DontDestroyOnLoad is marked only on roots, since children move with their root.
        if (depth == 0 && go.m_DontDestroyOnLoad)
        {
            sb.Append(" (DontDestroyOnLoad)");
        }
        sb.Append('\n');
        for (int i = 0; i < t.childCount; i++)
        {
            AppendTree(sb, t.GetChild(i), depth + 1);
        }
    }

    // The object's components with their public fields and properties (and the game's [SerializeField]
    // fields), those declared on the component's own types down to the engine's core classes; matrices and
    // Unity's instancing getters (material, mesh) are left out.
    public static string Describe(string path)
    {
        GameObject go = Find(path);
        if (go == null)
        {
            return "No object " + path + "\n";
        }
        StringBuilder sb = new StringBuilder();
        // The header line shows the object's own active flag and its active state in the hierarchy
        // separately, so an active child of an inactive parent reads "(not active in hierarchy)".
        sb.Append(go.name).Append(go.activeSelf ? "" : " (inactive)").Append(go.activeInHierarchy ? "" : " (not active in hierarchy)")
            .Append(", tag ").Append(go.tag).Append(", layer ").Append(go.layer).Append('\n');
        if (go.transform.childCount > 0)
        {
            List<string> children = new List<string>();
            foreach (Transform child in go.transform)
            {
                children.Add(child.name);
            }
            sb.Append("  children: ").Append(string.Join(", ", children)).Append('\n');
        }
        // Unlike Tree, this lists every component, Transform included, each followed by its
        // members four spaces in.
        foreach (Component c in go.GetComponents<Component>())
        {
            Behaviour b = c as Behaviour;
            sb.Append("  ").Append(c.GetType().Name).Append(b != null && !b.enabled ? " (disabled)" : "").Append('\n');
            foreach (KeyValuePair<string, string> member in Members(c))
            {
                sb.Append("    ").Append(member.Key).Append(" = ").Append(member.Value).Append('\n');
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// These names are skipped for properties on any component type; fields are not checked against
    /// this set.
    /// </summary>
    static readonly HashSet<string> s_Skipped = new HashSet<string> { "material", "materials", "mesh" };

    static IEnumerable<KeyValuePair<string, string>> Members(Component c)
    {
        HashSet<string> seen = new HashSet<string>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // The walk runs from the component's own type up through its base types. DeclaredOnly
        // makes each level list just its own members, and the walk stops at the first core type,
        // so the engine's base members never show.
        for (Type type = c.GetType(); type != null && !IsCore(type); type = type.BaseType)
        {
            // The stand-in's own components show their public members; the game's also their [SerializeField] ones.
            string ns = type.Namespace ?? "";
            bool engine = ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro");
            foreach (FieldInfo f in type.GetFields(Flags))
            {
                // Auto-property backing fields, whose names contain '<', are left out. A name
                // already yielded by a more derived type hides any later member with the same
                // name.
                if (f.Name.IndexOf('<') >= 0 || !(f.IsPublic || (!engine && f.IsDefined(typeof(SerializeField), true)))
                    || !seen.Add(f.Name))
                {
                    continue;
                }
                // The values are read lazily, while Describe enumerates the members, so any getter
                // that throws is caught by ValueOf at that point.
                yield return new KeyValuePair<string, string>(f.Name, ValueOf(() => f.GetValue(c)));
            }
            foreach (PropertyInfo p in type.GetProperties(Flags))
            {
                // GetGetMethod() without an argument returns only a public getter, so properties
                // with a non-public getter are skipped, as are indexers.
                MethodInfo getter = p.GetGetMethod();
                if (getter == null || p.GetIndexParameters().Length > 0 || s_Skipped.Contains(p.Name)
                    || !seen.Add(p.Name))
                {
                    continue;
                }
                yield return new KeyValuePair<string, string>(p.Name, ValueOf(() => p.GetValue(c)));
            }
        }
    }

    static bool IsCore(Type t)
    {
        // Only these four exact types end the walk in Members; Transform, for one, lies below them
        // and keeps its own members.
        return t == typeof(UnityEngine.Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
    }

    static string ValueOf(Func<object> read)
    {
        try
        {
            return Short(read());
        }
        catch (Exception e)
        {
            // Reflection wraps a getter's exception in TargetInvocationException, so the inner
            // exception is named instead: a getter that throws NullReferenceException shows
            // "<NullReferenceException>".
            Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            return "<" + inner.GetType().Name + ">";
        }
    }

    // Short form: strings quoted, Objects by name, collections by count, numbers invariant.
    static string Short(object value)
    {
        if (value == null)
        {
            return "null";
        }
        UnityEngine.Object obj = value as UnityEngine.Object;
        // The cast to object tests the reference itself, while the Object comparison can report a
        // destroyed object as null; that case prints "null (destroyed)".
        if ((object)obj != null)
        {
            return obj == null ? "null (destroyed)" : "\"" + obj.name + "\" (" + obj.GetType().Name + ")";
        }
        string s = value as string;
        if (s != null)
        {
            return "\"" + Cut(s) + "\"";
        }
        // Arrays and other collections print only their count, for example "[12 items]", never
        // their contents.
        if (value is Array)
        {
            return "[" + ((Array)value).Length + " items]";
        }
        if (value is ICollection)
        {
            return "[" + ((ICollection)value).Count + " items]";
        }
        if (value is Delegate)
        {
            return value.GetType().Name;
        }
        if (value is IFormattable)
        {
            // Numbers are formatted with the invariant culture, so 0.5f prints "0.5" whatever the
            // machine's locale.
            return Cut(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
        }
        Type type = value.GetType();
        MethodInfo toString = type.GetMethod("ToString", Type.EmptyTypes);
        // A type that keeps object's ToString prints its short type name rather than the full name
        // that ToString would give.
        if (toString != null && toString.DeclaringType == typeof(object))
        {
            return type.Name;
        }
        return Cut(value.ToString());
    }

    static string Cut(string s)
    {
        // Line breaks become "; " so each value stays on one output line. A 150-character result
        // keeps its first 100 characters followed by "...".
        s = s.Replace("\r", "").Replace("\n", "; ");
        return s.Length > 100 ? s.Substring(0, 100) + "..." : s;
    }
}
