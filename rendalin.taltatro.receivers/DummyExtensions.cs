namespace rendalin.taltatro.receivers
{
    /// <summary>Static extenion class for <seealso cref="DummyReceiver"/></summary>
    public static class DummyExtensions
    {
        /// <summary>Returns a value indicating wether this receiver is a <seealso cref="DummyReceiver"/> or not</summary>
        /// <param name="aReceiver"><seealso cref="IReceiver"/> instance to check</param>
        /// <returns>True if receiver is a <seealso cref="DummyReceiver"/> instance</returns>
        public static bool IsDummy(this IReceiver aReceiver)
        {
            // A null receiver yields false rather than throwing, so callers may pass an unset
            // reference.
            return !object.ReferenceEquals(aReceiver, null) && (aReceiver is DummyReceiver);
        }
    }
}
