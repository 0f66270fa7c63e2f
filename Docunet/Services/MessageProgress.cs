/*
 * Pairs two integer counters, Current and Total, with no logic.
 */
namespace Docunet.Services
{
    public class MessageProgress
    {
        public int Total { get; set; }
        public int Current { get; set; }
    }
}
