/*
 * Holds one static flag, false at start, that callers set, clear and query to track whether toc is
 * selected.
 */
namespace Docunet.Utilities
{
    public static class DisplayPageFilter
    {
        private static bool tocSelected = false;

        public static void ClearTocSelected()
        {
            tocSelected = false;
        }

        public static void SetTocSelected()
        {
            tocSelected = true;
        }

        public static bool IsTocSelected()
        {
            return tocSelected;
        }
    }
}
