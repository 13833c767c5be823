// Stand-in for Unity's Debug: messages go to the console (errors, warnings and exceptions to standard error).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        // Pauses the editor in Unity; a player only goes on.
        public static void Break()
        {
            Console.Error.WriteLine("Debug.Break");
        }
    }
}
