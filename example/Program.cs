// The start: plays Unity's part for this game. It registers the scenes composed in code (Scenes.cs), starts the
// engine stand-in and reads typed commands until `quit` or the end of input. Everything the game prints comes from
// its own Debug.Log calls.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Runs in a fixed order: Scenes.Register, then Host.Start("Boot"), then one Run per typed
    /// line. After each command that changes something, Host.Step is called once, so its effects
    /// show before the next line is read.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Also printed for any unknown first word, so the help text doubles as the reply to a
        /// mistyped command name.
        /// </summary>
        private const string Help =
            "commands: wait SECONDS | key NAME | hold NAME | release NAME | mouse X Y | scroll DY | hover PATH | exit PATH |\n" +
            "          click TARGET | scene NAME | call TYPE.METHOD [ARGS] | look | quit\n" +
            "  PATH: Root/Child, a name, card:N for the Nth hand card, trait:N for the Nth draft card;\n" +
            "  TARGET: a PATH or a UI Toolkit element name; call runs a method as the editor's inspector or context menu\n" +
            "  does (on the scene's object of that type, or a static one; ARGS: numbers, words, x,y,z, asset names)";

        public static void Main()
        {
            // Register comes first so that "Boot", the scene named in Host.Start, is already among
            // the registered scenes.
            Scenes.Register();
            Host.Start("Boot");
            Console.WriteLine(Help);
            string line;
            // The loop ends either when input runs out (ReadLine gives null) or when
            // Host.IsRunning is false.
            while (Host.IsRunning && (line = Console.ReadLine()) != null)
            {
                // Blank lines are neither echoed nor run, which also guarantees Run gets at least
                // one word.
                if (line.Trim().Length == 0) continue;
                // The echo comes before Run, so in the transcript each command appears above the
                // log lines it causes.
                Console.WriteLine("> " + line.Trim());
                try { Run(line); }
                catch (Exception e) { Host.LogException(e); } // a mistyped command is reported; the loop goes on
            }
            // When input ends first, this does what the quit command does, so the game goes
            // through the same quitting step either way.
            if (Host.IsRunning) { Application.Quit(); Host.Step(); }
        }

        /// <summary>Carries out one typed command.</summary>
        public static void Run(string line)
        {
            // Empty entries are dropped, so "wait  2" and "wait 2" read alike.
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Everything after the command is joined back with single spaces, e.g. "hover
            // Canvas/HUD" gives "Canvas/HUD". With no second word it is empty.
            string arg = words.Length > 1 ? string.Join(' ', words.Skip(1)) : "";
            switch (words[0].ToLowerInvariant())
            {
                // Seconds are read with the invariant culture, e.g. "wait 0.5".
                case "wait": Host.Advance(Number(arg)); break;
                case "key": Host.Press(arg); break;
                case "hold": Host.Hold(arg); Host.Step(); break;
                case "release": Host.Release(arg); Host.Step(); break;
                // Reads words[1] and words[2] directly: extra words are ignored, and a missing one
                // throws, which Main reports.
                case "mouse": Host.MouseMove(Number(words[1]), Number(words[2])); Host.Step(); break;
                case "scroll": Host.Scroll(Number(arg)); break;
                case "hover": Pointer(arg, Host.PointerEnter); break;
                case "exit": Pointer(arg, Host.PointerExit); break;
                // A scene object (path, card:N, trait:N) is tried first, then a UI Toolkit element
                // by name. A name holding ':' never reaches the element lookup, because it was
                // meant as a card or trait index.
                case "click":
                    if (Scenes.Find(arg) is { } target) Pointer(arg, _ => Host.PointerClick(target));
                    else if (!arg.Contains(':') && Host.ClickElement(arg)) Host.Step();
                    else Console.WriteLine($"nothing called '{arg}' to click");
                    break;
                case "scene": SceneManager.LoadScene(arg); Host.Step(); break;
                // words[1] is TYPE.METHOD and each later word is one argument, so an argument
                // cannot contain a space.
                case "call": Call(words[1], words.Skip(2).ToArray()); Host.Step(); break;
                case "look": Console.Write(Host.Look()); break;
                case "quit": Application.Quit(); Host.Step(); break;
                default: Console.WriteLine(Help); break;
            }
        }

        /// <summary>
        /// Looks up the path once, reports a miss without stepping, and otherwise sends the event
        /// and steps once.
        /// </summary>
        private static void Pointer(string path, Action<GameObject> send)
        {
            var target = Scenes.Find(path);
            if (target == null) { Console.WriteLine($"no object '{path}'"); return; }
            send(target);
            Host.Step();
        }

        /// <summary>Invokes TYPE.METHOD on the live object of that type (inactive ones too), or a static method.</summary>
        private static void Call(string target, string[] args)
        {
            // The last dot splits type from method. With no dot, dot is -1: the type name becomes
            // empty, matches no type, and the "no method" message follows.
            int dot = target.LastIndexOf('.');
            // Matches by simple Name across the assembly holding Core.Bootstrapper. If two
            // namespaces share a name, the first type found wins.
            var type = typeof(Core.Bootstrapper).Assembly.GetTypes().FirstOrDefault(t => t.Name == target[..Math.Max(dot, 0)]);
            // The overload whose parameters read the words (a number before a string); a params array may stay empty.
            var method = type?.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == target[(dot + 1)..] && !m.ContainsGenericParameters && m.GetParameters().Length >= args.Length
                            && m.GetParameters().Count(p => !p.IsOptional && !p.IsDefined(typeof(ParamArrayAttribute))) <= args.Length)
                .OrderBy(m => m.GetParameters().Take(args.Length).Count(p => p.ParameterType == typeof(string)))
                .FirstOrDefault(m => m.GetParameters().Take(args.Length).Select((p, i) => Reads(args[i], p.ParameterType)).All(ok => ok));
            // Null when the type is unknown or no overload fits. For example, "call
            // EnemyEntity.SetPreview true" finds none: both parameters are required and only one
            // word is given.
            if (method == null) { Console.WriteLine($"no method '{target}' taking {args.Length} argument(s)"); return; }
            // FindObjectsSortMode.None leaves the order unspecified, so with two objects of the
            // type either may be the one used.
            object instance = method.IsStatic ? null
                : UnityEngine.Object.FindObjectsByType<Component>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                    .FirstOrDefault(type.IsInstanceOfType);
            if (!method.IsStatic && instance == null) { Console.WriteLine($"no {type.Name} in the scene"); return; }
            // A failure here is reported by Main's loop, as any failing command is.
            var values = method.GetParameters().Select((p, i) => i < args.Length ? Argument(args[i], p.ParameterType)
                : p.IsOptional ? p.DefaultValue : Array.CreateInstance(p.ParameterType.GetElementType(), 0)).ToArray();
            // Parameters past the given words get their default value, or an empty array for the
            // params one. The filter leaves no other kind.
            var result = method.Invoke(instance, values);
            // Collections are joined with ", ". A string is excluded because it is also an
            // IEnumerable of chars.
            if (method.ReturnType != typeof(void))
                Console.WriteLine("= " + (result is System.Collections.IEnumerable e and not string ? string.Join(", ", e.Cast<object>()) : result));
        }

        /// <summary>
        /// Runs the full conversion and discards the value; any exception means the word does not
        /// fit that parameter type.
        /// </summary>
        private static bool Reads(string text, Type type)
        {
            try { Argument(text, type); return true; }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Conversion order: string, enum, vector or rotation, engine object, then
        /// Convert.ChangeType for the rest.
        /// </summary>
        private static object Argument(string text, Type type)
        {
            if (type == typeof(string)) return text;
            // Case-insensitive, so "attack" reads as IntentType.Attack.
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Vector3) || type == typeof(Quaternion))
            {
                // Written "x,y,z" with no spaces, since words split on spaces. "0,90,0" gives new
                // Vector3(0,90,0) or Quaternion.Euler(0,90,0). Fewer than three numbers throws.
                var v = text.Split(',').Select(Number).ToArray();
                return type == typeof(Vector3) ? new Vector3(v[0], v[1], v[2]) : Quaternion.Euler(v[0], v[1], v[2]);
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                // A named object may be inactive, as an inspector reference can be; a component argument is its component.
                var found = Scenes.Assets.TryGetValue(text, out var asset) ? asset : Scenes.Find(text) ?? Host.Find(text);
                // The lookup order is asset names, then Scenes.Find, then Host.Find. Naming
                // "Slime" for an EnemyEntity parameter gives the EnemyEntity on that object. An
                // unknown name yields null instead of throwing, so Reads accepts any word here.
                return found is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : found;
            }
            // Covers ints, floats and bools ("true"); a word that does not convert throws, which
            // Reads turns into a rejected overload.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Invariant culture, so "0.5" reads the same whatever the machine's locale.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }
}
