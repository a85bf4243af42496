// The start: plays Unity's part for this game. It registers the scenes composed in code (Scenes.cs), starts the
// engine stand-in and reads typed commands until `quit` or the end of input. Everything the game prints comes from
// its own Debug.Log calls.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        private const string Help =
            "commands: wait SECONDS | key NAME | hold NAME | release NAME | mouse X Y | scroll DY | hover PATH | exit PATH |\n" +
            "          click TARGET | scene NAME | look | quit   (PATH: Root/Child, a name, card:N for the Nth hand card,\n" +
            "          trait:N for the Nth draft card; TARGET: a PATH or a UI Toolkit element name)";

        public static void Main()
        {
            Scenes.Register();
            Host.Start("Boot");
            Console.WriteLine(Help);
            string line;
            while (Host.IsRunning && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                Run(line);
            }
            if (Host.IsRunning) { Application.Quit(); Host.Step(); }
        }

        /// <summary>Carries out one typed command.</summary>
        public static void Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? string.Join(' ', words.Skip(1)) : "";
            switch (words[0].ToLowerInvariant())
            {
                case "wait": Host.Advance(Number(arg)); break;
                case "key": Host.Press(arg); break;
                case "hold": Host.Hold(arg); Host.Step(); break;
                case "release": Host.Release(arg); Host.Step(); break;
                case "mouse": Host.MouseMove(Number(words[1]), Number(words[2])); Host.Step(); break;
                case "scroll": Host.Scroll(Number(arg)); break;
                case "hover": Pointer(arg, Host.PointerEnter); break;
                case "exit": Pointer(arg, Host.PointerExit); break;
                case "click":
                    if (Scenes.Find(arg) is { } target) Pointer(arg, _ => Host.PointerClick(target));
                    else if (Host.ClickElement(arg)) Host.Step();
                    else Console.WriteLine($"nothing called '{arg}' to click");
                    break;
                case "scene": SceneManager.LoadScene(arg); Host.Step(); break;
                case "look": Console.Write(Host.Look()); break;
                case "quit": Application.Quit(); Host.Step(); break;
                default: Console.WriteLine(Help); break;
            }
        }

        private static void Pointer(string path, Action<GameObject> send)
        {
            var target = Scenes.Find(path);
            if (target == null) { Console.WriteLine($"no object '{path}'"); return; }
            send(target);
            Host.Step();
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }
}
