/*
 * Declares a policy that maps board names and suffix values to per-board records, each holding an
 * index and two suffix strings.
 */
using System.Collections.Generic;

namespace Agilent.Physics
{
    public struct CustomConstructionInfo
    {
        public int BoardIndex;
        public string LHWOSuffix;
        public string LatchSuffix;
    }

    public interface ICustomConstructionPolicy
    {
        List<CustomConstructionInfo> GetSuffixes(List<string> boards, int[] suffixList);
    }
}
