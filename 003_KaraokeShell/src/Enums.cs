namespace KaraokeShell
{
    public class Enums
    {
        /// <summary>
        /// QueueEntity.qStatus values.
        /// </summary>
        public enum QueueStatus
        {
            /// <summary>
            /// qStatus holds these numbers, so renumbering changes what stored values mean.
            /// </summary>
            Queued = 0,
            Playing = 1,
            Played = 2
        }
    }
}
