// Stand-in for the game and its script host, not the real one: only the members that src/ and
// stubs/NativeUI call, with plain state and real arithmetic where a job reads it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GTA.Math;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector3 operator *(Vector3 vector, float scale)
        {
            return new Vector3(vector.X * scale, vector.Y * scale, vector.Z * scale);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", X, Y, Z);
        }
    }
}

namespace GTA.Native
{
    public enum Hash : ulong
    {
        SET_ENTITY_PROOFS,
        _SET_TEXT_COMPONENT_FORMAT,
        _ADD_TEXT_COMPONENT_STRING,
        _DISPLAY_HELP_TEXT_FROM_STRING_LABEL
    }

    public class InputArgument
    {
        internal object Value;

        public static implicit operator InputArgument(bool value)
        {
            return new InputArgument { Value = value };
        }

        public static implicit operator InputArgument(int value)
        {
            return new InputArgument { Value = value };
        }

        public static implicit operator InputArgument(string value)
        {
            return new InputArgument { Value = value };
        }

        public static implicit operator InputArgument(Entity value)
        {
            return new InputArgument { Value = value };
        }
    }

    public static class Function
    {
        private static string Text;

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            switch (hash)
            {
                case Hash.SET_ENTITY_PROOFS:
                    ((Entity)arguments[0].Value).IsProofed = arguments.Skip(1).All(argument => (bool)argument.Value);
                    break;
                case Hash._SET_TEXT_COMPONENT_FORMAT:
                    Text = "";
                    break;
                case Hash._ADD_TEXT_COMPONENT_STRING:
                    Text += (string)arguments[0].Value;
                    break;
                case Hash._DISPLAY_HELP_TEXT_FROM_STRING_LABEL:
                    ScriptHost.HelpText = Text;
                    break;
            }
        }
    }
}

namespace GTA
{
    public enum Control
    {
        Talk,
        FrontendUp,
        FrontendDown,
        FrontendAccept,
        FrontendCancel
    }

    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public int Interval { get; set; }

        public static void Wait(int ms)
        {
            Thread.Sleep(ms);
        }

        internal void OnKeyDown(Keys key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
        }

        internal void OnTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ScriptSettings
    {
        private readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ScriptSettings Load(string filename)
        {
            ScriptSettings settings = new ScriptSettings();
            string path = filename.Replace('\\', Path.DirectorySeparatorChar);
            string section = "";
            if (!File.Exists(path))
                return settings;

            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("["))
                    section = line.Trim('[', ']');
                else if (equals > 0)
                    settings.Values[section + "]" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultvalue)
        {
            string value;
            if (!Values.TryGetValue(section + "]" + name, out value))
                return defaultvalue;
            return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true) : (T)Convert.ChangeType(value, typeof(T));
        }
    }

    public class Entity
    {
        internal bool IsProofed;
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public int Health { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsInvincible { get; set; }
        public bool FreezePosition { get; set; }

        public Vector3 ForwardVector
        {
            get
            {
                double radians = Heading * System.Math.PI / 180;
                return new Vector3((float)-System.Math.Sin(radians), (float)System.Math.Cos(radians), 0);
            }
        }

        /// <summary>
        /// Only props are removed from the world in this stub, so deleting a Ped or any other
        /// entity does nothing, unlike the real Delete.
        /// </summary>
        public void Delete()
        {
            World.Props.Remove(this as Prop);
        }
    }

    public class Ped : Entity
    {
        public int Armor { get; set; }
    }

    public class Prop : Entity
    {
        internal string Model;
    }

    public class Player
    {
        public int Money { get; set; }
        public int WantedLevel { get; set; }
        public Ped Character { get; } = new Ped { Health = 100 };
    }

    public class Camera
    {
        internal Vector3 Position;
        internal Entity Target;

        public void PointAt(Entity target)
        {
            Target = target;
        }
    }

    public static class Game
    {
        internal static readonly HashSet<Control> JustPressed = new HashSet<Control>();
        internal static readonly List<string> Sounds = new List<string>();
        public static Player Player { get; internal set; }

        /// <summary>
        /// inputmethod is ignored in this stub.
        /// </summary>
        public static bool IsControlJustPressed(int inputmethod, Control control)
        {
            return JustPressed.Contains(control);
        }

        public static void PlaySound(string soundFile, string soundSet)
        {
            Sounds.Add(soundFile + " from " + soundSet);
        }
    }

    public static class World
    {
        internal static readonly List<Prop> Props = new List<Prop>();
        internal static readonly List<Camera> Cameras = new List<Camera>();
        public static Camera RenderingCamera { get; set; }

        /// <summary>
        /// dynamic and placeOnGround are ignored here, so the prop keeps exactly the position
        /// given.
        /// </summary>
        public static Prop CreateProp(string model, Vector3 position, bool dynamic, bool placeOnGround)
        {
            Prop prop = new Prop { Model = model, Position = position };
            Props.Add(prop);
            return prop;
        }

        public static float GetDistance(Vector3 origin, Vector3 destination)
        {
            float x = destination.X - origin.X;
            float y = destination.Y - origin.Y;
            float z = destination.Z - origin.Z;
            return (float)System.Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// rotation and fov are ignored in this stub.
        /// </summary>
        public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fov)
        {
            Camera camera = new Camera { Position = position };
            Cameras.Add(camera);
            return camera;
        }

        public static void DestroyAllCameras()
        {
            Cameras.Clear();
        }
    }

    public class UIText
    {
        private readonly string Caption;

        public UIText(string caption)
        {
            Caption = caption;
        }

        public void Draw()
        {
            ScriptHost.Screen.Add(Caption);
        }
    }
}
