using System.Diagnostics;

namespace STM
{
    /// <summary>
    /// High resolution counter, through Stopwatch on every platform.
    /// </summary>
    internal static class Imports
    {
        public static bool QueryPerformanceFrequency(ref long a_iValue)
        {
            a_iValue = Stopwatch.Frequency;
            return true;
        }

        public static bool QueryPerformanceCounter(ref long a_iValue)
        {
            a_iValue = Stopwatch.GetTimestamp();
            return true;
        }
    }
}
