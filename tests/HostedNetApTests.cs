/*
 * Runs HostedNetAp as a separate dotnet process for each test. The constructor launches it,
 * buffers its standard output under a lock and connects to its named pipe. Send writes a command
 * with its argument lines and reads exactly one reply line, matching the server's one reply per
 * command. Dispose closes the pipe and kills the process if it still runs.
 */
using PairToolLib;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Tests
{
    // Each test starts HostedNetAp, with the stand-ins below it, and talks to it over its pipe as the pair tool does.
    public class HostedNetApTests : IDisposable
    {
        /// <summary>
        /// POSIX hangup signal number, sent through libc kill, so HangupCleansUp needs a Unix
        /// platform.
        /// </summary>
        const int SIGHUP = 1;
        readonly Process program;
        readonly StringBuilder output = new StringBuilder();
        readonly NamedPipeClientStream pipe = new NamedPipeClientStream(".", WiFiPipeServer.PIPE_NAME, PipeDirection.InOut);
        readonly StreamReader reader;
        readonly StreamWriter writer;

        [DllImport("libc")]
        static extern int kill(int pid, int sig);

        public HostedNetApTests()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "HostedNetAp.dll"));
            start.RedirectStandardOutput = true;
            program = Process.Start(start);
            // Output lines arrive on another thread, hence the lock; the end of the stream gives
            // null Data, which adds an empty line.
            program.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
            program.BeginOutputReadLine();
            // Waits up to 10 s for the program to create its pipe and throws a TimeoutException
            // otherwise.
            pipe.Connect(10000);
            reader = new StreamReader(pipe, Encoding.ASCII);
            writer = new StreamWriter(pipe, Encoding.ASCII);
            writer.AutoFlush = true;
        }

        public void Dispose()
        {
            // Closing the pipe first lets the server see its client leave before the process is
            // killed.
            pipe.Dispose();
            if (!program.HasExited)
            {
                program.Kill();
            }
            program.WaitForExit();
        }

        string Send(params string[] lines)
        {
            foreach (string line in lines)
            {
                writer.WriteLine(line);
            }
            return reader.ReadLine();
        }

        void AssertEnds(int exitCode)
        {
            // The timed wait bounds the test at 10 s; the untimed call then waits for redirected
            // output to be fully read before ExitCode is checked.
            Assert.True(program.WaitForExit(10000));
            program.WaitForExit();
            Assert.Equal(exitCode, program.ExitCode);
        }

        [Fact]
        public void Credentials()
        {
            Assert.Equal("Not available", Send("GetStatus"));
            // The passphrase "short" is rejected with an error reply, and the network stays
            // unchanged.
            Assert.Equal("Failed applying passphrase: Bad parameters", Send("SetCreds", "KvaserPair", "short"));
            Assert.Equal("", Send("SetCreds", "KvaserPair", "secret123"));
            Assert.Equal("KvaserPair", Send("GetStatus"));
        }

        [Fact]
        public void DiscoveryGoesToTheBroadcastAddress()
        {
            // 256 is outside an octet's range, so IPAddress.TryParse fails and the invalid-address
            // reply comes back.
            Assert.Equal("Invalid IP address: 127.0.0.256", Send("SetIp", "127.0.0.256"));
            using (Socket udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Packet information lets ReceiveMessageFrom report the datagram's destination
                // address, not just its sender.
                udp.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
                // Bound before SetIp, because discovery sends its first datagram at once, with a
                // due time of 0.
                udp.Bind(new IPEndPoint(IPAddress.Any, DiscoveryServer.DISCOVERY_PORT));
                udp.ReceiveTimeout = 5000;
                Assert.Equal("", Send("SetIp", "127.0.0.9"));
                byte[] datagram = new byte[256];
                SocketFlags flags = SocketFlags.None;
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                IPPacketInformation packet;
                int length = udp.ReceiveMessageFrom(datagram, 0, datagram.Length, ref flags, ref sender, out packet);
                Assert.Equal(IPAddress.Parse("127.0.0.255"), packet.Address);
                Assert.Equal(Dns.GetHostName(), Encoding.ASCII.GetString(datagram, 0, length));
            }
        }

        [Fact]
        public void StopEndsTheProgram()
        {
            Assert.Equal("Unknown command: Pair", Send("Pair"));
            Assert.Equal("", Send("Stop"));
            AssertEnds(0);
        }

        [Fact]
        public void HangupCleansUp()
        {
            Assert.Equal("", Send("SetCreds", "KvaserPair", "secret123"));
            // kill returns 0 when the signal was delivered.
            Assert.Equal(0, kill(program.Id, SIGHUP));
            AssertEnds(0);
            // Logger lines read "time level: message", so this finds the Debug line "Stopped"
            // written during cleanup.
            Assert.Contains("Debug: Stopped", output.ToString());
        }
    }
}
