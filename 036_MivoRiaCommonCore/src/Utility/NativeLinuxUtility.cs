using System;
using Mono.Unix;
using Mono.Unix.Native;
using System.Runtime.InteropServices;

namespace MivoRia.Common.Core.Utility
{
    public static class NativeLinuxUtility
    {
        // struct rtc_time from <linux/rtc.h>
        [StructLayout(LayoutKind.Sequential)]
        public  struct RtcTime
        {
            public int tm_sec;  /* 0 - 59 */
            public  int tm_min; /* 0 - 59 */
            public int tm_hour; /* 0 - 23 */
            public int tm_mday; /* 1 - 31 */
            public int tm_mon; /* 0 - 11 */
            public int tm_year; /* years since 1900 */
            public int tm_wday; /* days since Sunday 0 - 6 */
            public int tm_yday; /* days since Jan 1  0 - 365 */
            public int tm_isdst;
        }

        // RTC_SET_TIME is _IOW('p', 0x0a, struct rtc_time) from <linux/rtc.h>


        public static DateTime EpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// This is the ioctl request number that the comment above gives for RTC_SET_TIME.
        /// </summary>
        public const ulong RTC_SET_TIME = 1076129802;
        /// <summary>
        /// There are 10,000,000 ticks of 100 ns in one second.
        /// </summary>
        public const long TEN_MIL = 10000000;

        [DllImport("libc.so.6", EntryPoint = "ioctl", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern int ioctl([In][MarshalAs(UnmanagedType.I4)]int d, [In][MarshalAs(UnmanagedType.SysUInt)]ulong req, [In] ref RtcTime data);

        /// <summary>
        /// Gets or sets the time on the system clock.
        /// On Linux, this is the system time in Epoch format that is
        /// the number of ticks (100 nanosecond intervals) since January 1 1970.
        /// Setting it also sets the hardware clock.
        /// </summary>
        /// <value>long datetime ticks</value>
        public static long SystemTime
        {
            get
            {
                long ret = 0;
                // time() returns whole seconds, so the result is always a multiple of 10,000,000
                // ticks.
                ret = TEN_MIL * Syscall.time(out ret); //multiple by 10,000,000

                return ret;
            }
            set
            {
                //lets assume TimeNow is set with GMT time
                //for setting the time, the number of seconds from Epoch(January 1 1970 Coordinated Universal Time) must be used

                long systime = (long)(value / TEN_MIL);
                int rc = Syscall.stime(ref systime);

                RtcTime rtc = new RtcTime();

                //universal time
                DateTime t = EpochStart.AddTicks(value);

                rtc.tm_sec = t.Second;
                rtc.tm_min = t.Minute;
                rtc.tm_hour = t.Hour;
                rtc.tm_mday = t.Day;
                // rtc_time months run 0 to 11, while DateTime months run 1 to 12.
                rtc.tm_mon = t.Month - 1;
                // rtc_time counts years from 1900, so 2000 is stored as 100.
                rtc.tm_year = t.Year - 1900;

                // If the open fails, rtc_fd is negative and the ioctl and close below receive that
                // value.
                int rtc_fd = Syscall.open("/dev/rtc", OpenFlags.O_RDONLY);
                int rc1 = ioctl(rtc_fd, RTC_SET_TIME, ref rtc);
                Syscall.close(rtc_fd); //just for good practice

                // Only the stime result decides whether this throws. The ioctl result in rc1 is
                // never checked.
                if (rc < 0)
                    throw new UnauthorizedAccessException("required device or capability not available");
            }
        }

        public static int SetSystemTime(DateTime dt)
        {
            // Ticks are counted from the Unix epoch in UTC. For example, one second after the
            // epoch is 10,000,000.
            ulong linuxTicks = (ulong)(dt.ToUniversalTime().Ticks - EpochStart.Ticks);
            try
            {
                SystemTime = (long)linuxTicks;
            }
            catch (Exception)
            {
                // Any exception from the setter is turned into -1, which discards its type and
                // message.
                return -1;
            }

            return 0;
        }
    }
}
