using System;
using System.IO;
using STM.Objects;
using STM.Enums;

namespace STM
{
    public class RawPacketSTM : RawPacket.Packet
    {
        private IUser m_pSender;
        private int m_iClass;
        private int m_iId;

        /// <summary>
        /// Provide to create packet out of data that has been serialized originally using this packet style with .Data property.
        /// </summary>
        /// <param name="a_pData"></param>
        public RawPacketSTM(byte[] a_pData)
            : base(a_pData, 1) // 1 = packet type of STM
        {
            // Reading PacketId below replaces -1 with the stored id when one is present, so a
            // later PacketId set is ignored for such a packet.
            this.m_iId = -1;

            // just query these to makesure that the packet contains the neccessary keys.
            // must have values, and also has to be deserialized by being read
            int val = this.Class;
            val = this.PacketId;
        }

        public RawPacketSTM(int a_iClass)
            : base()
        {
            this.m_iClass = a_iClass;
            this.m_pSender = null;
            this.m_iId = -1;

            // The keys 6830957 and 6830958 must match the ones the Class and PacketId getters look
            // up.
            RawPacket.Property property = new RawPacket.Property(6830957, a_iClass); // class

            base.Add(property);

        }

        public int PacketId
        {
            get
            {
                RawPacket.Property prop = base.GetType(6830958); // id
                // m_iId stays -1 in this case, so an id can still be set.
                if (prop == null)
                {
                    // Support for old 645 packets.
                    return 0;
                }

                int val = System.Convert.ToInt32(prop.Value);
                m_iId = val;
                return val;
            }
            set
            {
                // Id can be Set once for each packet
                if (this.m_iId == -1)
                {
                    this.m_iId = value;
                    RawPacket.Property pProperty = new RawPacket.Property(6830958, value); // id

                    base.Add(pProperty);
                }
            }
        }
        public int Class
        {
            get
            {
                RawPacket.Property prop = base.GetType(6830957); // class

                if (prop == null)
                {
                    // Support for old 645 packets.
                    return 0;
                }

                int val = System.Convert.ToInt32(prop.Value);
                m_iClass = val;
                return val;

            }
        }

        public IUser Sender
        {
            get
            {
                return m_pSender;
            }
            set
            {
                m_pSender = value;
                m_bBinary = false;  // Packet holds object as byte - reset needed!
            }
        }

        public byte[] Data
        {
            get
            {
                MemoryStream pStream = new MemoryStream();

                // version
                pStream.WriteByte(4);

                return base.GetData(pStream);
            }
        }
    }
}
