/*
 * Exposes the native kvrlib functions to .NET as static methods. Each method forwards its
 * arguments to a matching P/Invoke in NativeMethods and, where the native side returns an int,
 * casts that int to Status. Handles travel as the plain int inside ConfigHnd or DiscoveryHnd. Enum
 * arguments are cast to int, so the numbers of the nested enums are exactly what the native code
 * receives. DeviceInfo, Address and CipherInfoElement allocate their fixed-size buffers up front
 * in their constructors.
 */
using System.Runtime.InteropServices;

namespace Kvaser.Kvrlib
{
	public class Kvrlib
	{
		public Kvrlib()
		{
		}

		/// <summary>
		/// Both numbers pass straight through. Any int the native call returns becomes a Status,
		/// and a code with no named member, such as -16, still casts and shows as the bare number.
		/// </summary>
		public static Kvrlib.Status ConfigActiveProfileSet(int can_channel_no, int profile_number)
		{
			return (Kvrlib.Status)NativeMethods.kvrConfigActiveProfileSet(can_channel_no, profile_number);
		}

		/// <summary>
		/// The native function returns void, so no Status exists to report here.
		/// </summary>
		public static void ConfigClose(Kvrlib.ConfigHnd ch)
		{
			NativeMethods.kvrConfigClose(ch.handle);
		}

		public static Kvrlib.Status ConfigClear(Kvrlib.ConfigHnd ch)
		{
			return (Kvrlib.Status)NativeMethods.kvrConfigClear(ch.handle);
		}

		public static Kvrlib.Status NetworkConnectionTest(Kvrlib.ConfigHnd ch, int active)
		{
			return (Kvrlib.Status)NativeMethods.kvrNetworkConnectionTest(ch.handle, active);
		}

		/// <summary>
		/// active is forwarded unchecked. bss_type and domain are sent as their enum numbers, so
		/// Bss.ANY arrives as 2 and RegulatoryDomain.WORLD as 3.
		/// </summary>
		public static Kvrlib.Status WlanStartScan(Kvrlib.ConfigHnd ch, int active,
		                                          Kvrlib.Bss bss_type,
		                                          Kvrlib.RegulatoryDomain domain)
		{
			return (Kvrlib.Status)NativeMethods.kvrWlanStartScan(ch.handle, active,
			                                               (int)bss_type, (int)domain);
		}

		public static Kvrlib.Status DiscoveryClose(Kvrlib.DiscoveryHnd dh)
		{
			return (Kvrlib.Status)NativeMethods.kvrDiscoveryClose(dh.handle);
		}

		/// <summary>
		/// The int times are reinterpreted as uint. In an unchecked context a negative value wraps,
		/// so a delay of -1 ms reaches the native side as 4294967295.
		/// </summary>
		public static Kvrlib.Status DiscoveryStart(Kvrlib.DiscoveryHnd dh,
		                                           int delay_ms, int timeout_ms)
		{
			return (Kvrlib.Status)NativeMethods.kvrDiscoveryStart(dh.handle,
			                                                (uint)delay_ms,
			                                                (uint)timeout_ms);
		}

		/// <summary>
		/// delay_ms and timeout_ms are converted the same way as in DiscoveryStart, and add_stored
		/// is passed through as an int.
		/// </summary>
		public static Kvrlib.Status DiscoveryStartEx(Kvrlib.DiscoveryHnd dh,
		                                             int delay_ms, int timeout_ms,
		                                             int add_stored)
		{
			return (Kvrlib.Status)NativeMethods.kvrDiscoveryStartEx(dh.handle,
			                                                  (uint)delay_ms,
			                                                  (uint)timeout_ms,
			                                                  add_stored);
		}

		/// <summary>
		/// The bool becomes 1 for true and 0 for false before it crosses into native code.
		/// </summary>
		public static Kvrlib.Status DiscoveryClearDevicesAtExit(
		    [MarshalAs(UnmanagedType.U1)] bool onoff)
		{
			return (Kvrlib.Status)NativeMethods.kvrDiscoveryClearDevicesAtExit(onoff ? 1 : 0);
		}

		/// <summary>
		/// Returns the native 16-bit version word unchanged, without splitting it into parts.
		/// </summary>
		public static ushort GetVersion()
		{
			return NativeMethods.kvrGetVersion();
		}

		public static void InitializeLibrary()
		{
			NativeMethods.kvrInitializeLibrary();
		}

		public static void UnloadLibrary()
		{
			NativeMethods.kvrUnloadLibrary();
		}

		/// <summary>
		/// Members without an explicit value continue from the previous one, so PROTECTED is 2 and
		/// PRIVATE is 3.
		/// </summary>
		public enum Accessibility
		{
			UNKNOWN = 0,
			PUBLIC = 1,
			PROTECTED,
			PRIVATE
		}

