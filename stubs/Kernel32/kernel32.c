/* Stand-in for the two Windows Kernel32.dll functions that TimeBase calls, which Linux lacks:
   the performance counter, read from the monotonic clock in nanoseconds, and its frequency.
   Physics.dll.config maps Kernel32.dll to the shared library built from this file. */
#include <time.h>

int QueryPerformanceCounter(long long *count)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *count = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(long long *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}
