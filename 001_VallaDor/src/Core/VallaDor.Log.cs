/*
 * Writes messages to the console, each prefixed with a bracketed severity tag; the four methods
 * differ only in that tag.
 */
using System;

namespace VallaDor.Core
{
    public class Log
    {
        public static void LogInfo(string msg) { System.Console.WriteLine("[LOG]:" + msg); }
        public static void LogWarning(string msg) { System.Console.WriteLine("[WARNING]:" + msg); }
        public static void LogError(string msg) { System.Console.WriteLine("[ERROR]:" + msg); }
        public static void LogDebug(string msg) { System.Console.WriteLine("[DEBUG]:" + msg); }
    }
}
