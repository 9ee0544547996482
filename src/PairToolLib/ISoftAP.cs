using Kvaser.Kvrlib;

namespace PairToolLib
{
    /**
     * What the pair tool asks of a soft access point over the pipe.
     */
    public interface ISoftAP
    {
        /**
         * Set network name and passphrase, starting the network.
         * @param ssid New network name
         * @param pass New passphrase
         * @return An empty string if successful, else an error message.
         */
        string SetCreds(string ssid, string pass);

        /**
         * Tell the access point to stop.
         */
        void Stop();

        /**
         * Set the IP of a device, used for discovery.
         * @param devIp The device's address
         */
        void SetIp(Kvrlib.Address devIp);

        /**
         * @return The network's state, or its SSID when it runs.
         */
        string GetStatus();
    }
}
