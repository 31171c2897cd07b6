using System.Runtime.InteropServices; 

using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    /// <summary>
    /// Provides group ids derived from the high-resolution performance counter.
    /// </summary>
    public class GroupIdAllocator
    {
        /// <summary>
        /// Reads the Win32 high-resolution performance counter from kernel32.
        /// </summary>
        [DllImport("KERNEL32")]
        private static extern bool QueryPerformanceCounter (out long lpPerformanceCount);

        private static readonly object _groupIdLock = new object();
        private static long _lastCount;

        /// <summary>
        /// Generate a unique group ID
        /// </summary>
        /// <returns>Group ID</returns>
        public static int GenerateGroupId()
        {
            long count;
            QueryPerformanceCounter(out count);
            lock (_groupIdLock)
            {
                if (count <= _lastCount)
                {
                    count = _lastCount + 1;
                }
                _lastCount = count;
            }
            // The cast keeps only the low 32 bits of the counter. For example, a count of
            // 0x100000005 gives 5.
            int groupId = (int)count;
            return groupId;
        }
    }
}
