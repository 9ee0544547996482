/* Stand-in for Kvaser's native kvrlib (remote CAN devices over WLAN), which
 * no registry serves: one device on CAN channel 0 with profiles 0 to 3. It
 * exports only the calls Kvrlib.Net makes and answers each from its input. */
#define OK 0
#define NOT_INITIALIZED -1
#define PARAMETER -4
#define NO_DEVICE -7
#define VERSION_MAJOR 1
#define VERSION_MINOR 0

static int initialized, active_profile, clear_devices_at_exit;

void kvrInitializeLibrary(void) { initialized = 1; }

void kvrUnloadLibrary(void) { initialized = 0; }

unsigned short kvrGetVersion(void) { return VERSION_MAJOR << 8 | VERSION_MINOR; }

int kvrConfigActiveProfileSet(int can_channel_no, int profile_number)
{
    if (!initialized) return NOT_INITIALIZED;
    if (can_channel_no != 0) return NO_DEVICE;
    if (profile_number < 0 || profile_number > 3) return PARAMETER;
    active_profile = profile_number;
    return OK;
}

static int handle_call(int handle)
{
    if (!initialized) return NOT_INITIALIZED;
    return handle <= 0 ? PARAMETER : OK;
}

int kvrConfigClose(int handle) { return handle_call(handle); }

int kvrConfigClear(int handle) { return handle_call(handle); }

int kvrNetworkConnectionTest(int handle, int active) { return handle_call(handle); }

int kvrWlanStartScan(int handle, int active, int bss_type, int domain)
{
    int status = handle_call(handle);
    if (status == OK && (bss_type < 0 || bss_type > 2 || domain < 0 || domain > 4)) return PARAMETER;
    return status;
}

int kvrDiscoveryClose(int handle) { return handle_call(handle); }

int kvrDiscoveryStart(int handle, unsigned delay_ms, unsigned timeout_ms) { return handle_call(handle); }

int kvrDiscoveryStartEx(int handle, unsigned delay_ms, unsigned timeout_ms, int add_stored)
{
    return handle_call(handle);
}

int kvrDiscoveryClearDevicesAtExit(int onoff)
{
    if (!initialized) return NOT_INITIALIZED;
    clear_devices_at_exit = onoff;
    return OK;
}
