namespace KaraokeShell
{
    /// <summary>
    /// String helpers used all over the shell.
    /// </summary>
    public static class Extensions
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// A null string counts as empty, so callers need no null check first.
        /// </summary>
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Text that does not convert gives default(T), e.g. "abc".To&lt;int&gt;() is 0.
        /// </summary>
        public static T To<T>(this string value)
        {
            return Converter.To<T>(value);
        }
    }
}
