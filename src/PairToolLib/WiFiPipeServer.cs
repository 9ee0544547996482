using Kvaser.Kvrlib;
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Text;
using System.Threading;

namespace PairToolLib
{
    /**
     * Serves the pair tool over the named pipe "HostedNetAp", one client at a
     * time. ASCII text, one field a line: a command line, then its argument
     * lines; one reply line for each command.
     */
    public class WiFiPipeServer
    {
        public const string PIPE_NAME = "HostedNetAp";
        ISoftAP softAp;
        NamedPipeServerStream pipe;
        volatile bool closed;

        /**
         * Starts serving on a background thread.
         * @param softAp The access point that the commands go to
         */
        public WiFiPipeServer(ISoftAP softAp)
        {
            this.softAp = softAp;
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        /**
         * Stops serving.
         */
        public void Close()
        {
            // closed is set before disposing, so Serve does not open a new pipe once this one is
            // gone.
            closed = true;
            if (pipe != null)
            {
                pipe.Dispose();
            }
        }

        void Serve()
        {
            while (!closed)
            {
                try
                {
                    // With at most one instance, a second client waits until this one leaves. A
                    // new pipe is made for each client.
                    using (pipe = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1))
                    {
                        pipe.WaitForConnection();
                        StreamReader reader = new StreamReader(pipe, Encoding.ASCII);
                        StreamWriter writer = new StreamWriter(pipe, Encoding.ASCII);
                        // Each reply must reach the client before the next command is read, or the
                        // client would block.
                        writer.AutoFlush = true;
                        string command;
                        while (!closed && (command = reader.ReadLine()) != null)
                        {
                            string reply = Execute(command, reader);
                            // The client left partway through the arguments, so the connection is
                            // dropped without a reply.
                            if (reply == null)
                            {
                                break;
                            }
                            writer.WriteLine(reply);
                            // Stop is acknowledged before the access point stops, so the client
                            // still gets its reply.
                            if (command == "Stop")
                            {
                                softAp.Stop();
                            }
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    // The connection also ends this way when Close disposes the pipe. The loop
                    // then waits for the next client unless closed is set.
                    Logger.WriteLine(Logger.LogLevel.Debug, "Pipe client left: {0}", e.Message);
                }
            }
        }

        /**
         * Reads the arguments of a command and runs it.
         * @param command The command line
         * @param reader Where the argument lines come from
         * @return The reply line, or null if the client left.
         */
        string Execute(string command, StreamReader reader)
        {
            switch (command)
            {
                case "SetCreds":
                    {
                        string ssid = reader.ReadLine();
                        string pass = reader.ReadLine();
                        // A null ssid means the stream ended, and then pass is null as well, so
                        // checking pass covers both.
                        return pass == null ? null : softAp.SetCreds(ssid, pass);
                    }
                case "SetIp":
                    {
                        string text = reader.ReadLine();
                        IPAddress ip;
                        if (text == null)
                        {
                            return null;
                        }
                        if (text.Split('.').Length != 4 || !IPAddress.TryParse(text, out ip))
                        {
                            return "Invalid IP address: " + text;
                        }
                        Kvrlib.Address devIp = new Kvrlib.Address();
                        devIp.type = Kvrlib.AddressType.IPV4;
                        // An IPv4 address gives 4 bytes in network order, copied to the start of
                        // devIp.address.
                        ip.GetAddressBytes().CopyTo(devIp.address, 0);
                        softAp.SetIp(devIp);
                        return string.Empty;
                    }
                case "GetStatus":
                    return softAp.GetStatus();
                case "Stop":
                    return string.Empty;
                default:
                    return "Unknown command: " + command;
            }
        }
    }
}
