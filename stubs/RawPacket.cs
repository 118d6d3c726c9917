// Replacement for the outside RawPacket library: a packet of typed properties with its own
// binary encoding (count, then type id, value tag and value of each property).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RawPacket
{
    public class Property
    {
        public Property(int a_iType, object a_Value)
        {
            Type = a_iType;
            Value = a_Value;
        }

        public int Type { get; private set; }
        public object Value { get; private set; }
    }

    public class Packet
    {
        private readonly List<Property> m_Properties = new List<Property>();
        private byte[] m_pData;
        /// <summary>Packet holds its encoded bytes; false when they must be encoded again.</summary>
        protected bool m_bBinary;

        public Packet()
        {
        }

        /// <summary>Decodes the properties that start at the given offset of the data.</summary>
        public Packet(byte[] a_pData, int a_iOffset)
        {
            BinaryReader pReader = new BinaryReader(new MemoryStream(a_pData, a_iOffset, a_pData.Length - a_iOffset), Encoding.UTF8);
            int iCount = pReader.ReadInt32();
            for (int i = 0; i < iCount; i++)
            {
                int iType = pReader.ReadInt32();
                byte tag = pReader.ReadByte();
                object value = null;
                if (tag == 1)
                    value = pReader.ReadInt64();
                else if (tag == 2)
                    value = pReader.ReadString();
                else if (tag == 3)
                    value = pReader.ReadBytes(pReader.ReadInt32());
                else if (tag != 0)
                    throw new InvalidDataException("Unknown raw property tag " + tag);
                m_Properties.Add(new Property(iType, value));
            }
        }

        public int Count
        {
            get { return m_Properties.Count; }
        }

        public long DataLen
        {
            get { return m_pData == null ? 0 : m_pData.Length; }
        }

        public void Add(Property a_pProperty)
        {
            m_Properties.Add(a_pProperty);
            m_bBinary = false;
        }

        public Property GetAt(int a_iIndex)
        {
            return m_Properties[a_iIndex];
        }

        public Property GetType(int a_iType)
        {
            return m_Properties.Find(p => p.Type == a_iType);
        }

        /// <summary>Appends the encoded properties to the stream and returns all of its bytes.</summary>
        public byte[] GetData(MemoryStream a_pStream)
        {
            BinaryWriter pWriter = new BinaryWriter(a_pStream, Encoding.UTF8);
            pWriter.Write(m_Properties.Count);
            foreach (Property pProperty in m_Properties)
            {
                pWriter.Write(pProperty.Type);
                object value = pProperty.Value;
                if (value == null)
                {
                    pWriter.Write((byte)0);
                }
                else if (value is string)
                {
                    pWriter.Write((byte)2);
                    pWriter.Write((string)value);
                }
                else if (value is byte[])
                {
                    pWriter.Write((byte)3);
                    pWriter.Write(((byte[])value).Length);
                    pWriter.Write((byte[])value);
                }
                else
                {
                    pWriter.Write((byte)1);
                    pWriter.Write(Convert.ToInt64(value));
                }
            }
            pWriter.Flush();
            m_pData = a_pStream.ToArray();
            m_bBinary = true;
            return m_pData;
        }
    }
}
