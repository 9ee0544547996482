/*
 * Makes sure the service named by SERVICE_NAME runs, through the Win32 service control manager.
 * ServiceCheck opens the manager and then the service, passes the service handle to WaitRunning,
 * closes both handles and logs any error text. WaitRunning polls the service state a bounded
 * number of times. It starts the service when it is stopped and sleeps while the state is neither
 * running nor stopped.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PairToolLib
{
    /**
     * Controls the Windows service that the hosted network depends on.
     */
    public static class ServiceCtrl
    {
        const string SERVICE_NAME = "SharedAccess";
        const uint SC_MANAGER_CONNECT = 0x0001;
        const uint SERVICE_QUERY_STATUS = 0x0004;
        const uint SERVICE_START = 0x0010;
        const uint SERVICE_STOPPED = 1;
        const uint SERVICE_RUNNING = 4;
        /// <summary>
        /// At most 30 queries, sleeping 500 ms only in pending states, so the wait for a starting
        /// service is about 30 × 500 = 15 s at most.
        /// </summary>
        const int START_POLLS = 30;
        const int POLL_MS = 500;

        /// <summary>
        /// Filled by QueryServiceStatus, so the seven uint fields must stay in this order to match
        /// the native layout.
        /// </summary>
        struct SERVICE_STATUS
        {
            public uint dwServiceType;
            public uint dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }

        [DllImport("advapi32", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern IntPtr OpenSCManagerW(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

        [DllImport("advapi32", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern IntPtr OpenServiceW(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32", SetLastError = true)]
        static extern bool QueryServiceStatus(IntPtr hService, out SERVICE_STATUS lpServiceStatus);

        [DllImport("advapi32", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern bool StartServiceW(IntPtr hService, uint dwNumServiceArgs, IntPtr lpServiceArgVectors);

        [DllImport("advapi32", SetLastError = true)]
        static extern bool CloseServiceHandle(IntPtr hSCObject);

        /**
         * Makes sure Internet Connection Sharing, which gives the devices on the
         * hosted network their addresses, is running; starts it if stopped.
         * @return An empty string if the service runs, else an error message.
         */
        public static string ServiceCheck()
        {
            string retStr = string.Empty;
            // Null machine and database names mean the local machine's default service database;
            // connect access is enough to open a service.
            IntPtr scm = OpenSCManagerW(null, null, SC_MANAGER_CONNECT);
            if (scm == IntPtr.Zero)
            {
                retStr = "Failed opening service manager";
                Logger.WriteLine(Logger.LogLevel.Error, retStr);
                return retStr;
            }
            // Asks for both rights WaitRunning uses: query for the polling and start for a stopped
            // service.
            IntPtr service = OpenServiceW(scm, SERVICE_NAME, SERVICE_QUERY_STATUS | SERVICE_START);
            if (service == IntPtr.Zero)
            {
                retStr = "Failed opening service " + SERVICE_NAME;
            }
            else
            {
                retStr = WaitRunning(service);
                // The service handle is closed before the manager handle it was opened from; on
                // the failed-open path only the manager is closed.
                CloseServiceHandle(service);
            }
            CloseServiceHandle(scm);
            // Only errors are logged here; a failure to open the manager was already logged before
            // the early return.
            if (retStr != string.Empty)
            {
                Logger.WriteLine(Logger.LogLevel.Error, retStr);
            }
            return retStr;
        }

        /**
         * Starts the service if stopped and waits, bounded, until it runs.
         * @param service Handle of the service
         * @return An empty string if the service runs, else an error message.
         */
        static string WaitRunning(IntPtr service)
        {
            SERVICE_STATUS status;
            for (int poll = 0; poll < START_POLLS; poll++)
            {
                if (!QueryServiceStatus(service, out status))
                {
                    return "Failed querying service " + SERVICE_NAME;
                }
                // An empty string means success to ServiceCheck and to its callers.
                if (status.dwCurrentState == SERVICE_RUNNING)
                {
                    return string.Empty;
                }
                // A pending state waits before the next poll. A stopped service is started and
                // then queried again at once, usually seeing a pending state that then sleeps.
                if (status.dwCurrentState != SERVICE_STOPPED)
                {
                    Thread.Sleep(POLL_MS);
                }
                else if (!StartServiceW(service, 0, IntPtr.Zero))
                {
                    return "Failed starting service " + SERVICE_NAME;
                }
            }
            // Reached when all 30 polls saw the service not running, for example one stuck in a
            // pending state.
            return "Service " + SERVICE_NAME + " did not start";
        }
    }
}
