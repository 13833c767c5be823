/*
 * Internal, read-only pairing of a short opcode with a Packet, both fixed by the constructor.
 */
using JallaTor.Net;

namespace JallaTor.Net
{
    class Command
    {
        private short opcode = 0;
        private Packet pack = null;
        public Command(short opcode, Packet pack)
        {
            this.opcode = opcode;
            this.pack = pack;
        }

        public short Opcode
        {
            get { return this.opcode; }
        }

        public Packet Pack
        {
            get { return this.pack; }
        }
    }
}
