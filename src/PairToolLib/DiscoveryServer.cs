using Kvaser.Kvrlib;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PairToolLib
{
    /**
     * Makes this host findable by the devices on the hosted network: once a
     * second sends this host's name to the network's broadcast address.
     */
    public class DiscoveryServer
    {
        public const int DISCOVERY_PORT = 30200;
        const int PERIOD_MS = 1000;
        byte[] ip;
        Timer timer;
        UdpClient udp = new UdpClient();

        public DiscoveryServer()
        {
            // Required for sending to a broadcast address.
            udp.EnableBroadcast = true;
        }

        /**
         * Sets the address to send to.
         * @param ip The address; its first four bytes are used
         */
        public void setIp(Kvrlib.Address ip)
        {
            byte[] bytes = new byte[4];
            // Copies only the first four bytes, so the target is IPv4, and ip.address must hold at
            // least four bytes.
            Array.Copy(ip.address, bytes, 4);
            this.ip = bytes;
        }

        /**
         * (Re)starts sending, if an address is set.
         */
        public void Start()
        {
            // Stops first so a restart does not leave an old timer sending.
            Stop();
            if (ip == null)
            {
                Logger.WriteLine(Logger.LogLevel.Debug, "Discovery: no address set");
                return;
            }
            IPEndPoint target = new IPEndPoint(new IPAddress(ip), DISCOVERY_PORT);
            Logger.WriteLine(Logger.LogLevel.Debug, "Discovery: sending to {0}", target);
            // A due time of 0 sends at once, then every PERIOD_MS on a thread-pool thread.
            timer = new Timer(Send, target, 0, PERIOD_MS);
        }

        /**
         * Stops sending.
         */
        public void Stop()
        {
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        void Send(object target)
        {
            // The host name is read again on every tick.
            byte[] name = Encoding.ASCII.GetBytes(Dns.GetHostName());
            // Socket errors are logged instead of thrown, so the timer keeps sending.
            try
            {
                udp.Send(name, name.Length, (IPEndPoint)target);
            }
            catch (SocketException e)
            {
                Logger.WriteLine(Logger.LogLevel.Error, "Discovery: failed sending to {0}: {1}", target, e.Message);
            }
        }
    }
}
