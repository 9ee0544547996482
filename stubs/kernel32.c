/* Stand-in for the Windows console (kernel32): SetConsoleCtrlHandler. When the
 * process gets SIGHUP, its terminal closing, as a console window closing on
 * Windows, a thread of this library calls the handler with CTRL_CLOSE_EVENT and
 * then ends the process, as Windows does after that event. */
#include <pthread.h>
#include <semaphore.h>
#include <signal.h>
#include <unistd.h>

#define CTRL_CLOSE_EVENT 2

typedef int (*HandlerRoutine)(int ctrl_type);

static HandlerRoutine handler;
static sem_t hangup;
static pthread_once_t once = PTHREAD_ONCE_INIT;

static void on_hangup(int sig)
{
    sem_post(&hangup);
}

static void *close_console(void *unused)
{
    while (sem_wait(&hangup) != 0)
        ;
    if (handler) handler(CTRL_CLOSE_EVENT);
    _exit(0);
}

static void watch_hangup(void)
{
    pthread_t thread;
    struct sigaction action = { .sa_handler = on_hangup };
    sem_init(&hangup, 0, 0);
    pthread_create(&thread, NULL, close_console, NULL);
    sigaction(SIGHUP, &action, NULL);
}

int SetConsoleCtrlHandler(HandlerRoutine routine, int add)
{
    pthread_once(&once, watch_hangup);
    if (add)
        handler = routine;
    else if (handler == routine)
        handler = NULL;
    return 1;
}