		/// <summary>
		/// By implicit numbering IPV6 is 2, IPV4_PORT is 3 and MAC is 4.
		/// </summary>
		public enum AddressType
		{
			UNKNOWN = 0,
			IPV4 = 1,
			IPV6,
			IPV4_PORT,
			MAC
		}

		/// <summary>
		/// ALL is 255, which includes the bits of BROADCAST (1) and of STORED, which is implicitly
		/// 2.
		/// </summary>
		public enum AddressTypeFlag
		{
			ALL = 255,
			BROADCAST = 1,
			STORED
		}

		public enum Availability
		{
			NONE = 0,
			FOUND_BY_SCAN = 1,
			STORED
		}

		/// <summary>
		/// WlanStartScan sends these numbers to the native library, so renumbering them changes
		/// what the device is asked for.
		/// </summary>
		public enum Bss
		{
			INFRASTRUCTURE = 0,
			INDEPENDENT = 1,
			ANY = 2
		}

		public enum ConfigMode
		{
			R = 0,
			RW = 1,
			ERASE = 2
		}

		public enum DeviceUsage
		{
			UNKNOWN = 0,
			FREE = 1,
			REMOTE = 2,
			USB = 3,
			CONFIG = 4
		}

		public enum NetworkState
		{
			UNKNOWN = 0,
			INVALID = 1,
			STARTUP = 2,
			INITIALIZING = 3,
			NOT_CONNECTED = 4,
			CONNECTION_DELAY = 5,
			CONNECTING = 6,
			CONNECTED = 7,
			AUTHENTICATING = 8,
			AUTHENTICATION_FAILED = 9,
			ONLINE = 10,
			FAILED_MIC = 11
		}

		public enum RegulatoryDomain
		{
			JAPAN_TELEC = 0,
			EUROPE_ETSI = 1,
			NORTH_AMERICA_FCC = 2,
			WORLD = 3,
			CHINA_MII = 4
		}

		/// <summary>
		/// RemoteState and ServiceState carry identical numbers 0 to 15 and differ only in the name
		/// of the zero member.
		/// </summary>
		public enum RemoteState
		{
			VOID_ = 0,
			AVAILABLE = 1,
			DISCOVERED = 2,
			STARTING = 3,
			STARTED = 4,
			CONNECTION_DOWN = 5,
			CONNECTION_UP = 6,
			REDISCOVER = 7,
			UNWILLING = 8,
			REDISCOVER_PENDING = 9,
			CLOSING = 10,
			REMOVE_ME = 11,
			STANDBY = 12,
			CONFIG_CHANGED = 13,
			STOPPING = 14,
			INSTALLING = 15
		}

		public enum ServiceState
		{
			_VOID = 0,
			AVAILABLE = 1,
			DISCOVERED = 2,
			STARTING = 3,
			STARTED = 4,
			CONNECTION_DOWN = 5,
			CONNECTION_UP = 6,
			REDISCOVER = 7,
			UNWILLING = 8,
			REDISCOVER_PENDING = 9,
			CLOSING = 10,
			REMOVE_ME = 11,
			STANDBY = 12,
			CONFIG_CHANGED = 13,
			STOPPING = 14,
			INSTALLING = 15
		}

		/// <summary>
		/// START_OK through ERR_ENCRYPTION_PWD take the values 1 to 7 implicitly.
		/// </summary>
		public enum StartInfo
		{
			NONE = 0,
			START_OK,
			ERR_IN_USE,
			ERR_PWD,
			ERR_NOTME,
			ERR_CONFIGURING,
			ERR_PARAM,
			ERR_ENCRYPTION_PWD
		}

		/// <summary>
		/// Zero means success and every error is negative. The wrapper methods produce these values
		/// by casting the native int.
		/// </summary>
		public enum Status
		{
			OK = 0,
			NOT_INITIALIZED = -1,
			GENERIC = -2,
			CHECKSUM = -3,
			PARAMETER = -4,
			PASSWORD = -5,
			BLANK = -6,
			NO_DEVICE = -7,
			NO_ANSWER = -8,
			NOT_IMPLEMENTED = -9,
			PERMISSION_DENIED = -10,
			OUT_OF_SPACE = -11,
			NO_SERVICE = -12,
			DUPLICATED_DEVICE = -13,
			XML_VALIDATION = -14,
			BUFFER_TOO_SMALL = -15
		}

		/// <summary>
		/// Holds the native configuration handle as a bare int that starts at 0. Every wrapper
		/// taking a ConfigHnd passes this field by value.
		/// </summary>
		public class ConfigHnd
		{
			public int handle;
			public ConfigHnd()
			{
				this.handle = 0;
			}
		}

