/*
 * Turns quick-edit mode of the Windows console on or off through the Win32 console API.
 * QuickEditMode reads the mode of the standard input handle, sets or clears the quick-edit bit and
 * writes the mode back. It returns false if either the read or the write fails.
 */
using System;
using System.Runtime.InteropServices;

namespace Pconnect.Helpers
{
    /// <summary>
    /// Windows console settings. Quick-edit mode lets a mouse click select text, which pauses the
    /// console's output until the selection ends.
    /// </summary>
    public static class ConsoleWindow
    {
        private const int STD_INPUT_HANDLE = -10;
        private const uint ENABLE_QUICK_EDIT_MODE = 0x0040;
        private const uint ENABLE_EXTENDED_FLAGS = 0x0080;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);

        public static bool QuickEditMode(bool enable)
        {
            IntPtr consoleHandle = GetStdHandle(STD_INPUT_HANDLE);
            // When standard input is not a console, for example when it is redirected,
            // GetConsoleMode fails, and the method returns false without writing any mode.
            if (!GetConsoleMode(consoleHandle, out uint mode))
                return false;

            mode = enable ? mode | ENABLE_QUICK_EDIT_MODE : mode & ~ENABLE_QUICK_EDIT_MODE;
            // ENABLE_EXTENDED_FLAGS is added on every write because Windows applies a change to
            // the quick-edit bit only when that flag is also set.
            return SetConsoleMode(consoleHandle, mode | ENABLE_EXTENDED_FLAGS);
        }
    }
}
