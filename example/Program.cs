// The host: plays Unity's part for the game's scripts. It loads the game data, builds each screen
// the way its scene would, enters the package list, runs frames, and reads commands from standard
// input, printing what is on screen after each one. Run it from the repository root.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// The assembly that holds the game's scripts; BuildScreens scans it for screen handlers, and
    /// Type resolves names typed into commands against it.
    /// </summary>
    static readonly Assembly game = typeof(Scene).Assembly;
    /// <summary>
    /// One instance per type name for non-static methods run by Call, so a later call sees the
    /// state an earlier call left behind.
    /// </summary>
    static readonly Dictionary<string, object> editors = new Dictionary<string, object>();
    /// <summary>
    /// Set while Build wires the package list, and used by the press and release commands.
    /// </summary>
    static tk2dUIItem pressItem;
    /// <summary>
    /// Set by Application.quitting; once true, the input loop stops and no further frame is run.
    /// </summary>
    static bool quit;

    public static void Main()
    {
        Application.quitting += () => quit = true;
        // This is the first read of DataContainer.Data, so it loads the JSON and restores every
        // saved record before any screen is built.
        Console.WriteLine("Game data: {0} packages, {1} quests", DataContainer.Data.packages.Length, DataContainer.Data.quests.Length);
        BuildScreens();
        // Screens must be added before this line, because Scene opens a screen by looking up its
        // name at the moment it opens; the false is the PackageScene param.
        Scene.ChangeTo("PackageScene", false);
        EngineLoop.RunFrame();
        Print();
        string line;
        // Ends on quit or at end of input, when ReadLine returns null.
        while (!quit && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                // Runs of spaces give empty words, which are dropped, so "tap  2" becomes ["tap",
                // "2"].
                Run(line.Trim().Split(' ').Where(word => word.Length > 0).ToArray());
            }
            catch (Exception e)
            {
                // Reflection wraps an exception thrown by an invoked method in
                // TargetInvocationException, so the inner one is reported; any error is printed
                // and the loop goes on.
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.WriteLine("! " + inner.GetType().Name + ": " + inner.Message);
            }
            // Each command is followed by one frame and a printout, unless it made the app quit.
            if (!quit)
            {
                EngineLoop.RunFrame();
                Print();
            }
        }
        Console.WriteLine(quit ? "The app quit." : "End of input.");
    }

    /// <summary>
    /// Every handler of these files on a GameObject named as the code names its screen.
    /// </summary>
    public static void BuildScreens()
    {
        // Only types that implement a screen interface are screens; each becomes a GameObject
        // handed to Scene.
        foreach (Type type in game.GetTypes().Where(item => typeof(IPopupWnd).IsAssignableFrom(item) || typeof(IGameScene).IsAssignableFrom(item)))
        {
            if (type.IsClass && typeof(Component).IsAssignableFrom(type))
            {
                // The screen name is the type name with every "Handler" removed, so
                // PackageSceneHandler is opened as "PackageScene".
                Scene.Add(Build(type.Name.Replace("Handler", string.Empty), type).gameObject);
            }
        }
    }

    /// <summary>
    /// A GameObject with the component, and a child object for each field the component uses,
    /// built the same way: three of each array, two in the package list.
    /// </summary>
    public static Component Build(string name, Type type)
    {
        GameObject gameObject = new GameObject(name);
        Component component = gameObject.AddComponent(type);
        // Recursion stops at components that are not MonoBehaviours, types inside a namespace, and
        // tk2d types; these get no child objects.
        if (!(component is MonoBehaviour) || type.Namespace != null || type.Name.StartsWith("tk2d"))
        {
            return component;
        }
        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            Type fieldType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
            // Keeps only fields Unity would serialize (public or [SerializeField], and not
            // [HideInInspector]) whose type, or element type, is GameObject or a Component.
            if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.IsDefined(typeof(HideInInspector))
                || !(fieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(fieldType)))
            {
                continue;
            }
            // A single field gets a one-item array, so the fill loop below handles both cases;
            // arrays get two items for PackageSceneHandler and three otherwise.
            Array items = Array.CreateInstance(fieldType, field.FieldType.IsArray ? (type == typeof(PackageSceneHandler) ? 2 : 3) : 1);
            for (int i = 0; i < items.Length; i++)
            {
                // Array items are named by field and index: a field "star" gives "star0", "star1"
                // and "star2".
                string childName = field.FieldType.IsArray ? field.Name + i : field.Name;
                // A GameObject field gets a bare object, whose transform is used for parenting; a
                // component field recurses through Build, so its own fields are filled too.
                Component child = fieldType == typeof(GameObject) ? new GameObject(childName).transform : Build(childName, fieldType);
                child.transform.parent = gameObject.transform;
                items.SetValue(fieldType == typeof(GameObject) ? (object)child.gameObject : child, i);
            }
            // A non-array field takes the single built item.
            field.SetValue(component, field.FieldType.IsArray ? items : items.GetValue(0));
        }
        // The package list needs parts that field building cannot infer: a scroll area over its
        // two pages, masks placed above and below, and a sprite on the right arrow that darkens
        // when pressed.
        PackageSceneHandler package = component as PackageSceneHandler;
        if (package != null)
        {
            package.pageX.gameObject.AddComponent<tk2dUIScrollableArea>();
            package.pageX.pages = new GameObject[] { package.pageContents0, package.pageContents1 };
            package.topMask.transform.localPosition = new Vector3(0f, 10f);
            package.bottomMask.transform.localPosition = new Vector3(0f, -10f);
            package.arrowRight.AddComponent<tk2dUIChildColorUpDown>().downColor = new Color(0.5f, 0.5f, 0.5f);
            package.arrowRight.AddComponent<tk2dSprite>();
            pressItem = package.arrowRight.GetComponent<tk2dUIItem>();
        }
        QuestCompletePopupHandler quest = component as QuestCompletePopupHandler;
        if (quest != null)
        {
            quest.particle.AddComponent<ParticleEmitter>();
        }
        return component;
    }

    static void Run(string[] words)
    {
        // The second word, or null when the command has none.
        string arg = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            case "scene":
                Scene.ChangeTo(arg, Param(arg, words.Skip(2).FirstOrDefault()));
                break;
            case "popup":
                // The callback prints the result passed to ClosePopup when this popup closes.
                Scene.QueuePopup(arg, Param(arg, words.Skip(2).FirstOrDefault()), result => Console.WriteLine("{0} closed: {1}", arg, Show(result)));
                break;
            case "close":
                // The result goes through the object conversion, so "true", "3" and "null" become
                // a bool, an int and null.
                Scene.ClosePopup(arg, Convert(words.Skip(2).FirstOrDefault(), typeof(object)));
                break;
            case "tap":
                int number;
                // A number taps the Nth package widget of the current scene, counting from 1; an
                // out-of-range number throws, and Main reports it.
                if (int.TryParse(arg, out number))
                {
                    Scene.CurrentScene().transform.GetComponentsInChildren<PackageWidgetHandler>()[number - 1].gameObject.SendMessage("OnClick");
                }
                else if (!Scene.Send(arg))
                {
                    Console.WriteLine("Nothing takes input now.");
                }
                break;
            case "back":
                if (!Scene.Send("OnEscape"))
                {
                    Console.WriteLine("Nothing takes input now.");
                }
                break;
            case "press":
                pressItem.Press();
                break;
            case "release":
                pressItem.Release();
                break;
            case "frames":
                // Runs N-1 frames because Main runs one more after the command, so "frames 5"
                // advances five frames in all.
                for (int i = 1; i < int.Parse(arg); i++)
                {
                    EngineLoop.RunFrame();
                }
                break;
            case "set":
                // A missing value throws here, and the error is reported by Main.
                Set(arg, words[2]);
                break;
            case "call":
                Call(arg, words.Skip(2).ToArray());
                break;
            default:
                Console.WriteLine("Unknown command. Commands: scene NAME [param], popup NAME [param], close NAME [result], tap METHOD|N, back, press, release, frames N, set PATH VALUE, call Type.Method [args]");
                break;
        }
    }

    /// <summary>
    /// A param typed the way the screens outside these files pass it.
    /// </summary>
    static object Param(string screen, string text)
    {
        // This popup takes a pair, mode and payload: "all" pairs with widgets for quests that are
        // cleared but not yet received, and any other text with the quest at that index.
        if (screen == "QuestCompletePopup")
        {
            if (text == "all")
            {
                QuestCompleteWidgetHandler[] widgets = DataContainer.Data.quests.Where(item => item.record.isClear && !item.record.isRecive)
                    .Select(item => { QuestCompleteWidgetHandler widget = Widget.Create<QuestCompleteWidgetHandler>(); widget.data = item; return widget; }).ToArray();
                return new object[] { "all", widgets };
            }
            // With no text, int.Parse throws, so "self" needs an index.
            return new object[] { "self", DataContainer.Data.quests[int.Parse(text)] };
        }
        if (screen == "QuestNonCompletePopup")
        {
            return DataContainer.Data.quests[int.Parse(text)];
        }
        // "rotate" or "true" gives true and any other word false; with no word this falls through
        // to Convert and gives null.
        if (screen == "PackageScene" && text != null)
        {
            return text == "rotate" || text == "true";
        }
        if (screen == "DailyRewardPopup")
        {
            // The param is a GameType name, TRIANGLE when none is given.
            return Enum.Parse(typeof(GameType), text ?? "TRIANGLE");
        }
        return Convert(text, typeof(object));
    }

    static object Convert(string text, Type type)
    {
        // The word "null" lets a command pass null explicitly.
        if (text == null || text == "null")
        {
            return null;
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, text);
        }
        if (type == typeof(int[][]))
        {
            // Rows are split on '/' and cells on ',', so "1,2/3" gives [[1,2],[3]].
            return text.Split('/').Select(row => row.Split(',').Select(int.Parse).ToArray()).ToArray();
        }
        if (type == typeof(object))
        {
            bool flag;
            int value;
            // Tries bool first, then int, else keeps the text: "True" gives true, "7" gives 7,
            // "abc" stays "abc".
            return bool.TryParse(text, out flag) ? flag : int.TryParse(text, out value) ? (object)value : text;
        }
        if (type == typeof(string) || type.IsPrimitive)
        {
            // The invariant culture makes "0.5" parse the same on any system locale.
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        // Any other type is read as a path, such as "data.quests[0]".
        return Evaluate(text);
    }

    /// <summary>
    /// A value by its path: "data" is the game data, any other first word a type of the game;
    /// then fields and properties, with [i] for an array item.
    /// </summary>
    static object Evaluate(string path)
    {
        object target = null;
        // Type stays null until the first word has been resolved; target stays null while static
        // members are being read.
        Type type = null;
        foreach (string part in path.Split('.'))
        {
            string name = part.Split('[')[0];
            if (type == null)
            {
                if (name == "data")
                {
                    target = DataContainer.Data;
                }
                else
                {
                    // A type name yields no value itself, so the next part is read as a static
                    // member, with target null.
                    type = Type(name);
                    continue;
                }
            }
            else
            {
                target = Find(type, name).GetValue(target);
            }
            if (part.Contains('['))
            {
                // An index reads one list item, so "data.packages[1].levels[0]" takes the second
                // package, then its first level.
                target = ((IList)target)[int.Parse(part.Split('[', ']')[1])];
            }
            // Later parts are looked up on the runtime type of the value just read; a null value
            // throws here.
            type = target.GetType();
        }
        // A bare type name returns the Type itself, which Set takes to mean a static member.
        return target ?? type;
    }

    static void Set(string path, string value)
    {
        // The path splits at its last dot: in "data.userdata.record.allMoveCount" the object is
        // the record and the member is allMoveCount; a path with no dot throws on the Substring.
        int dot = path.LastIndexOf('.');
        object target = Evaluate(path.Substring(0, dot));
        Type type = target as Type ?? target.GetType();
        Member member = Find(type, path.Substring(dot + 1));
        // The text is converted to the member's declared type, so "5" becomes an int for an int
        // field.
        member.SetValue(target is Type ? null : target, Convert(value, member.MemberType));
    }

    /// <summary>
    /// Calls a method the way a screen outside these files or the level editor does. The level
    /// editor's methods run on one editor, kept between calls.
    /// </summary>
    static void Call(string name, string[] args)
    {
        int dot = name.LastIndexOf('.');
        Type type = Type(name.Substring(0, dot));
        // Takes the first public method with this name whose required parameters fit the given
        // count and whose total parameters cover it; among overloads that both fit, whichever
        // GetMethods returns first wins.
        MethodInfo method = type.GetMethods().FirstOrDefault(item => item.Name == name.Substring(dot + 1)
            && item.GetParameters().Count(parameter => !parameter.IsOptional) <= args.Length && item.GetParameters().Length >= args.Length);
        if (method == null)
        {
            throw new ArgumentException("No method " + name + " taking " + args.Length + " arguments");
        }
        ParameterInfo[] parameters = method.GetParameters();
        // Missing trailing arguments take the parameters' default values.
        object[] values = parameters.Select((parameter, i) => i < args.Length ? Convert(args[i], parameter.ParameterType) : parameter.DefaultValue).ToArray();
        object target = null;
        // An instance method runs on the instance stored under the type name, created once with
        // its parameterless constructor.
        if (!method.IsStatic && !editors.TryGetValue(type.Name, out target))
        {
            editors[type.Name] = target = Activator.CreateInstance(type);
        }
        object result = method.Invoke(target, values);
        if (type == typeof(EditGenerator))
        {
            // The game reads what the editor wrote when it loads its data again.
            DataContainer<Data.Root>.Data = null;
        }
        // A void method prints nothing.
        if (method.ReturnType != typeof(void))
        {
            Console.WriteLine("= " + Show(result));
        }
    }

    static Type Type(string name)
    {
        // Matches the simple name only, so the first type with that name in the assembly is used,
        // whatever its namespace.
        Type type = game.GetTypes().FirstOrDefault(item => item.Name == name);
        if (type == null)
        {
            throw new ArgumentException("No type " + name);
        }
        return type;
    }

    /// <summary>
    /// A field or property found by Find; when a field is set it is used, otherwise the property.
    /// </summary>
    class Member
    {
        public FieldInfo fieldInfo;
        public PropertyInfo propertyInfo;

        public System.Type MemberType { get { return fieldInfo != null ? fieldInfo.FieldType : propertyInfo.PropertyType; } }
        public object GetValue(object target) { return fieldInfo != null ? fieldInfo.GetValue(target) : propertyInfo.GetValue(target); }
        public void SetValue(object target, object value) { if (fieldInfo != null) fieldInfo.SetValue(target, value); else propertyInfo.SetValue(target, value); }
    }

    static Member Find(Type type, string name)
    {
        // Only public members, static or instance, including inherited statics; private members
        // cannot be read or set this way.
        BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
        Member member = new Member { fieldInfo = type.GetField(name, flags), propertyInfo = type.GetProperty(name, flags) };
        if (member.fieldInfo == null && member.propertyInfo == null)
        {
            throw new ArgumentException("No member " + name + " on " + type.Name);
        }
        return member;
    }

    static string Show(object value)
    {
        // Strings are excluded, since a string is itself enumerable; any other collection prints
        // as a bracketed list, item by item.
        if (value is IEnumerable && !(value is string))
        {
            return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Show)) + "]";
        }
        Data.Quest quest = value as Data.Quest;
        if (quest != null)
        {
            // A quest is shown by its index in the loaded data, so "quest 3"; a quest not found in
            // the current array gives -1.
            return "quest " + Array.IndexOf(DataContainer.Data.quests, quest);
        }
        QuestCompleteWidgetHandler widget = value as QuestCompleteWidgetHandler;
        // A quest widget is shown as the quest it holds.
        return widget != null ? Show(widget.data) : value == null ? "null" : value.ToString();
    }

    /// <summary>
    /// The screen: the scene, the open and queued popups and the overlays with their params, what
    /// each open screen shows, then the coins and the sign-in.
    /// </summary>
    static void Print()
    {
        Scene.Screen scene = Scene.Current;
        Console.WriteLine("Scene: {0} ({1})", scene.name, Show(scene.param));
        PrintScreen(scene.gameObject);
        foreach (Scene.Screen popup in Scene.Popups)
        {
            // Queued popups are listed without their contents; only the open one is printed in
            // full.
            Console.WriteLine("Popup{0}: {1} ({2})", popup.isOpen ? string.Empty : " queued", popup.name, Show(popup.param));
            if (popup.isOpen)
            {
                PrintScreen(popup.gameObject);
            }
        }
        foreach (Scene.Screen overlay in Scene.Overlays)
        {
            Console.WriteLine("Overlay: {0} ({1})", overlay.name, Show(overlay.param));
        }
        // Coins are the wallet's "blockcoin" item count.
        Console.WriteLine("Coins: {0}  Signed in: {1}", PriveLio.Wallet.GetItemCount("blockcoin"), FacebookSync.IsLogin() ? "yes" : "no");
        Console.WriteLine();
    }

    static void PrintScreen(GameObject screen)
    {
        // A screen opened under a name that has no object prints nothing.
        if (screen == null)
        {
            return;
        }
        List<string> shown = new List<string>();
        // Skip(1) drops the screen's root, so only its descendants are read.
        foreach (Transform node in screen.transform.GetComponentsInChildren<Transform>().Skip(1))
        {
            tk2dTextMesh text = node.GetComponent<tk2dTextMesh>();
            tk2dSprite sprite = node.GetComponent<tk2dSprite>();
            PackageWidgetHandler package = node.GetComponent<PackageWidgetHandler>();
            if (package != null)
            {
                // Widgets are numbered by how many came before, counting from 1; stars are cleared
                // levels over all levels.
                Console.WriteLine("  {0}. {1} on page {2}: {3}, {4}/{5} stars", shown.Count(item => item.StartsWith("pack")) + 1, package.data.name,
                    node.parent.name == "pageContents1" ? 2 : 1, package.data.record.isLocked ? "locked" : "open", package.data.ClearCount(), package.data.levels.Length);
                shown.Add("pack");
            }
            else if (text != null)
            {
                // Newlines in a text are shown as " / " to keep each entry on one line.
                Console.WriteLine("  {0}: \"{1}\"", node.name, text.text.Replace("\n", " / "));
            }
            else if (sprite != null && (sprite.spriteName != null || sprite.color.r != 1f))
            {
                Console.WriteLine("  {0}: {1}", node.name, sprite.spriteName ?? sprite.color.ToString());
            }
            else if (node.parent.gameObject == screen && node.name != "cam")
            {
                shown.Add(node.name);
            }
        }
        // The "pack" entries only serve the count above, so they are left out of this line.
        Console.WriteLine("  shown: " + string.Join(", ", shown.Where(item => item != "pack")));
        tk2dUIScrollPage pages = screen.transform.GetComponentsInChildren<tk2dUIScrollPage>().FirstOrDefault();
        if (pages != null)
        {
            // PageIndex counts from 0 and is printed from 1.
            Console.WriteLine("  page {0} of {1}", pages.PageIndex + 1, pages.pages.Length);
        }
    }
}
