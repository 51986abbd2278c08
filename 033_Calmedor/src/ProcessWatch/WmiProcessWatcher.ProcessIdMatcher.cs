/*
 * Nested helper that reads one property of a WMI management object as an unsigned 32-bit integer
 * and reports whether it equals the stored processId.
 */
using System;
using System.Management;

namespace ProcessWatch
{
    internal partial class WmiProcessWatcher
    {
        private sealed class ProcessIdMatcher
        {
            public uint processId;

            internal bool MatchesProcessId(System.Management.ManagementObject managementObject)
            {
                bool result;
                try
                {
                    // A missing property or a non-numeric or out-of-range value throws here, and
                    // the catch reports that as a non-match instead of an error.
                    result = System.Convert.ToUInt32(managementObject["\ud600\u6f29\u7538\ub7da\u0092\u3098\ue681\u8c70\u9192\uad4a\u3d57\ub9a9\u8c27\u170a\u4234\u4af3\udee8\uc2d7q0"]) == processId;
                }
                catch (System.Exception)
                {
                    result = false;
                }

                return result;
            }
        }
    }
}
