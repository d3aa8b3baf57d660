/* Stand-in for Windows' kernel32.dll, built into libkernel32.so: only what src/Module1.cs calls.
   A critical section is a recursive pthread mutex, as a Windows one is re-entrant; the mutex is
   allocated and its pointer kept in the section's first bytes. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

uint16_t *lstrcpyW(uint16_t *dst, const uint16_t *src)
{
    uint16_t *d = dst;
    while ((*d++ = *src++) != 0) {
    }
    return dst;
}

void InitializeCriticalSection(pthread_mutex_t **cs)
{
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    *cs = malloc(sizeof(pthread_mutex_t));
    pthread_mutex_init(*cs, &attr);
    pthread_mutexattr_destroy(&attr);
}

void DeleteCriticalSection(pthread_mutex_t **cs)
{
    pthread_mutex_destroy(*cs);
    free(*cs);
}

void EnterCriticalSection(pthread_mutex_t **cs)
{
    pthread_mutex_lock(*cs);
}

void LeaveCriticalSection(pthread_mutex_t **cs)
{
    pthread_mutex_unlock(*cs);
}
