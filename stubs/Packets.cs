// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net packet classes: a writer that collects
// one packet in memory and a reader that LocalNetworkGamer.ReceiveData refills with each packet.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// Number of bytes written since the last send.
        /// </summary>
        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        // Appends the packet to destination and empties the writer.
        internal void MoveTo(Stream destination)
        {
            Flush();
            ((MemoryStream)BaseStream).WriteTo(destination);
            BaseStream.SetLength(0);
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            return new Vector2(x, y);
        }

        internal void Fill(byte[] packet)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }
}
