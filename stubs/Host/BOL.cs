// Stand-in for the host program's lite manager and for the CabLock plug-in's take-after-issue routine,
// which only writes one line naming the bin it was run for.
using System;

namespace ValviVik.ATR.BOL
{
    public class ATRLiteManager
    {
        public static ATRLiteManager Global { get; } = new ATRLiteManager();

        /// <summary>Run by the host after an issue on a machine that takes after issue.</summary>
        public Action<string> TakeAfterIssue { get; set; }
    }
}

namespace CabLockHardware
{
    public static class CabLockMultistore
    {
        public static void TakeAfterIssue(string cribBin)
        {
            Console.WriteLine("CabLock take after issue: {0}", cribBin);
        }
    }
}