		/// <summary>
		/// Pairs an address type with a 20-byte buffer. A 4-byte enum plus 20 bytes totals 24, the
		/// size declared for kvrlibC.kvrAddress.
		/// </summary>
		public class Address
		{
			public Kvrlib.AddressType type;
			public byte[] address;
			public Address()
			{
				this.type = Kvrlib.AddressType.UNKNOWN;
				this.address = new byte[20];
			}
		}

		/// <summary>
		/// Its four uint fields total 16 bytes, the same size declared for
		/// kvrlibC.kvrCipherInfoElement.
		/// </summary>
		public class CipherInfoElement
		{
			public uint version;
			public uint capability;
			public uint group_cipher;
			public uint list_cipher_auth;
			public CipherInfoElement()
			{
				this.version = 0u;
				this.capability = 0u;
				this.group_cipher = 0u;
				this.list_cipher_auth = 0u;
			}
		}

		/// <summary>
		/// The constructor allocates every buffer and nested Address, so none of them is null on a
		/// new instance. accessibility_pwd gets 256 bytes and encryption_key gets 32. The three
		/// Address objects are separate and share no storage, and both strings start empty.
		/// </summary>
		public class DeviceInfo
		{
			public uint struct_size;
			public uint ean_hi;
			public uint ean_lo;
			public uint ser_no;
			public int fw_major_ver;
			public int fw_minor_ver;
			public int fw_build_ver;
			public string name;
			public string host_name;
			public Kvrlib.DeviceUsage usage;
			public Kvrlib.Accessibility accessibility;
			public byte[] accessibility_pwd;
			public Kvrlib.Address device_address;
			public Kvrlib.Address client_address;
			public Kvrlib.Address base_station_id;
			public int request_connection;
			public Kvrlib.Availability availability;
			public byte[] encryption_key;
			public DeviceInfo()
			{
				this.struct_size = 0u;
				this.ean_hi = 0u;
				this.ean_lo = 0u;
				this.ser_no = 0u;
				this.fw_major_ver = 0;
				this.fw_minor_ver = 0;
				this.fw_build_ver = 0;
				this.name = "";
				this.host_name = "";
				this.usage = Kvrlib.DeviceUsage.UNKNOWN;
				this.accessibility = Kvrlib.Accessibility.UNKNOWN;
				this.accessibility_pwd = new byte[256];
				this.device_address = new Kvrlib.Address();
				this.client_address = new Kvrlib.Address();
				this.base_station_id = new Kvrlib.Address();
				this.request_connection = 0;
				this.availability = Kvrlib.Availability.NONE;
				this.encryption_key = new byte[32];
			}
		}

		/// <summary>
		/// Has the same shape as ConfigHnd, but holds a discovery handle.
		/// </summary>
		public class DiscoveryHnd
		{
			public int handle;
			public DiscoveryHnd()
			{
				this.handle = 0;
			}
		}
	}

	/// <summary>
	/// Each import names the library kvrlib and relies on default marshalling. The parameter types
	/// here must match the native signatures, because a mismatch is not caught at compile time.
	/// </summary>
	internal static class NativeMethods
	{
		[DllImport("kvrlib")]
		internal static extern int kvrConfigActiveProfileSet(int can_channel_no, int profile_number);

		[DllImport("kvrlib")]
		internal static extern void kvrConfigClose(int handle);

		[DllImport("kvrlib")]
		internal static extern int kvrConfigClear(int handle);

		[DllImport("kvrlib")]
		internal static extern int kvrNetworkConnectionTest(int handle, int active);

		[DllImport("kvrlib")]
		internal static extern int kvrWlanStartScan(int handle, int active, int bss_type, int domain);

		[DllImport("kvrlib")]
		internal static extern int kvrDiscoveryClose(int handle);

		[DllImport("kvrlib")]
		internal static extern int kvrDiscoveryStart(int handle, uint delay_ms, uint timeout_ms);

		[DllImport("kvrlib")]
		internal static extern int kvrDiscoveryStartEx(int handle, uint delay_ms, uint timeout_ms, int add_stored);

		/// <summary>
		/// Receives the 1 or 0 that DiscoveryClearDevicesAtExit builds from its bool.
		/// </summary>
		[DllImport("kvrlib")]
		internal static extern int kvrDiscoveryClearDevicesAtExit(int onoff);

		[DllImport("kvrlib")]
		internal static extern ushort kvrGetVersion();

		[DllImport("kvrlib")]
		internal static extern void kvrInitializeLibrary();

		[DllImport("kvrlib")]
		internal static extern void kvrUnloadLibrary();
	}
}
