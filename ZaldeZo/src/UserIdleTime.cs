using System;
using System.Runtime.InteropServices;

namespace ZaldeZo
{
    /// <summary>
    /// Provides information about how long the user has been idle
    /// </summary>
    public class UserIdleTime
    {
        /// <summary>
        /// The function that gets the last input information
        /// </summary>
        /// <param name="plii">The struct containing information about the last input</param>
        /// <returns>A system call value</returns>
        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool GetLastInputInfo(ref LastInputInfo plii);

        /// <summary>
        /// The function that gets the error code for the system
        /// </summary>
        /// <returns>The last error</returns>
        [DllImport("Kernel32.dll")]
        private static extern uint GetLastError();

        /// <summary>
        /// Gets the amount of time (in ms) that the last input occured.
        /// </summary>
        /// <returns>The amount of time in ms</returns>
        public static uint GetIdleTime()
        {
            LastInputInfo lastInput = new LastInputInfo();
            // cbSize must hold the struct size before the call, or GetLastInputInfo fails and
            // leaves dwTime unset.
            lastInput.cbSize = (uint)Marshal.SizeOf(lastInput);
            // The return value is ignored here, so on failure dwTime keeps its default of zero.
            GetLastInputInfo(ref lastInput);

            // Both values are tick counts in ms, and the uint subtraction wraps, so the result
            // stays right after TickCount rolls over past the uint range.
            return ((uint)Environment.TickCount - lastInput.dwTime);
        }

        /// <summary>
        /// Gets the time of the last input occured.
        /// </summary>
        /// <returns>The time of the last input occured</returns>
        public static long GetLastInputTime()
        {
            LastInputInfo lastInput = new LastInputInfo();
            lastInput.cbSize = (uint)Marshal.SizeOf(lastInput);
            if (!GetLastInputInfo(ref lastInput))
            {
                // The message holds only the numeric Win32 error code.
                throw new Exception(Marshal.GetLastWin32Error().ToString());
            }

            return lastInput.dwTime;
        }
    }
}
