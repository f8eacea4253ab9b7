// Stand-in for MelonLoader (the host program that loads melons into the game): only the members
// the info plugin and the manager call. A logger writes one line to the console with the melon's name.
using System;
using System.Reflection;
using MelonLoader.Logging;

namespace MelonLoader
{
    public abstract class MelonPlugin
    {
        public virtual void OnPreInitialization()
        {
        }
    }

    public static class Melon<T> where T : MelonPlugin
    {
        public static MelonLogger.Instance Logger { get; } =
            new(typeof(T).Assembly.GetCustomAttribute<MelonInfoAttribute>()?.Name ?? typeof(T).Name);
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;

            public Instance(string name)
            {
                _name = name;
            }

            public void MsgPastel(ColorARGB color, string txt)
            {
                // Only a coloured console line is written, with no timestamp and no log file,
                // unlike MelonLoader's logger.
                Console.WriteLine($"\u001b[38;2;{color.R};{color.G};{color.B}m[{_name}] {txt}\u001b[0m");
            }

            public void Error(Exception ex)
            {
                MsgPastel(ColorARGB.IndianRed, ex.ToString());
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// The type, version and author are ignored and only Name is kept, unlike MelonLoader's
        /// attribute, which also exposes the version and author.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace MelonLoader.Logging
{
    public readonly struct ColorARGB
    {
        public ColorARGB(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static ColorARGB IndianRed => new(205, 92, 92);
        public static ColorARGB LightSkyBlue => new(135, 206, 250);
        public static ColorARGB AliceBlue => new(240, 248, 255);
    }
}
