// Replacement for the outside Logger library (Logger.LoggerClient.Log):
// writes each line, with its level and module, to standard output.
using System;

namespace Logger.LoggerClient
{
    public static class Log
    {
        public static void LogInformation(string a_strModule, params string[] a_Parameters)
        {
            Write("INFO", a_strModule, a_Parameters);
        }

        public static void LogWarning(string a_strModule, params string[] a_Parameters)
        {
            Write("WARN", a_strModule, a_Parameters);
        }

        public static void LogError(string a_strModule, params string[] a_Parameters)
        {
            Write("ERROR", a_strModule, a_Parameters);
        }

        private static void Write(string a_strLevel, string a_strModule, string[] a_Parameters)
        {
            Console.Out.WriteLine("[{0}] {1}: {2}", a_strLevel, a_strModule, string.Join(" ", a_Parameters));
        }
    }
}
