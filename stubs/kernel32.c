/* Stand-in for kernel32.dll: only the performance counter that src/Timer/PerformanceCounter.cs
 * calls, on the monotonic clock (nanoseconds). */
#include <stdint.h>
#include <time.h>

int16_t QueryPerformanceCounter(uint64_t *count)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*count = (uint64_t)ts.tv_sec * 1000000000u + (uint64_t)ts.tv_nsec;
	return 1;
}

int16_t QueryPerformanceFrequency(uint64_t *freq)
{
	*freq = 1000000000u;
	return 1;
}
