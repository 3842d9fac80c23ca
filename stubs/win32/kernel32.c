/*
 * Stand-in for kernel32.dll on Linux (this machine has no Windows kernel32).
 * GetCurrentThreadId: the calling thread's Linux thread id (gettid), so that two
 * calls on the same thread give the same value and different threads differ.
 * Returned pointer-sized, which fits both the DWORD and the IntPtr declarations.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

uintptr_t GetCurrentThreadId(void)
{
    return (uintptr_t)syscall(SYS_gettid);
}
