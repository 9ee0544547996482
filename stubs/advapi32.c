/* Stand-in for the Windows service manager (advapi32): the calls ServiceCtrl
 * makes. A service is stopped until StartService, then running. */
#include <stdint.h>
#include <stdlib.h>

#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4

typedef struct {
    uint32_t dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode, dwServiceSpecificExitCode,
        dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

static uint32_t service_state = SERVICE_STOPPED;

void *OpenSCManagerW(const uint16_t *machine, const uint16_t *database, uint32_t access)
{
    return malloc(1);
}

void *OpenServiceW(void *manager, const uint16_t *name, uint32_t access)
{
    return manager && name ? malloc(1) : NULL;
}

int QueryServiceStatus(void *service, SERVICE_STATUS *status)
{
    if (!service) return 0;
    *status = (SERVICE_STATUS){ .dwCurrentState = service_state };
    return 1;
}

int StartServiceW(void *service, uint32_t argc, const uint16_t **argv)
{
    if (!service || service_state == SERVICE_RUNNING) return 0;
    service_state = SERVICE_RUNNING;
    return 1;
}

int CloseServiceHandle(void *handle)
{
    free(handle);
    return handle != NULL;
}
