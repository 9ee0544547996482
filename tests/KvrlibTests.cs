/*
 * xUnit checks of the status codes kvrlib returns. The constructor initializes the library before
 * every test. The tests cover unload and reinitialize, profile and channel limits, zero versus
 * nonzero config and discovery handles, and the regulatory domain check on scans.
 */
using Kvaser.Kvrlib;
using Xunit;

namespace Tests
{
    // The kvrlib stand-in keeps one library state: these tests run one after another.
    public class KvrlibTests
    {
        public KvrlibTests()
        {
            Kvrlib.InitializeLibrary();
        }

        [Fact]
        public void LibraryLife()
        {
            // After unloading, calls return NOT_INITIALIZED until InitializeLibrary runs again.
            Kvrlib.UnloadLibrary();
            Assert.Equal(Kvrlib.Status.NOT_INITIALIZED, Kvrlib.ConfigActiveProfileSet(0, 1));
            Kvrlib.InitializeLibrary();
            Assert.Equal(Kvrlib.Status.OK, Kvrlib.ConfigActiveProfileSet(0, 1));
            Assert.NotEqual(0, Kvrlib.GetVersion());
        }

        [Fact]
        public void Configuration()
        {
            Assert.Equal(Kvrlib.Status.OK, Kvrlib.ConfigActiveProfileSet(0, 3));
            // Profiles 1 and 3 are accepted and profile 9 gives PARAMETER; channel 1 gives
            // NO_DEVICE instead.
            Assert.Equal(Kvrlib.Status.PARAMETER, Kvrlib.ConfigActiveProfileSet(0, 9));
            Assert.Equal(Kvrlib.Status.NO_DEVICE, Kvrlib.ConfigActiveProfileSet(1, 1));
            Kvrlib.ConfigHnd config = new Kvrlib.ConfigHnd();
            // A new ConfigHnd has handle 0 and is rejected; setting handle 1 makes the same call
            // succeed.
            Assert.Equal(Kvrlib.Status.PARAMETER, Kvrlib.ConfigClear(config));
            config.handle = 1;
            Assert.Equal(Kvrlib.Status.OK, Kvrlib.ConfigClear(config));
            Kvrlib.ConfigClose(config);
        }

        [Fact]
        public void Network()
        {
            Kvrlib.ConfigHnd config = new Kvrlib.ConfigHnd();
            config.handle = 1;
            Assert.Equal(Kvrlib.Status.OK, Kvrlib.NetworkConnectionTest(config, 1));
            Assert.Equal(Kvrlib.Status.OK, Kvrlib.WlanStartScan(config, 1, Kvrlib.Bss.ANY, Kvrlib.RegulatoryDomain.CHINA_MII));
            // 5 cast to RegulatoryDomain is out of the accepted range and gives PARAMETER.
            Assert.Equal(Kvrlib.Status.PARAMETER, Kvrlib.WlanStartScan(config, 1, Kvrlib.Bss.ANY, (Kvrlib.RegulatoryDomain)5));
        }

        [Fact]
        public void Discovery()
        {
            Kvrlib.DiscoveryHnd discovery = new Kvrlib.DiscoveryHnd();
            // DiscoveryHnd follows the same rule: handle 0 gives PARAMETER and handle 1 gives OK.
            Assert.Equal(Kvrlib.Status.PARAMETER, Kvrlib.DiscoveryStart(discovery, 100, 1000));
            discovery.handle = 1;
            Assert.Equal(Kvrlib.Status.OK, Kvrlib.DiscoveryStart(discovery, 100, 1000));
            Assert.Equal(Kvrlib.Status.OK, Kvrlib.DiscoveryStartEx(discovery, 100, 1000, 1));
            Assert.Equal(Kvrlib.Status.OK, Kvrlib.DiscoveryClose(discovery));
            Assert.Equal(Kvrlib.Status.OK, Kvrlib.DiscoveryClearDevicesAtExit(true));
        }
    }
}
