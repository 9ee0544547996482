/* Stand-in for the Windows WLAN service (wlanapi) and its WiFi adapter: the
 * hosted network calls that HostedNetwork.cs makes, on state kept in this
 * process. The network is unavailable until SSID and passphrase are set,
 * then idle, and active while started. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INVALID_STATE 5023
#define WLAN_API_VERSION_2_0 2
#define MAX_HANDLES 64

enum state { unavailable, idle, active };
enum opcode { connection_settings, security_settings, station_profile, enable };
enum reason { reason_success, reason_unspecified, reason_bad_parameters };

typedef struct { uint32_t uSSIDLength; unsigned char ucSSID[32]; } DOT11_SSID;
typedef struct { DOT11_SSID hostedNetworkSSID; uint32_t dwMaxNumberOfPeers; } CONNECTION_SETTINGS;
typedef struct { unsigned char PeerMacAddress[6]; int PeerAuthState; } PEER_STATE;
typedef struct {
    int HostedNetworkState;
    uint32_t IPDeviceID[4];
    unsigned char wlanHostedNetworkBSSID[6];
    int dot11PhyType;
    uint32_t ulChannelFrequency;
    uint32_t dwNumberOfPeers;
    PEER_STATE PeerList[1];
} HOSTED_NETWORK_STATUS;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char open_handles[MAX_HANDLES];
static CONNECTION_SETTINGS settings;
static int passphrase_set, started;

static enum state state(void)
{
    if (!settings.hostedNetworkSSID.uSSIDLength || !passphrase_set) return unavailable;
    return started ? active : idle;
}

/* Handles are slot numbers 1..MAX_HANDLES; takes the lock when the handle is open. */
static int lock_handle(void *handle)
{
    uintptr_t slot = (uintptr_t)handle;
    pthread_mutex_lock(&lock);
    if (slot >= 1 && slot <= MAX_HANDLES && open_handles[slot - 1]) return 1;
    pthread_mutex_unlock(&lock);
    return 0;
}

static uint32_t answer(uint32_t error, enum reason why, int *fail_reason)
{
    if (fail_reason) *fail_reason = why;
    pthread_mutex_unlock(&lock);
    return error;
}

uint32_t WlanOpenHandle(uint32_t client_version, void *reserved, uint32_t *negotiated, void **handle)
{
    pthread_mutex_lock(&lock);
    for (uintptr_t slot = 1; slot <= MAX_HANDLES; slot++) {
        if (!open_handles[slot - 1]) {
            open_handles[slot - 1] = 1;
            *negotiated = WLAN_API_VERSION_2_0;
            *handle = (void *)slot;
            return answer(ERROR_SUCCESS, reason_success, NULL);
        }
    }
    return answer(ERROR_NOT_ENOUGH_MEMORY, reason_success, NULL);
}

uint32_t WlanCloseHandle(void *handle, void *reserved)
{
    if (!lock_handle(handle)) return ERROR_INVALID_HANDLE;
    open_handles[(uintptr_t)handle - 1] = 0;
    return answer(ERROR_SUCCESS, reason_success, NULL);
}

uint32_t WlanHostedNetworkStartUsing(void *handle, int *fail_reason, void *reserved)
{
    if (!lock_handle(handle)) return ERROR_INVALID_HANDLE;
    if (state() == unavailable) return answer(ERROR_INVALID_STATE, reason_bad_parameters, fail_reason);
    started = 1;
    return answer(ERROR_SUCCESS, reason_success, fail_reason);
}

uint32_t WlanHostedNetworkStopUsing(void *handle, int *fail_reason, void *reserved)
{
    if (!lock_handle(handle)) return ERROR_INVALID_HANDLE;
    started = 0;
    return answer(ERROR_SUCCESS, reason_success, fail_reason);
}

uint32_t WlanHostedNetworkForceStop(void *handle, int *fail_reason, void *reserved)
{
    return WlanHostedNetworkStopUsing(handle, fail_reason, reserved);
}

uint32_t WlanHostedNetworkSetProperty(void *handle, int op, uint32_t size, void *data, int *fail_reason,
                                      void *reserved)
{
    CONNECTION_SETTINGS *given = data;
    if (!lock_handle(handle)) return ERROR_INVALID_HANDLE;
    if (op != connection_settings || size < sizeof *given || given->hostedNetworkSSID.uSSIDLength == 0
        || given->hostedNetworkSSID.uSSIDLength > 32)
        return answer(ERROR_INVALID_PARAMETER, reason_bad_parameters, fail_reason);
    memset(&settings, 0, sizeof settings);
    settings.hostedNetworkSSID.uSSIDLength = given->hostedNetworkSSID.uSSIDLength;
    memcpy(settings.hostedNetworkSSID.ucSSID, given->hostedNetworkSSID.ucSSID, given->hostedNetworkSSID.uSSIDLength);
    settings.dwMaxNumberOfPeers = given->dwMaxNumberOfPeers;
    return answer(ERROR_SUCCESS, reason_success, fail_reason);
}

/* A passphrase's key length counts its closing NUL. */
uint32_t WlanHostedNetworkSetSecondaryKey(void *handle, uint32_t key_length, unsigned char *key, int is_passphrase,
                                          int persistent, int *fail_reason, void *reserved)
{
    if (!lock_handle(handle)) return ERROR_INVALID_HANDLE;
    if (!is_passphrase || key_length < 9 || key_length > 64 || strnlen((char *)key, key_length) != key_length - 1)
        return answer(ERROR_INVALID_PARAMETER, reason_bad_parameters, fail_reason);
    passphrase_set = 1;
    return answer(ERROR_SUCCESS, reason_success, fail_reason);
}

uint32_t WlanHostedNetworkQueryStatus(void *handle, HOSTED_NETWORK_STATUS **status, void *reserved)
{
    if (!lock_handle(handle)) return ERROR_INVALID_HANDLE;
    if (!(*status = calloc(1, sizeof **status))) return answer(ERROR_NOT_ENOUGH_MEMORY, reason_success, NULL);
    (*status)->HostedNetworkState = state();
    return answer(ERROR_SUCCESS, reason_success, NULL);
}

uint32_t WlanHostedNetworkQueryProperty(void *handle, int op, uint32_t *size, void **data, int *fail_reason,
                                        void *reserved)
{
    if (!lock_handle(handle)) return ERROR_INVALID_HANDLE;
    if (op != connection_settings) return answer(ERROR_INVALID_PARAMETER, reason_bad_parameters, fail_reason);
    if (!(*data = malloc(sizeof settings))) return answer(ERROR_NOT_ENOUGH_MEMORY, reason_unspecified, fail_reason);
    memcpy(*data, &settings, sizeof settings);
    *size = sizeof settings;
    return answer(ERROR_SUCCESS, reason_success, fail_reason);
}

void WlanFreeMemory(void *memory)
{
    free(memory);
}
