/*
 * Holds one 24-byte CD+G subcode packet split into its header, command, parity and data fields.
 */
namespace CDGPlayer
{
    public class CDGPacket
    {
        public byte header;
        public byte command;
        public byte[] parityCommand = new byte[2];
        public byte[] commandData = new byte[16];
        public byte[] parityData = new byte[4];
    }
}
