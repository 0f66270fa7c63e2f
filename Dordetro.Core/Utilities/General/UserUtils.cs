namespace Dordetro.Core.Utilities.General
{
    public static class UserUtils
    {
        /// <summary>
        /// The answer of the licence check for a device.
        /// </summary>
        public enum UserRegistered
        {
            Yes,
            No,
            DontKnow,
            NetworkError = DontKnow,
            NotRegistered = No,
            Unregistered = No
        }
    }
}
