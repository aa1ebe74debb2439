/*
 * A CAN data frame: its payload, its identifier's bytes (least significant first) and its remote
 * flag.
 */
namespace Calmelia.CanSnifferModel
{
    public class FrameCanData : FrameLLC
    {
        private byte[] data;
        private byte[] header;
        private bool remote;

        public FrameCanData(byte[] data, byte[] header, bool remote)
        {
            this.data = data;
            this.header = header;
            this.remote = remote;
        }

        public byte[] Data
        {
            get
            {
                return data;
            }
        }

        public byte[] Header
        {
            get
            {
                return header;
            }
        }

        public bool Remote
        {
            get
            {
                return remote;
            }
        }
    }
}
