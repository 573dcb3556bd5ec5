/*
 * Drives the game from typed text commands, one line at a time. Start resets the engine loop,
 * registers every scene with its root component types and loads the bootstrap scene. It then steps
 * frames until a GameManager instance exists, after which Execute handles lines. Commands either
 * advance frames (frames, wait), feed input (action, hover) or reach into loaded objects by
 * reflection (call, set, print). The reflective commands share one path: Get walks a dotted path
 * from FindTarget's component or type, Convert turns argument text into the needed types, and
 * Format turns results back into text. Any exception inside a command comes back as an "error:"
 * string instead of leaving Execute.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using SelviNia.Gameplay;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Selvinia.Player
{
    /// <summary>
    /// Does the engine's part: registers the scenes (each with the root components the scene would
    /// hold), loads the first scene, runs the player loop and carries out typed commands.
    /// </summary>
    public static class GameStart
    {
        /// <summary>
        /// The scenes and the root components each holds; the engine fills the rest of each scene
        /// from the components' serialized fields.
        /// </summary>
        public static void RegisterScenes()
        {
            // Empties the registry first, so after this method the registered scenes are exactly
            // the five listed below.
            SceneManager.ClearRegisteredScenes();
            // Bootstrap is the scene Start loads first; its roots include the GameManager whose
            // static instance Start waits for.
            Register(SceneLoader.Scene.Bootstrap,
                typeof(global::Steamworks.Functions.SteamLanguage),
                typeof(GameManager),
                typeof(SelviNia.Networking.NetworkManager));
            Register(SceneLoader.Scene.MainMenu,
                typeof(Camera),
                typeof(UnityEngine.EventSystems.EventSystem),
                typeof(InputActionReferencehelper),
                typeof(SelviNia.Settings.GraphicSettings),
                typeof(SelviNia.UI.DialogPanel),
                typeof(SelviNia.UI.TooltipPanel),
                typeof(SelviNia.Save.SaveLoadManager),
                typeof(SelviNia.Objectives.GlobalObjectiveManager),
                typeof(SelviNia.HintSystem.HintTooltipPanelHelper),
                typeof(SelviNia.HintSystem.GlobalHintManager),
                typeof(SelviNia.UI.MainMenu),
                typeof(SelviNia.UI.VersionPanel),
                typeof(SelviNia.PlayerProfile.PlayerProfilePanel),
                typeof(SelviNia.UI.CreditsPanel),
                typeof(PlayerInput),
                typeof(ChallengesMap),
                typeof(PeriodicChallengePanel),
                typeof(PeriodicChallengeStartPanel));
            Register(SceneLoader.Scene.GameplayScene,
                typeof(UnityEngine.EventSystems.EventSystem),
                typeof(SelviNia.Settings.GraphicSettings),
                typeof(SelviNia.Optimizations.Batcher),
                typeof(SelviNia.Optimizations.ObjectPool),
                typeof(InputActionReferencehelper),
                typeof(SelviNia.Map.HexMapCamera),
                typeof(SelviNia.Map.HexGrid),
                typeof(SelviNia.UI.DialogPanel),
                typeof(SelviNia.UI.TooltipPanel),
                typeof(SelviNia.UI.EscMenuPanel),
                typeof(SelviNia.Save.SaveLoadManager),
                typeof(MapOverlayManager),
                typeof(SelviNia.Objectives.GlobalObjectiveManager),
                typeof(SelviNia.HintSystem.GlobalHintManager),
                typeof(SelviNia.HintSystem.HintTooltipPanelHelper),
                typeof(SelviNia.UI.CardInfoPanel),
                typeof(SelviNia.UI.MapMarkerPanelVertical),
                typeof(SelviNia.UI.GameMenu),
                typeof(PlayerInput),
                typeof(Game),
                typeof(SelviNia.Objectives.GameOverExperienceScreen));
            Register(SceneLoader.Scene.MapEditor,
                typeof(UnityEngine.EventSystems.EventSystem),
                typeof(SelviNia.Map.HexMapCamera),
                typeof(SelviNia.Map.HexGrid),
                typeof(SelviNia.UI.DialogPanel),
                typeof(InputActionReferencehelper),
                typeof(PlayerInput),
                typeof(SelviNia.Map.Editor.HexMapEditorUi));
            Register(SceneLoader.Scene.ChallengeMapEditor,
                typeof(UnityEngine.EventSystems.EventSystem),
                typeof(SelviNia.Map.HexMapCamera),
                typeof(SelviNia.Map.HexGrid),
                typeof(SelviNia.UI.DialogPanel),
                typeof(SelviNia.Challenges.Editor.ChallengeMapEditorUi));
        }

        /// <summary>
        /// The name comes from SceneLoader.GetSceneName, the same call Start uses before LoadScene,
        /// so registration and loading agree on the key.
        /// </summary>
        private static void Register(SceneLoader.Scene scene, params Type[] rootComponents)
        {
            SceneManager.RegisterScene(SceneLoader.GetSceneName(scene), rootComponents);
        }

        /// <summary>
        /// Starts the game from a fresh engine and runs it until the main menu is initialised.
        /// </summary>
        public static void Start(int maxFrames = 600)
        {
            // Resetting the loop first lets Start run on an engine that has already been used,
            // before anything is registered or loaded.
            EngineLoop.Reset();
            // The editors keep their maps and challenges in the project's asset folders.
            Directory.CreateDirectory(MapData.projectDirectoryPath);
            // Directory.CreateDirectory leaves an existing folder as it is, so a repeated start
            // does not fail here.
            Directory.CreateDirectory(ChallengeData.projectDirectoryPath);
            RegisterScenes();
            SceneManager.LoadScene(SceneLoader.GetSceneName(SceneLoader.Scene.Bootstrap));
            // Steps frames until the bootstrap GameManager has set its static instance, with
            // maxFrames as the bound; at 60 frames a second the default 600 is ten seconds of game
            // time.
            EngineLoop.RunUntil(() => GameManager._gameManager != null, maxFrames);
            // Ten extra frames run after the instance appears, so the first command does not land
            // on the frame in which it was set.
            EngineLoop.RunFrames(10);
        }

        public static void Quit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Carries out one command and returns what it prints.
        /// </summary>
        public static string Execute(string line)
        {
            // Splits at most once: the first word is the command and the rest stays whole, e.g.
            // "call Game.Foo 1 2" gives "call" and "Game.Foo 1 2".
            string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # return null, which Program
            // treats as nothing to print.
            if (parts.Length == 0 || parts[0].StartsWith("#")) return null;
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "frames":
                        // A missing or non-numeric count throws FormatException here, which the
                        // catch below turns into an error line.
                        EngineLoop.RunFrames(int.Parse(rest));
                        return null;
                    case "wait":
                        // Parsed with the invariant culture, so "0.5" means half a second whatever
                        // the machine's locale.
                        Wait(double.Parse(rest, CultureInfo.InvariantCulture));
                        return null;
                    case "call":
                        return Call(rest);
                    case "action":
                        return Action(rest);
                    case "hover":
                        return Hover(rest);
                    case "set":
                        return Set(rest);
                    case "print":
                        return Print(rest);
                    default:
                        return "unknown command: " + parts[0];
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown inside a method called through reflection arrive wrapped in
                // TargetInvocationException; unwrapping shows the game's own exception, its
                // message and its stack.
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                return "error: " + inner;
            }
        }

        /// <summary>
        /// Lets these seconds of real time pass while frames run at 60 a second, as in the engine:
        /// frame i runs no sooner than i/60 seconds after the start, so answers from the network come within them.
        /// </summary>
        private static void Wait(double seconds)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            // Rounds to the nearest whole frame: with FrameStep 1/60, wait 0.5 gives 30 frames,
            // wait 0.01 gives 1 (0.6 rounds up) and wait 0.005 gives none.
            int frames = (int)Math.Round(seconds / EngineLoop.FrameStep);
            for (int i = 1; i <= frames; i++)
            {
                // Frame i is due i steps after the start; if it is ahead of the clock the thread
                // sleeps the difference, and if earlier frames ran slow it runs at once, so delays
                // are caught up instead of pushing the schedule back.
                TimeSpan early = TimeSpan.FromSeconds(i * EngineLoop.FrameStep) - clock.Elapsed;
                if (early > TimeSpan.Zero) System.Threading.Thread.Sleep(early);
                EngineLoop.RunFrame();
            }
        }

        private static string Call(string rest)
        {
            // Quoted words keep their spaces; the first word is the dotted path that ends in the
            // method name.
            string[] words = SplitArguments(rest);
            (object target, Type type, string member) = Resolve(words[0]);
            string[] args = words.Skip(1).ToArray();
            // Static calls may name any game type of that name (several share one, e.g. ExtensionMethods).
            Type[] types = target == null ? GameTypes(type.Name) : new[] { type };
            // The first method of that name whose parameters take these arguments.
            foreach (MethodInfo method in types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                .Where(m => m.Name == member && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
                .OrderBy(m => m.GetParameters().Length))
            {
                // Candidates have no more required parameters than there are argument words and at
                // least as many parameters, shortest first; with two words, Foo(int a, int b = 0,
                // int c = 0) qualifies but Foo(int a) does not.
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                try
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // Parameters past the given words take their declared default value.
                        values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
                    }
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
                {
                    // A conversion failure means this overload does not fit these words, so the
                    // next one is tried; "call X.Foo abc" skips Foo(int) and can still reach a
                    // Foo(string).
                    continue;
                }
                // Exceptions thrown by the method are not caught here; they reach Execute wrapped
                // in TargetInvocationException.
                object result = method.Invoke(method.IsStatic ? null : target, values);
                // Void methods print nothing; any other result, null included, goes through
                // Format.
                return method.ReturnType == typeof(void) ? null : Format(result);
            }
            // Reached when no candidate exists or every candidate's conversion failed; the count
            // shown is the number of argument words.
            return $"no method {member}({args.Length}) on {type.Name}";
        }

        private static string Action(string rest)
        {
            // The action name is the first word; anything after it is passed on as one string
            // value, or null when nothing follows.
            string[] words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            object value = words.Length > 1 ? words[1] : null;
            int count = UnityEngine.InputSystem.InputSystem.PerformAction(words[0], value);
            // A count of zero is reported as text, so a misspelt or disabled action does not pass
            // silently.
            return count == 0 ? "no enabled action " + words[0] : null;
        }

        /// <summary>
        /// Puts the mouse over the cell with these offset coordinates.
        /// </summary>
        private static string Hover(string rest)
        {
            string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            SelviNia.Map.HexGrid grid = UnityEngine.Object.FindObjectOfType<SelviNia.Map.HexGrid>();
            // The first and second words are passed, in that order, as the two offset coordinates;
            // a non-numeric or missing word throws and becomes an error line.
            SelviNia.Map.HexCell cell = grid.GetCell(SelviNia.Configs.HexCoordinates.FromOffsetCoordinates(int.Parse(words[0]), int.Parse(words[1])));
            if (cell == null) return "no cell " + rest;
            // Projects the cell's position through the main camera; only the screen x and y are
            // kept and the depth is dropped.
            Vector3 screen = Camera.main.WorldToScreenPoint(cell.transform.position);
            Vector2 mouse = new Vector2(screen.x, screen.y);
            // The position goes both to the legacy Input mouse and to the input system's mouse
            // control, so code reading either one sees it.
            Input.SetMousePosition(mouse);
            UnityEngine.InputSystem.InputSystem.SetControlValue("<Mouse>/position", mouse);
            // Two frames run so that reactions to the new position happen before the next command.
            EngineLoop.RunFrames(2);
            return null;
        }

        private static string Set(string rest)
        {
            // The first word is the dotted member path and the rest, spaces included, is the
            // value; with no value the member is set from an empty string.
            string[] words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string value = words.Length > 1 ? words[1] : "";
            // Splits at the last dot: "GameMenu.panel.title" resolves GameMenu.panel through Get
            // and sets title on it.
            int dot = words[0].LastIndexOf('.');
            object owner = Get(words[0].Substring(0, dot));
            string member = words[0].Substring(dot + 1);
            // Get yields a Type for a static class path; then the member is read and written with
            // a null instance.
            Type type = owner as Type ?? owner.GetType();
            object instance = owner is Type ? null : owner;
            FieldInfo field = FindField(type, member);
            // Fields are looked up first, through base classes; a property is searched only when
            // no field has that name.
            PropertyInfo property = field == null ? FindProperty(type, member) : null;
            Type valueType = field?.FieldType ?? property?.PropertyType;
            if (valueType == null) return $"no member {member} on {type.Name}";
            // The member's current value decides the path: a UI control is changed through the
            // control itself instead of replacing the member.
            object current = field != null ? field.GetValue(instance) : property.GetValue(instance);
            // What typing into a control does: the control gets the value and raises its events.
            switch (current)
            {
                case TMPro.TMP_InputField inputField: inputField.text = value; return null;
                // Each control parses the value for its own kind: the toggle takes true or false,
                // the slider an invariant-culture float, the dropdown an option index.
                case UnityEngine.UI.Toggle toggle: toggle.isOn = bool.Parse(value); return null;
                case UnityEngine.UI.Slider slider: slider.value = float.Parse(value, CultureInfo.InvariantCulture); return null;
                case TMPro.TMP_Dropdown dropdown: dropdown.value = int.Parse(value); return null;
            }
            // Any other member gets the converted value, e.g. an enum from its name in any letter
            // case, or an engine object from a loaded object's name or path.
            if (field != null) field.SetValue(instance, Convert(value, valueType));
            else property.SetValue(instance, Convert(value, valueType));
            return null;
        }

        private static string Print(string rest)
        {
            // Lists print as [a, b] and plain data objects as {field=value}; see Format.
            return Format(Get(rest));
        }

        /// <summary>
        /// Resolves "Component.member.member…": the loaded component (or static class) of that name,
        /// then each field, property or parameterless method.
        /// </summary>
        private static object Get(string path)
        {
            // The first name picks a loaded component or a game type; each later name is resolved
            // on the value so far, e.g. "Component.items.0.name" reads element 0 of the list
            // items, then its name.
            string[] names = path.Split('.');
            object current = FindTarget(names[0]);
            for (int i = 1; i < names.Length; i++)
            {
                // A null value partway along the path makes this GetType call throw at the next
                // segment, which Execute reports as an error line.
                Type type = current as Type ?? current.GetType();
                object instance = current is Type ? null : current;
                string name = names[i];
                // A numeric segment is an index only when the current value is an IList; otherwise
                // it falls through to member lookup.
                if (int.TryParse(name, out int index) && current is IList list)
                {
                    current = list[index];
                    continue;
                }
                FieldInfo field = FindField(type, name);
                if (field != null) { current = field.GetValue(instance); continue; }
                PropertyInfo property = FindProperty(type, name);
                if (property != null) { current = property.GetValue(instance); continue; }
                // Fields win over properties and properties over methods; a method is called only
                // when it takes no parameters.
                MethodInfo method = type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (method != null) { current = method.Invoke(instance, null); continue; }
                // An unknown name stops the walk with MissingMemberException, which Execute prints
                // as an error line.
                throw new MissingMemberException(type.Name, name);
            }
            return current;
        }

        private static (object, Type, string) Resolve(string path)
        {
            int dot = path.LastIndexOf('.');
            // Everything before the last dot is resolved through Get; the last segment is the
            // member name, and a Type owner means a static call with no target.
            object owner = Get(path.Substring(0, dot));
            return (owner is Type ? null : owner, owner as Type ?? owner.GetType(), path.Substring(dot + 1));
        }

        /// <summary>
        /// The loaded component whose type has this name, else the game's type of this name (for its
        /// static members).
        /// </summary>
        private static object FindTarget(string name)
        {
            // Inactive objects are searched too, but active ones sort first, so an active
            // component wins when both share a type name; matching uses the short type name only.
            MonoBehaviour component = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(true)
                .OrderBy(c => c.gameObject.activeInHierarchy ? 0 : 1)
                .FirstOrDefault(c => c.GetType().Name == name);
            if (component != null) return component;
            // With no loaded component, the first game type of that name is returned, so the path
            // can reach static members.
            Type type = GameTypes(name).FirstOrDefault();
            if (type == null) throw new ArgumentException("nothing loaded of type " + name);
            return type;
        }

        private static Type[] GameTypes(string name)
        {
            // Searches the game's assembly and the engine's, matching short names only, so several
            // types of one name can come back.
            return typeof(GameManager).Assembly.GetTypes().Concat(typeof(MonoBehaviour).Assembly.GetTypes())
                .Where(t => t.Name == name).ToArray();
        }

        private static FieldInfo FindField(Type type, string name)
        {
            // Walks up the base classes with DeclaredOnly, because GetField on a derived type does
            // not return a private field declared on a base class.
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }
            return null;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            // Unlike FindField this does not walk the base classes, so a private property declared
            // on a base class is not found.
            return type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        }

        private static string[] SplitArguments(string text)
        {
            // A quoted run becomes one argument without its quotes and any other run of non-spaces
            // another; 'a "b c" 3' gives a, b c and 3, and "" gives an empty argument.
            return System.Text.RegularExpressions.Regex.Matches(text, "\"([^\"]*)\"|(\\S+)")
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
        }

        private static object Convert(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(bool)) return bool.Parse(value);
            if (type == typeof(Vector2))
            {
                // Written as x,y with no space, e.g. 1.5,-2; invariant parsing keeps the dot as
                // the decimal point.
                float[] xy = value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                return new Vector2(xy[0], xy[1]);
            }
            // Engine objects are filled with a loaded object: a dotted value is walked with Get, a
            // bare one names a component type, and the result must fit the parameter type.
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                object target = value.Contains('.') ? Get(value) : FindTarget(value);
                if (!type.IsInstanceOfType(target)) throw new ArgumentException("no loaded " + type.Name + " " + value);
                return target;
            }
            // Text starting with { is read as JSON into a new instance of the type through
            // JsonUtility.
            if (value.StartsWith("{")) return JsonUtility.FromJson(value, type);
            // Nullable targets convert to their underlying type, so "5" becomes 5 for an int?; the
            // rest goes through ChangeType with the invariant culture.
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
        }

        private static string Format(object value)
        {
            // Strings are matched before IEnumerable so they are not printed character by
            // character, and engine objects are kept out of the list case.
            switch (value)
            {
                case null: return "null";
                case string text: return text;
                case IEnumerable items when !(value is UnityEngine.Object):
                    return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
                // Numbers and other formattable values use the invariant culture, so 0.5 prints
                // with a dot everywhere.
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            string shown = value.ToString();
            // A ToString that is not overridden returns the full type name; only then are public
            // fields listed, e.g. a struct with x=1 and y=2 shows as {x=1, y=2}.
            if (shown != value.GetType().FullName) return shown;
            // A data value without a text of its own shows its public fields.
            return "{" + string.Join(", ", value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => f.Name + "=" + Format(f.GetValue(value)))) + "}";
        }
    }
}
