/*
 * Measures elapsed milliseconds with the high-resolution performance counter, counted from
 * construction or the last Reset. The constructor also asks Windows for a one-millisecond timer
 * resolution through timeBeginPeriod.
 */
using System.Runtime.InteropServices;

namespace Timer
{
    public class PerformanceCounter
    {
        /// <summary>
        /// Counter reading at construction or Reset; both getters subtract it from the current
        /// reading.
        /// </summary>
        private ulong start;

        [DllImport("kernel32.dll")]
        private static extern short QueryPerformanceCounter(out ulong x);

        [DllImport("kernel32.dll")]
        private static extern short QueryPerformanceFrequency(out ulong x);

        /// <summary>
        /// Counter ticks per second, read once in the constructor.
        /// </summary>
        public ulong freq;

        [DllImport("winmm.dll")]
        static extern int timeBeginPeriod(uint period);

        public PerformanceCounter()
        {
            timeBeginPeriod(1);
            //init freq
            QueryPerformanceFrequency(out freq);

            //Startup Time
            QueryPerformanceCounter(out start);
        }

        public void Reset()
        {
            QueryPerformanceCounter(out start);
        }
        
        //millisec
        public uint GetTime()
        {
            ulong nums;
            QueryPerformanceCounter(out nums);
            // With freq 10,000,000 and 25,000 ticks elapsed this gives 25,000,000 / 10,000,000 = 2
            // ms, the fraction truncated.
            return (uint)((nums - start) * 1000 / freq); //milli sec
        }

        /// <summary>
        /// Same sum in floating point, so the fraction stays: 2.5 ms in that example.
        /// </summary>
        public double GetTimeDouble()
        {
            ulong nums;
            QueryPerformanceCounter(out nums);
            return ((nums - start) * 1000d / freq); //milli sec
        }
    }
}
