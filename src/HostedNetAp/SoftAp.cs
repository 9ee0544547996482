using Kvaser.Kvrlib;
using PairToolLib;
using System.Threading;

namespace HostedNetAp
{
    class SoftAp : ISoftAP
    {
        WiFiPipeServer pipeServer;
        DiscoveryServer discoveryServer;
        AutoResetEvent TerminateNow;
        HostedNetwork wifi;
        public SoftAp()
        {
            Logger.Init();
            wifi = new HostedNetwork();
            TerminateNow = new AutoResetEvent(false);
            pipeServer = new WiFiPipeServer(this);
            discoveryServer = new DiscoveryServer();
            ConsoleCtrlHandler.SetConsoleCtrlHandler(ConsoleEventHandler, true);
        }

        void Dispose()
        {
            wifi.StopHostedNetwork();
            pipeServer.Close();
            discoveryServer.Stop();
        }

        bool ConsoleEventHandler(ConsoleCtrlHandler.CtrlType sig)
        {
            // Only the close event is handled here; other signals return false and fall through to
            // default handling.
            if (sig == ConsoleCtrlHandler.CtrlType.CTRL_CLOSE_EVENT)
            {
                Dispose();
                return true;
            }
            return false;
        }

        static int Main(string[] args)
        {
            SoftAp softApp = new SoftAp();
            Logger.WriteLine(Logger.LogLevel.Debug, "Started");
            softApp.wifi.StartHostedNetwork();
            softApp.discoveryServer.Start();
            // Blocks until Stop() sets the event; it starts unsignalled, so Main waits here until
            // that call.
            softApp.TerminateNow.WaitOne();
            softApp.Dispose();
            return 0;
        }
        /**
         * Set network name (SSID) and passphrase to broadcast. Starts the network first
         * time called, otherwise changes (already running) SSID and passphrase. Note that
         * passphrase are read-protected, i.e. no getter.
         * @param ssid New network name
         * @param pass new passphrase
         */
        public string SetCreds(string ssid, string pass)
        {
            string retStr = wifi.InitHostedNetwork(ssid, pass);
            // An empty string from InitHostedNetwork means success; only then is the service
            // checked, and the first non-empty message is returned.
            if (retStr == string.Empty)
            {
                retStr = ServiceCtrl.ServiceCheck();
            }
            return retStr;
        }
        /**
         * Tell application to stop.
         */
        public void Stop()
        {
            TerminateNow.Set();
        }
        /**
         * @brief setting the IP to use for discovery
         *
         * @param devIp
         */
        public void SetIp(Kvrlib.Address devIp)
        {
            // Overwrites element 3 of the given address with 0xff before handing it to the
            // discovery server, so the caller's own address object may be changed too.
            devIp.address[3] = 0xff;
            discoveryServer.setIp(devIp);
            discoveryServer.Start();
        }
        public string GetStatus()
        {
            return wifi.GetStatus();
        }
    }
}
