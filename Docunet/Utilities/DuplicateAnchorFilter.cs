/*
 * Filters anchor requests: a call is rejected if it repeats the last accepted anchor within 800
 * ms, and it is also rejected once if it matches the anchor set through IgnoreFromSaveState.
 */
using System.Diagnostics;

namespace Docunet.Utilities
{
    public static class DuplicateAnchorFilter
    {
        private static readonly int TIMEFRAME = 800;

        private static readonly Stopwatch Timer = new Stopwatch();

        private static string lastAnchor = string.Empty;
        private static string saveStateAnchor = string.Empty;

        public static bool Filter(string anchor)
        {
            if(!saveStateAnchor.Equals(anchor))
            {
                // Rejections don't restart the timer, so repeats are timed from the last
                // acceptance: "a" accepted at 0 ms is rejected at 300 ms and accepted again at 900
                // ms.
                bool isNotDuplicate = !lastAnchor.Equals(anchor) || lastAnchor.Equals(anchor) && Timer.ElapsedMilliseconds > TIMEFRAME;
                if (isNotDuplicate)
                {
                    lastAnchor = anchor;
                    Timer.Restart();
                }
                return isNotDuplicate;
            }
            else
            {
                // Clearing the stored anchor makes the ignore one-shot, and this path leaves
                // lastAnchor and the timer untouched.
                saveStateAnchor = string.Empty;
                return false;
            }
        }

        public static void IgnoreFromSaveState(string anchor)
        {
            saveStateAnchor = anchor != null ? anchor : "";
        }
    }
}
