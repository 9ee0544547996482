/*
 * Wraps the Windows WLAN hosted-network API through P/Invoke declarations into wlanapi.dll, so a
 * caller can configure, start, stop and query a software access point. A single WLAN client
 * handle, mWlanHandle, is the state shared by the init, start and stop methods: IntPtr.Zero means
 * none is held, and StartHostedNetwork and StopHostedNetwork choose their path from that test.
 * InitHostedNetwork opens the handle, writes SSID and passphrase, then starts the network;
 * StopHostedNetwork stops it and closes the handle. GetStatus opens and closes its own short-lived
 * handle and never touches the shared one. Native fail reasons are turned into text by
 * ReasonToString for the log and for returned messages.
 */
using Kvaser.Kvrlib;
using PairToolLib;
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace HostedNetAp {
    /// <summary>
    /// Each instance holds at most one open WLAN client handle, in mWlanHandle; the methods read
    /// and replace that field without any locking.
    /// </summary>
    class HostedNetwork {
        /// <summary>
        /// Every wlanapi call used here returns a Win32 error code; only this value counts as
        /// success, and any other value sends the caller down its failure path.
        /// </summary>
        const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Client version requested from WlanOpenHandle; the version the service negotiates is
        /// received into a local and is not checked afterwards.
        /// </summary>
        const int WLAN_API_VERSION_2_0 = 0x00000002;
        /// <summary>
        /// Members take the values 0, 1 and 2 in declaration order and are compared against the
        /// native state read in GetStatus, so they must not be reordered.
        /// </summary>
        enum WLAN_HOSTED_NETWORK_STATE
        {
            wlan_hosted_network_unavailable,
            wlan_hosted_network_idle,
            wlan_hosted_network_active
        }

        /// <summary>
        /// The ordinal selects which property SetProperty and QueryProperty act on; only
        /// connection_settings is used here, and it relies on being first, value 0.
        /// </summary>
        enum WLAN_HOSTED_NETWORK_OPCODE
        {
            wlan_hosted_network_opcode_connection_settings,
            wlan_hosted_network_opcode_security_settings,
            wlan_hosted_network_opcode_station_profile,
            wlan_hosted_network_opcode_enable
        }

        /// <summary>
        /// Each member is written as an offset from unknown, giving 0 through 10; this type appears
        /// only as a field of WLAN_HOSTED_NETWORK_STATUS, which GetStatus does not read.
        /// </summary>
        enum DOT11_PHY_TYPE
        {
            dot11_phy_type_unknown = 0,
            dot11_phy_type_any = dot11_phy_type_unknown + 1,
            dot11_phy_type_fhss = dot11_phy_type_unknown + 2,
            dot11_phy_type_dsss = dot11_phy_type_unknown + 3,
            dot11_phy_type_irbaseband = dot11_phy_type_unknown + 4,
            dot11_phy_type_ofdm = dot11_phy_type_unknown + 5,
            dot11_phy_type_hrdsss = dot11_phy_type_unknown + 6,
            dot11_phy_type_erp = dot11_phy_type_unknown + 7,
            dot11_phy_type_ht = dot11_phy_type_unknown + 8,
            dot11_phy_type_IHV_start = dot11_phy_type_unknown + 9,
            dot11_phy_type_IHV_end = dot11_phy_type_unknown + 10,
        }

        /// <summary>
        /// Members are numbered 0 upward in declaration order to match the native fail reasons, so
        /// inserting or reordering one would make ReasonToString report the wrong text.
        /// </summary>
        enum WLAN_HOSTED_NETWORK_REASON
        {
            wlan_hosted_network_reason_success,
            wlan_hosted_network_reason_unspecified,
            wlan_hosted_network_reason_bad_parameters,
            wlan_hosted_network_reason_service_shutting_down,
            wlan_hosted_network_reason_insufficient_resources,
            wlan_hosted_network_reason_elevation_required,
            wlan_hosted_network_reason_read_only,
            wlan_hosted_network_reason_persistence_failed,
            wlan_hosted_network_reason_crypt_error,
            wlan_hosted_network_reason_impersonation,
            wlan_hosted_network_reason_stop_before_start,
            wlan_hosted_network_reason_interface_available,
            wlan_hosted_network_reason_interface_unavailable,
            wlan_hosted_network_reason_miniport_stopped,
            wlan_hosted_network_reason_miniport_started,
            wlan_hosted_network_reason_incompatible_connection_started,
            wlan_hosted_network_reason_incompatible_connection_stopped,
            wlan_hosted_network_reason_user_action,
            wlan_hosted_network_reason_client_abort,
            wlan_hosted_network_reason_ap_start_failed,
            wlan_hosted_network_reason_peer_arrived,
            wlan_hosted_network_reason_peer_departed,
            wlan_hosted_network_reason_peer_timeout,
            wlan_hosted_network_reason_gp_denied,
            wlan_hosted_network_reason_service_unavailable,
            wlan_hosted_network_reason_device_change,
            wlan_hosted_network_reason_properties_change,
            wlan_hosted_network_reason_virtual_station_blocking_use,
            wlan_hosted_network_reason_service_available_on_virtual_station
        }

        /// <summary>
        /// Turns a fail reason received from an out parameter into text for the log and for the
        /// messages InitHostedNetwork returns; each declared member has its own case.
        /// </summary>
        private string ReasonToString(WLAN_HOSTED_NETWORK_REASON reason) {
            switch (reason) {
                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_success:
                    return ("Ok");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_unspecified:
                    return ("Unspecifed");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_bad_parameters:
                    return ("Bad parameters");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_service_shutting_down:
                    return ("Service shutting down");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_insufficient_resources:
                    return ("Insufficient resources");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_elevation_required:
                    return ("Elevation required");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_read_only:
                    return ("Read only");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_persistence_failed:
                    return ("persistence_failed");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_crypt_error:
                    return ("Crypt error");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_impersonation:
                    return ("Impersonation");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_stop_before_start:
                    return ("Stop before start");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_interface_available:
                    return ("Interface available");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_interface_unavailable:
                    return ("Interface unavailable");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_miniport_stopped:
                    return ("Miniport stopped");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_miniport_started:
                    return ("Miniport started");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_incompatible_connection_started:
                    return ("Connection started");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_incompatible_connection_stopped:
                    return ("Connection stopped");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_user_action:
                    return ("User action");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_client_abort:
                    return ("client_abort");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_ap_start_failed:
                    return ("Ap start failed");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_peer_arrived:
                    return ("Peer arrived");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_peer_departed:
                    return ("Peer departed");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_peer_timeout:
                    return ("Peer timeout");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_gp_denied:
                    return ("Gp denied");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_service_unavailable:
                    return ("Service unavailable");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_device_change:
                    return ("Device change");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_properties_change:
                    return ("Properties change");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_virtual_station_blocking_use:
                    return ("Virtual station blocking use");

                case WLAN_HOSTED_NETWORK_REASON.wlan_hosted_network_reason_service_available_on_virtual_station:
                    return ("Service available on virtual station");

                // Reached for any number outside 0 through 28, because a value cast from native
                // output is not range-checked against the enum.
                default:
                    return ("Unknow reason");
            }
        }
        /// <summary>
        /// Mirrors one native peer entry: a 6-byte MAC address marshaled inline, followed by the
        /// authentication state as a 4-byte enum.
        /// </summary>
        struct WLAN_HOSTED_NETWORK_PEER_STATE
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] PeerMacAddress;
            public WLAN_HOSTED_NETWORK_PEER_AUTH_STATE PeerAuthState;
        }

        /// <summary>
        /// Used only as the field type in the peer-state struct; its values 0 and 1 follow
        /// declaration order.
        /// </summary>
        enum WLAN_HOSTED_NETWORK_PEER_AUTH_STATE
        {
            wlan_hosted_network_peer_state_invalid,
            wlan_hosted_network_peer_state_authenticated
        }

        /// <summary>
        /// Opens a WLAN client handle into the out parameter; StopHostedNetwork closes the shared
        /// handle and GetStatus closes its own local one.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        private static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("wlanapi.dll", SetLastError = true)]
        private static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        /// <summary>
        /// Starts the hosted network on behalf of this handle; a nonzero return comes with
        /// pFailReason set, which callers pass to ReasonToString.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        private static extern uint WlanHostedNetworkStartUsing(IntPtr hClientHandle, out WLAN_HOSTED_NETWORK_REASON pFailReason, IntPtr pvReserved);

        /// <summary>
        /// Releases this handle's use of the hosted network; StopHostedNetwork calls it only when
        /// it already holds a handle.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        private static extern uint WlanHostedNetworkStopUsing(IntPtr hClientHandle, out WLAN_HOSTED_NETWORK_REASON pFailReason, IntPtr pvReserved);

        /// <summary>
        /// Stops the hosted network whichever handle started it; StopHostedNetwork uses it when it
        /// had to open a fresh handle.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        private static extern uint WlanHostedNetworkForceStop(IntPtr hClientHandle, out WLAN_HOSTED_NETWORK_REASON pFailReason, IntPtr pvReserved);

        /// <summary>
        /// Writes the property chosen by OpCode from a caller-allocated buffer of dwDataSize bytes;
        /// InitHostedNetwork frees that buffer right after the call.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        private static extern uint WlanHostedNetworkSetProperty(IntPtr hClientHandle, WLAN_HOSTED_NETWORK_OPCODE OpCode, uint dwDataSize, IntPtr pvData, out WLAN_HOSTED_NETWORK_REASON pFailReason, IntPtr pvReserved);

        /// <summary>
        /// Hands back a buffer allocated by the WLAN service in pvData, which the caller releases
        /// with WlanFreeMemory once it has been read.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        private static extern uint WlanHostedNetworkQueryProperty(IntPtr hClientHandle, WLAN_HOSTED_NETWORK_OPCODE OpCode, out int pdwDataSize, out IntPtr pvData, out WLAN_HOSTED_NETWORK_REASON pFailReason, IntPtr pvReserved);

        /// <summary>
        /// Both flags are marshaled as 4-byte Win32 BOOLs; the key buffer and its length come from
        /// InitHostedNetwork.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        private static extern uint WlanHostedNetworkSetSecondaryKey(IntPtr hClientHandle, uint dwKeyLength, IntPtr pucKeyData, [In,MarshalAs(UnmanagedType.Bool)] bool bIsPassPhrase, [In,MarshalAs(UnmanagedType.Bool)] bool bPersistent, out WLAN_HOSTED_NETWORK_REASON pFailReason, IntPtr pvReserved);

        /// <summary>
        /// The status buffer is allocated by the service, and GetStatus frees it with
        /// WlanFreeMemory after copying it.
        /// </summary>
        [DllImport("wlanapi.dll", SetLastError = true)]
        private static extern uint WlanHostedNetworkQueryStatus(IntPtr hClientHandle, out IntPtr pWlanHostedNetworkStatus, IntPtr pvReserved);

        [DllImport("wlanapi.dll", SetLastError = true)]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        /// <summary>
        /// Native SSID layout: a length count followed by a fixed 32-byte array, of which only the
        /// first uSSIDLength bytes hold the name.
        /// </summary>
        struct DOT11_SSID
        {
            public uint uSSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ucSSID;
        };

        /// <summary>
        /// Layout both written and read through the connection-settings property: the SSID followed
        /// by the peer limit.
        /// </summary>
        private struct WLAN_HOSTED_NETWORK_CONNECTION_SETTINGS
        {
            public DOT11_SSID hostedNetworkSSID;
            public uint dwMaxNumberOfPeers;
        };

        /// <summary>
        /// Read from the service buffer by PtrToStructure in field order; PeerList is a single
        /// inline entry, so at most the first peer is copied, and GetStatus reads only
        /// HostedNetworkState.
        /// </summary>
        private struct WLAN_HOSTED_NETWORK_STATUS
        {
            public WLAN_HOSTED_NETWORK_STATE HostedNetworkState;
            public Guid IPDeviceID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] wlanHostedNetworkBSSID;
            public DOT11_PHY_TYPE dot11PhyType;
            public uint ulChannelFrequency;
            public uint dwNumberOfPeers;
            public WLAN_HOSTED_NETWORK_PEER_STATE PeerList;
        };

        /// <summary>
        /// Shared client handle, IntPtr.Zero when none is open; InitHostedNetwork and
        /// StartHostedNetwork store into it, and StopHostedNetwork resets it only after a
        /// successful close.
        /// </summary>
        IntPtr mWlanHandle;

        /// <summary>
        /// Starts with no handle, so the first StartHostedNetwork or StopHostedNetwork call opens
        /// one itself.
        /// </summary>
        public HostedNetwork() {
            mWlanHandle = IntPtr.Zero;
        }

       /**
        * Initializes the WiFi infrastructure by opening a WiFi handle and setting both SSID
        * and passphrase (needed to run a hostednetwork).
        * @param ssid Requested SSID.
        * @param pass Passhrase to use.
        * @return An empty string if successful, else an error message.
        */
        public string InitHostedNetwork(string ssid, string pass)
        {
            WLAN_HOSTED_NETWORK_REASON failReason;
            uint negotiatedVersion;
            string retStr = string.Empty;

            // The new handle goes straight into mWlanHandle; on any failure after this point it
            // stays stored, so a later StopHostedNetwork takes its stop-using branch and a later
            // StartHostedNetwork returns true at once.
            uint retVal = WlanOpenHandle(WLAN_API_VERSION_2_0, IntPtr.Zero, out negotiatedVersion, out mWlanHandle);
            if (retVal != ERROR_SUCCESS)
            {
                retStr = "Failed opening WLAN handle";
                Logger.WriteLine(Logger.LogLevel.Error, retStr);
                return retStr;
            }
            WLAN_HOSTED_NETWORK_CONNECTION_SETTINGS connSettings = new WLAN_HOSTED_NETWORK_CONNECTION_SETTINGS();
            // ucSSID marshals as exactly 32 bytes, so the name is space-padded to that width while
            // uSSIDLength keeps the real length: a 7-character SSID gets 25 spaces and length 7.
            // An SSID over 32 characters makes the count negative and the string constructor
            // throws.
            string padding = new string(' ',32-ssid.Length);
            connSettings.hostedNetworkSSID.uSSIDLength = (uint)ssid.Length;
            // Encoding.ASCII writes one byte per character, replacing any non-ASCII one with '?',
            // so the byte count still equals ssid.Length.
            connSettings.hostedNetworkSSID.ucSSID = Encoding.ASCII.GetBytes(ssid+padding);
            // Allows up to 16 connected clients.
            connSettings.dwMaxNumberOfPeers = 16;

            // The API takes a raw pointer, so the settings are copied to unmanaged memory; that
            // copy is freed right after the call, before the result is checked, on success and
            // failure alike.
            IntPtr connSettingsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(connSettings));
            Marshal.StructureToPtr(connSettings, connSettingsPtr, true);

            retVal = WlanHostedNetworkSetProperty(mWlanHandle, WLAN_HOSTED_NETWORK_OPCODE.wlan_hosted_network_opcode_connection_settings, (uint)Marshal.SizeOf(connSettings), connSettingsPtr, out failReason, IntPtr.Zero);
            Marshal.FreeHGlobal(connSettingsPtr);
            if (retVal != ERROR_SUCCESS)
            {
                retStr = "Failed applying SSID: "+ReasonToString(failReason);
                Logger.WriteLine(Logger.LogLevel.Error, retStr);
                return retStr;
            }

            // StringToHGlobalAnsi writes a terminating zero after the characters, and the length
            // passed counts it: an 8-character passphrase is sent as 9 bytes.
            int iKeyLen = pass.Length + 1;
            IntPtr passPtr = Marshal.StringToHGlobalAnsi(pass);
            // Both flags are true: the key is passed as a passphrase and marked persistent.
            retVal = WlanHostedNetworkSetSecondaryKey(mWlanHandle, (uint)iKeyLen, passPtr, true, true, out failReason, IntPtr.Zero);
            Marshal.FreeHGlobal(passPtr);
            if (retVal != ERROR_SUCCESS)
            {
                retStr = "Failed applying passphrase: " + ReasonToString(failReason);
                Logger.WriteLine(Logger.LogLevel.Error,retStr);
                return retStr;
            }

            // The network is started only after SSID and key have both been applied; if either
            // step fails, the method returns before starting.
            retVal = WlanHostedNetworkStartUsing(mWlanHandle, out failReason, IntPtr.Zero);
            if (retVal != ERROR_SUCCESS)
            {
                retStr = "Failed starting hosted network: " + ReasonToString(failReason);
                Logger.WriteLine(Logger.LogLevel.Error,  retStr);
                return retStr;
            }

            Logger.WriteLine(Logger.LogLevel.Debug, "Running with SSID: {0:S}", ssid);
            // Empty on success; every failure path instead returns the text it has already logged.
            return retStr;
        }

        // /**
        //  * Stops the hosted network. Closes the WiFi infratructure and
        //  * cleans up.
        //  * @return Bool_true if successful, else Bool_false.
        //  */
        public bool StopHostedNetwork()
        {
            WLAN_HOSTED_NETWORK_REASON failReason;
            // No handle held means no start went through this instance, or it was already stopped,
            // so a fresh handle is opened and whatever hosted network is running is force-stopped.
            if (mWlanHandle == IntPtr.Zero)
            {
                uint negotiatedVersion;

                uint retVal = WlanOpenHandle(WLAN_API_VERSION_2_0, IntPtr.Zero, out negotiatedVersion, out mWlanHandle);
                if (retVal != ERROR_SUCCESS)
                {
                    Logger.WriteLine(Logger.LogLevel.Error, "Failed opening WLAN handle");
                    return false;
                }

                //Force stop!
                retVal = WlanHostedNetworkForceStop(mWlanHandle, out failReason, IntPtr.Zero);
                if (retVal != ERROR_SUCCESS)
                {
                    Logger.WriteLine(Logger.LogLevel.Error, "Failed force stopping hosted network: {0}", ReasonToString(failReason));
                    return false;
                }
            }
            else
            {
                // With a handle held, only that handle's use of the network is released.
                uint retVal = WlanHostedNetworkStopUsing(mWlanHandle, out failReason, IntPtr.Zero);
                if (retVal != ERROR_SUCCESS)
                {
                    Logger.WriteLine(Logger.LogLevel.Error, "Failed stopping hosted network: {0}", ReasonToString(failReason));
                    return false;
                }
            }


            // Reached only after a successful stop; failures after a handle is open return false
            // with it still stored in mWlanHandle, so a retry takes the stop-using branch.
            if (WlanCloseHandle(mWlanHandle, IntPtr.Zero) != ERROR_SUCCESS)
            {
                Logger.WriteLine(Logger.LogLevel.Error, "Failed closing WLAN handle");
                return false;
            }
            // Cleared only after a successful close, so the next StartHostedNetwork opens a fresh
            // handle and starts the network again.
            mWlanHandle = IntPtr.Zero;
            Logger.WriteLine(Logger.LogLevel.Debug, "Stopped");

            return true;
        }

        // /**
        //  * Starts the hosted network. Sets up by allocating a new WiFi handle
        //  * if not already allocated.
        //  * @return Bool_true if successful, else Bool_false.
        //  */
        public bool StartHostedNetwork()
        {
            // Acts only when no handle is held; with one held it returns true without any API
            // call, treating the network as already running under that handle.
            if (mWlanHandle == IntPtr.Zero)
            {
                uint negotiatedVersion;
                WLAN_HOSTED_NETWORK_REASON failReason;

                uint retVal = WlanOpenHandle(WLAN_API_VERSION_2_0, IntPtr.Zero, out negotiatedVersion, out mWlanHandle);
                if (retVal != ERROR_SUCCESS)
                {
                    Logger.WriteLine(Logger.LogLevel.Error, "Failed opening WLAN handle");
                    return false;
                }

                // If starting fails, the opened handle stays in mWlanHandle, so a second call
                // takes the held-handle path and returns true without trying to start again.
                retVal = WlanHostedNetworkStartUsing(mWlanHandle, out failReason, IntPtr.Zero);
                if (retVal != ERROR_SUCCESS)
                {
                    Logger.WriteLine(Logger.LogLevel.Error, "Failed starting hosted network: " + ReasonToString(failReason));
                    return false;
                }

                Logger.WriteLine(Logger.LogLevel.Debug, "Hosted network running");
            }
            return true;
        }

        // /**
        //  * Gets the hosted network status.
        //  * @return A string containing various state information if successful,
        //  * else an empty string.
        //  */

        public string GetStatus ()
        {

            WLAN_HOSTED_NETWORK_REASON failReason;
            IntPtr hWlanHandle;
            uint negotiatedVersion;

            // A local handle is used instead of mWlanHandle, so querying status never changes the
            // start/stop state; every return after this open closes it.
            uint retVal = WlanOpenHandle(WLAN_API_VERSION_2_0, IntPtr.Zero, out negotiatedVersion, out hWlanHandle);
            if (retVal != ERROR_SUCCESS)
            {
                Logger.WriteLine(Logger.LogLevel.Error, "Failed opening WLAN handle");
                return "";
            }

            IntPtr statusPtr = new IntPtr();
            int dataSize = 0;
                
            retVal = WlanHostedNetworkQueryStatus(hWlanHandle, out statusPtr, IntPtr.Zero);
            if (retVal != ERROR_SUCCESS)
            {
                Logger.WriteLine(Logger.LogLevel.Error, "Failed querying network status");
                WlanCloseHandle(hWlanHandle, IntPtr.Zero);
                return "";
            }


            WLAN_HOSTED_NETWORK_STATUS status;
            // WlanFreeMemory in the finally block releases the service buffer even if marshaling
            // throws; status is a managed copy, so it stays readable after the free.
            try
            {
                status = (WLAN_HOSTED_NETWORK_STATUS)Marshal.PtrToStructure(statusPtr, typeof(WLAN_HOSTED_NETWORK_STATUS));
            }
            finally
            {
                WlanFreeMemory(statusPtr);
            }

            // Unavailable and idle return fixed text; only the active state goes on to fetch the
            // SSID from the connection settings.
            switch (status.HostedNetworkState)
            {
                case WLAN_HOSTED_NETWORK_STATE.wlan_hosted_network_unavailable:
                    {
                        WlanCloseHandle(hWlanHandle, IntPtr.Zero);
                        return ("Not available");
                    }

                case WLAN_HOSTED_NETWORK_STATE.wlan_hosted_network_idle:
                    {
                        WlanCloseHandle(hWlanHandle, IntPtr.Zero);
                        return ("Not started");
                    }
                default:
                    {
                        IntPtr connSettingsPtr = new IntPtr();
                        dataSize = 0;
                        // The service allocates the settings buffer and returns it in
                        // connSettingsPtr; dataSize receives its size but is not used when reading
                        // it.
                        retVal = WlanHostedNetworkQueryProperty(hWlanHandle, WLAN_HOSTED_NETWORK_OPCODE.wlan_hosted_network_opcode_connection_settings, out dataSize, out connSettingsPtr, out failReason, IntPtr.Zero);
                        if (retVal != ERROR_SUCCESS)
                        {
                            Logger.WriteLine(Logger.LogLevel.Error, "Failed getting connection settings: " + ReasonToString(failReason));
                            WlanCloseHandle(hWlanHandle, IntPtr.Zero);
                            return ("");
                        }
                        WlanCloseHandle(hWlanHandle, IntPtr.Zero);

                        WLAN_HOSTED_NETWORK_CONNECTION_SETTINGS connSettings;
                        try
                        {
                            connSettings = (WLAN_HOSTED_NETWORK_CONNECTION_SETTINGS)Marshal.PtrToStructure(connSettingsPtr, typeof(WLAN_HOSTED_NETWORK_CONNECTION_SETTINGS));
                        }
                        finally
                        {
                            WlanFreeMemory(connSettingsPtr);
                        }

                        // Decodes only the first uSSIDLength bytes of the 32-byte array, so
                        // trailing padding is dropped: length 7 over "MyNet12" followed by 25
                        // spaces returns "MyNet12".
                        return (Encoding.ASCII.GetString(connSettings.hostedNetworkSSID.ucSSID, 0, (int)connSettings.hostedNetworkSSID.uSSIDLength));
                    }
            }
        }
    }
}
