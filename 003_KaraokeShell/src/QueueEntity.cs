/*
 * Holds one song request in the queue: its ID, library and entity keys, singer, status and loaded
 * media details.
 */
namespace KaraokeShell
{
    public class QueueEntity
    {
        public long queueID = 0;
        public int libraryKey = 0;
        public long entityKey = 0;
        public Participant singer;
        public int qStatus = 0; // queued, playing, played

        public MediaEntityVM entity = new MediaEntityVM();
    }
}
