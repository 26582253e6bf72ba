// Stand-in for the engine's clock, log and script attributes (UnityEngine), not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>The engine's clock; here the host advances it.</summary>
    public static class Time
    {
        public static float time;
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message, Object context)
        {
            Console.WriteLine(message);
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }
}
