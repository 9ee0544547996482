using System.Runtime.InteropServices;

namespace PairToolLib
{
    /**
     * Binding to the Win32 console control handler, called when the console
     * gets Ctrl+C or is closed.
     */
    public static class ConsoleCtrlHandler
    {
        /// <summary>
        /// The numbers match the Win32 console events, which have no 3 or 4.
        /// </summary>
        public enum CtrlType
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }

        /**
         * @param sig The control event
         * @return True if handled.
         */
        public delegate bool HandlerRoutine(CtrlType sig);

        /**
         * Adds or removes a handler.
         * @param handler The handler
         * @param add True to add, false to remove
         */
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine handler, bool add);
    }
}
