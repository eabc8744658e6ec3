/*
 * The start: builds the boot scene, runs frames and reads one command a line from standard input,
 * printing the screen after each (see the README for the commands).
 *   dotnet run --project examples/ClubPlayer [-- [blackjack | sandbox] [--url ADDRESS] [--no-server]]
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Player = UnityEngine.StandIn.Player;

namespace ClubPlayer
{
    /// <summary>
    /// Main builds one scene and then loops over standard input: each line goes to Execute, which
    /// turns it into one queued Player input and then runs frames, and Print writes the screen
    /// after each command. Run is the only place frames advance, so every command's effects appear
    /// through it. The clipboard string from Main is passed by ref into each Print call, so the
    /// clipboard is printed only when it has changed since the last print.
    /// </summary>
    public static class Program
    {
        /// <summary>Seconds of one frame.</summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>Seconds run after each command, so that network answers arrive.</summary>
        public const float SettleTime = 0.2f;

        public static int Main(string[] args)
        {
            // startServer only reaches Boot.BuildScene; the blackjack scene starts its server on
            // launch regardless.
            bool startServer = true;
            string scene = "club";
            for (int i = 0; i < args.Length; i++)
            {
                // A trailing "--url" with no value fails the bound check and becomes the scene
                // name, which then falls to the boot scene; any unrecognised word does the same,
                // and the last such word wins.
                if (args[i] == "--url" && i + 1 < args.Length)
                    Player.PageUrl = args[++i];
                else if (args[i] == "--no-server")
                    startServer = false;
                else
                    scene = args[i];
            }

            if (scene == "blackjack")
                BlackjackScene.Build();
            else if (scene == "sandbox")
                SandboxScene.Build();
            else
                Boot.BuildScene(startServer);
            // Frames run before the first print so the scene's start-up and first network answers
            // show.
            Run(SettleTime);
            var output = Console.Out;
            string clipboard = GUIUtility.systemCopyBuffer;
            Print(output, ref clipboard);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    Execute(line);
                }
                catch (Exception problem) when (problem is FormatException || problem is ArgumentException || problem is IndexOutOfRangeException)
                {
                    Console.Error.WriteLine("Не понял команду «" + line + "»: " + problem.Message);
                    continue;
                }

                Print(output, ref clipboard);
            }

            return 0;
        }

        /// <summary>Queues what one command line asks and runs the frames after it.</summary>
        public static void Execute(string line)
        {
            // The split stops at three words so the text of "type" keeps its spaces: "type 2 hello
            // world" gives "type", "2", "hello world".
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "click":
                    // Substring(6) drops "click " from the trimmed line, so the target may contain
                    // spaces; a bare "click" throws ArgumentOutOfRangeException, an
                    // ArgumentException, and is reported.
                    Player.Click(line.Trim().Substring(6).Trim());
                    break;
                case "type":
                    Player.Type(int.Parse(words[1]), words.Length > 2 ? words[2] : string.Empty);
                    break;
                case "set":
                    Player.Set(int.Parse(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "key":
                    // "key ctrl+c" queues each part in order, parsed without regard to case.
                    foreach (string key in words[1].Split('+'))
                        Player.Key(Enum.Parse<Key>(key, true));
                    break;
                case "point":
                    Player.Point(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "look":
                    Player.Drag(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "scroll":
                    Player.Scroll(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "mouse":
                    Player.Mouse(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                // "wait" runs exactly its own seconds without the extra settle, and "show" runs no
                // frames, only prints again.
                case "wait":
                    Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return;
                case "show":
                    return;
                default:
                    throw new FormatException("нет такой команды");
            }

            Run(SettleTime);
        }

        /// <summary>Runs frames for this many seconds.</summary>
        public static void Run(float seconds)
        {
            // The 0.0001 margin keeps float rounding from adding a frame: 0.2 seconds at 1/30 runs
            // six frames, and zero or negative seconds run none.
            for (float done = 0f; done < seconds - 0.0001f; done += FrameTime)
                Player.Frame(FrameTime);
        }

        private static void Print(TextWriter output, ref string clipboard)
        {
            output.WriteLine(Player.Screen.TrimEnd());
            if (GUIUtility.systemCopyBuffer != clipboard)
            {
                clipboard = GUIUtility.systemCopyBuffer;
                output.WriteLine("Буфер обмена: " + clipboard);
            }

            output.WriteLine();
        }
    }
}
