// Stand-in for the script host's start, not the real one: in a game folder it loads each .dll in
// scripts/, creates every Script in it, then runs one frame a line typed on standard input and
// prints what that frame shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace GTA
{
    public static class ScriptHost
    {
        private static readonly Dictionary<Keys, Control> Bindings = new Dictionary<Keys, Control>
        {
            { Keys.E, Control.Talk },
            { Keys.Up, Control.FrontendUp },
            { Keys.Down, Control.FrontendDown },
            { Keys.Return, Control.FrontendAccept },
            { Keys.Back, Control.FrontendCancel },
            { Keys.Escape, Control.FrontendCancel }
        };
        private static List<Script> Scripts;
        private static int FrameCount;
        internal static string HelpText;
        internal static readonly List<string> Screen = new List<string>();

        /// <summary>
        /// The real script host runs inside the game and ticks scripts every game frame. Here each
        /// line read from standard input is one frame, and only .dll files are loaded, not the .cs
        /// or .vb scripts the real host also compiles.
        /// </summary>
        public static void Main()
        {
            Start(Directory.GetFiles("scripts", "*.dll"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.Write(Frame(line));
            }
        }

        public static void Start(params string[] assemblies)
        {
            Game.Player = new Player { Money = 1000 };
            World.Props.Clear();
            World.Cameras.Clear();
            World.RenderingCamera = null;
            FrameCount = 0;
            Scripts = assemblies.Select(Assembly.LoadFrom).SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsSubclassOf(typeof(Script)) && !type.IsAbstract)
                .Select(type => (Script)Activator.CreateInstance(type)).ToList();
        }

        /// <summary>
        /// Each just-pressed control lasts only this one frame, and every script gets KeyDown and
        /// Tick once per call whatever its Interval, unlike the real host, which waits out each
        /// script's Interval.
        /// </summary>
        public static string Frame(string command)
        {
            Ped ped = Game.Player.Character;
            string[] words = command.Split(' ');
            Keys key;
            Control control;
            HelpText = null;
            Screen.Clear();
            Game.Sounds.Clear();
            Game.JustPressed.Clear();

            if (words.Length == 2)
            {
                float value = float.Parse(words[1], CultureInfo.InvariantCulture);
                switch (words[0])
                {
                    case "walk":
                        if (!ped.FreezePosition)
                            ped.Position += ped.ForwardVector * value;
                        break;
                    case "turn":
                        ped.Heading = ((ped.Heading + value) % 360 + 360) % 360;
                        break;
                    case "money":
                        Game.Player.Money = (int)value;
                        break;
                    case "health":
                        ped.Health = (int)value;
                        break;
                    case "armor":
                        ped.Armor = (int)value;
                        break;
                    case "wanted":
                        Game.Player.WantedLevel = (int)value;
                        break;
                }
            }
            else if (Enum.TryParse(command, out key))
            {
                if (Bindings.TryGetValue(key, out control))
                    Game.JustPressed.Add(control);
                Scripts.ForEach(script => script.OnKeyDown(key));
            }
            Scripts.ForEach(script => script.OnTick());

            Camera camera = World.RenderingCamera;
            StringBuilder frame = new StringBuilder(FormattableString.Invariant($"frame {++FrameCount}: {command}\n"));
            frame.Append(FormattableString.Invariant($"player {ped.Position} heading {ped.Heading:0.0} money {Game.Player.Money} health {ped.Health} armor {ped.Armor} wanted {Game.Player.WantedLevel} visible {ped.IsVisible} invincible {ped.IsInvincible} frozen {ped.FreezePosition}\n"));
            foreach (Prop prop in World.Props)
            {
                frame.Append(FormattableString.Invariant($"prop {prop.Model} {prop.Position} heading {prop.Heading:0.0} frozen {prop.FreezePosition} invincible {prop.IsInvincible} proofed {prop.IsProofed}\n"));
            }
            frame.Append("cameras " + World.Cameras.Count + ", rendering " + (camera == null ? "gameplay" : camera.Position + " pointing at " + camera.Target.Position) + "\n");
            if (HelpText != null)
                frame.Append("help " + HelpText + "\n");
            Game.Sounds.ForEach(sound => frame.Append("sound " + sound + "\n"));
            Screen.ForEach(text => frame.Append("screen " + text + "\n"));
            return frame.ToString();
        }
    }
}
