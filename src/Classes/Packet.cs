using System;
using System.Collections;

using STM.Objects;

namespace STM
{
    /// <summary>
    /// Fields without NonSerialized go into the bytes from Data. Adding or removing a serialized
    /// field changes the binary form other peers must read.
    /// </summary>
    [Serializable()]
    internal class Packet
    {
        //CLASS MEMBERS:
        //==============
        private Enums.PacketCommand m_Command;
        private Enums.PacketClass m_Class;
        private Enums.PacketType m_Type;
        private Enums.StateOperation m_StateOperation;
        private ArrayList m_pDataList;

        private User m_pRelayUser;

        // For backwards compatibility we do not serialize this field
        [NonSerialized()]
        private User m_pSender;

        // For serializing and compression
        [NonSerialized()]
        private bool m_bSerialized;
        [NonSerialized()]
        private long m_i64DataLen;
        [NonSerialized()]
        private byte[] m_pData;

        /// <summary>
        /// This is serialized with the packet, so whatever Simple returns has to be serializable
        /// too.
        /// </summary>
        private IClassRoom m_pFromClassRoom;

        // if packet id is needed to be kept in packet, the PacketId property has to be set 
        // with an unique number between sender and receiver.
        private int m_iPacketId;


        //CLASS(CTOR,DTOR) METHODS:
        //=========================
        public Packet()
        {
            m_pDataList = new ArrayList();
            m_pSender = null;
            m_bSerialized = false;
            m_i64DataLen = 0;
            m_pFromClassRoom = null;
            // -1 means no id has been set.
            m_iPacketId = -1;
        }
        //PUBLIC PROPERTY METHODS:
        //========================
        public Enums.PacketType Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
                // Every setter that changes serialized content clears the flag, so the next read
                // of Data serializes again instead of returning stale bytes.
                m_bSerialized = false;
            }
        }
        public Enums.PacketCommand Command
        {
            get
            {
                return m_Command;
            }
            set
            {
                m_Command = value;
                m_bSerialized = false;
            }
        }
        public Enums.PacketClass Class
        {
            get
            {
                return m_Class;
            }
            set
            {
                m_Class = value;
                m_bSerialized = false;
            }
        }
        public Enums.StateOperation Operation
        {
            get
            {
                return m_StateOperation;
            }
            set
            {
                m_StateOperation = value;
                m_bSerialized = false;
            }
        }
        public User Sender
        {
            get
            {
                return m_pSender;
            }
            set
            {
                m_pSender = value;
                m_bSerialized = false;
            }
        }
        public User FromRelayUser
        {
            get
            {
                return m_pRelayUser;
            }
            set
            {
                m_pRelayUser = value;
            }
        }
        [System.Runtime.CompilerServices.IndexerName("DataItem")]
        public object this[int index]
        {
            // Gives null past the end. A negative index throws from ArrayList, because GetData
            // checks only the upper bound.
            get { object pObject = null; GetData(index, ref pObject); return pObject; }
        }
        //PUBLIC METHODS:
        //===============
        /// <summary>
        /// Adds an item to the list of data items in this packet.
        /// Each packet may contain one or more data items, which can be any type of objects,
        /// such as User, File and Message. The receiver of this packet can then extract these
        /// object from the packet in the same order, as they are added.
        /// </summary>
        /// <param name="a_pDataObject">Data object to add to the list of data objects</param>
        public void AddData(object a_pDataObject)
        {
            // Items keep the order they were added; the indexer and GetData(int) rely on that
            // order.
            m_pDataList.Add(a_pDataObject);
            m_bSerialized = false;
        }
        /// <summary>
        /// Gets a data item from the list of data items in this packet. Each packet may
        /// contain one or more data items, which can be any type of objects, such as User,
        /// File and Message. The receiver of this packet can extract its content const according
        /// to the order they have been added, or by using the specific type of the item request.
        /// The item retrieval is based on the type of the request- so only the first satisfing
        /// type match is returned by this method.
        /// </summary>
        /// <param name="a_pType">Type of the object to retrieve from the packet</param>
        /// <param name="a_iIndex">Index of the item to retrieve, zero indexed</param>
        /// <param name="a_pObject">Returns the requested object as system.object</param>
        /// <return>Returns true, if the object was found, false if Item wasn't found</return>
        public bool GetData(System.Type a_pType, int a_iIndex, ref object a_pObject)
        {
            // a_iIndex counts matches of the type, not list positions. For [User, Message, User],
            // index 1 of User returns position 2.
            int iIndex = IndexOf(a_pType, a_iIndex);

            if (iIndex == -1)
                return false;

            a_pObject = m_pDataList[iIndex];

            return true;
        }


        /// <summary>
        /// Gets a data item from the list of data items in this packet. The function uses type to fetch
        /// corresponging item from the packet. The function stops searching, if item that
        /// matches query is found.
        /// </summary>
        /// <param name="a_pType">Type of the object to retrieve from the packet</param>
        /// <param name="a_pObject">Returns the requested object as system.object</param>
        /// <return>Returns true, if the object was found, false if Item wasn't found</return>
        public bool GetData(System.Type a_pType, ref object a_pObject)
        {
            int iIndex = IndexOf(a_pType, 0);

            if (iIndex == -1)
                return false;

            a_pObject = m_pDataList[iIndex];

            return true;
        }
        /// <summary>
        /// Gets a data item from the packet indicated by the index. This index is zero indexed based on
        /// the internal order of items in the packet.
        /// </summary>
        /// <param name="a_iIndex">Index of the data object</param>
        /// <param name="a_pObject">A reference to the object to be returned to the caller</param>
        /// <return>Returns true, if the object was found, false if Item wasn't found</return>
        public bool GetData(int a_iIndex, ref object a_pObject)
        {
            if (a_iIndex >= m_pDataList.Count)
                return false;

            a_pObject = m_pDataList[a_iIndex];

            return true;
        }
        /// <summary>
        /// Return the index of an item with certain type
        /// </summary>
        /// <param name="a_pType">System type of the object</param>
        public int IndexOf(System.Type a_pType, int a_iIndex)
        {
            int	iIndex		= 0;
            int	iCount		= m_pDataList.Count;

            while(iIndex < iCount )
            {

                // The match is on the exact runtime type, so subclasses and interfaces never
                // match. A null item in the list makes GetType throw here.
                if (m_pDataList[iIndex].GetType().Equals(a_pType ) )
                {
                    if (a_iIndex == 0)
                        return iIndex;

                    // Counts down the matches still to skip until the requested one is reached.
                    a_iIndex--;
                }
                iIndex++;
            }

            return -1;
        }

        public int IndexOf(System.Type a_pType)
        {
            return IndexOf(a_pType, 0);
        }
        public int Count
        {
            get
            {
                return m_pDataList.Count;
            }
        }

        /// <summary>
        /// From where class room the packet has been sent.  ClassRoom on running server.
        /// </summary>
        public IClassRoom FromClassRoom
        {
            get
            {
                return m_pFromClassRoom;
            }
            set
            {
                // Stores the Simple form, not the given object, so the getter may return a
                // different instance.
                if (value == null)
                    m_pFromClassRoom = null;
                else
                    m_pFromClassRoom = value.Simple;
            }
        }

        /// <summary>
        /// Returns this packet in serialized and compressed byte array format, so that 
        /// it can then be either transmitted over rseal network or written to disk.
        /// </summary>
        /// <returns>Serialized packet object as byte array of serialized data</returns>
        public byte[] Data
        {
            get
            {
                // While no setter or AddData has run since the last call, the cached compressed
                // bytes are returned.
                if (m_bSerialized == true)
                    return m_pData;

                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter fmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                System.IO.MemoryStream stream = new System.IO.MemoryStream();

                fmt.Serialize(stream, this);
                // GetBuffer hands back the stream's whole internal array, which can be longer than
                // the bytes written; all of it is compressed.
                m_pData = stream.GetBuffer();

                // Replaces m_pData with the two header bytes plus the deflated data and sets
                // m_i64DataLen.
                Compress();

                // Set only after compression finishes, so an exception leaves the cache invalid
                // and the next read retries.
                m_bSerialized = true;

                return m_pData;
            }
        }

        public static Packet GetDeserializedPacket(byte[] a_pData)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The binder limits which types incoming bytes may create; a type it refuses aborts
            // Deserialize with a SerializationException.
            bf.Binder = new PacketBinder();
            object deserializedObject = null;
            // Skips the two header bytes that Compress writes.
            byte[] retData = Decompress(a_pData);
            System.IO.MemoryStream stream = new System.IO.MemoryStream(retData);
            stream.Position = 0;

            deserializedObject = bf.Deserialize(stream);

            // Only an exact Packet is returned; any other root type, including a subclass, gives
            // null.
            if (deserializedObject.GetType().Equals(typeof(Packet)))
                return deserializedObject as Packet;

            return null;
        }

        /// <summary>
        /// Function assumes that the first byte in the packet will have its type.
        /// </summary>
        /// <param name="a_pData"></param>
        /// <returns></returns>
        public static int GetPacketType(byte[] a_pData)
        {
            // An empty array gives 0 and a null array throws. For bytes from Packet.Data the first
            // byte is the 3 written by Compress.
            if (a_pData.Length < 1)
                return 0;

            return a_pData[0];
        }

        /// <summary>
        /// Function returns the size of the packet in bytes. 
        /// </summary>
        public long DataLen
        {
            get
            {
                // Reading Data runs serialization and compression, which set m_i64DataLen. The
                // length covers the header and the deflated bytes, not the longer buffer Data
                // returns.
                long data = this.Data.Length; // We need to call serialize function...
                return m_i64DataLen; // ...before we return value from this property
            }
        }

        public int PacketId
        {
            get
            {
                return this.m_iPacketId;
            }
            set
            {
                // Only a changed id invalidates the cached bytes.
                if (this.m_iPacketId != value)
                {
                    this.m_bSerialized = false;
                    this.m_iPacketId = value;
                }
            }
        }

        public override string ToString()
        {
            string str;
            str = System.Convert.ToString(this.m_pDataList.Count);

            return "Packet :: " +
                String.Format("id={0} class={1} command={2} ", m_iPacketId, m_Class, m_Command) +
                String.Format("type={0} operation={1} count={2}", m_Type, m_StateOperation, str);
        }

        /// <summary>
        /// Lets a received packet hold only the types that packets carry: the state manager's own,
        /// the outside types of its replies, enums, simple values, and arrays and lists of these.
        /// </summary>
        private class PacketBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Generic entries are open definitions such as List&lt;&gt;, compared against
            /// GetGenericTypeDefinition. Members inside ArrayList and Hashtable pass through
            /// BindToType one by one.
            /// </summary>
            private static readonly System.Type[] m_pAllowed = { typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan),
                typeof(Guid), typeof(Version), typeof(ArrayList), typeof(Hashtable), typeof(System.Collections.Generic.List<>),
                typeof(CMCCommon.CMCApplicationList), typeof(CMCCommon.CMCApplicationInfo), typeof(Pridelio.Licensing.License), typeof(Pridelio.Licensing.SwidResult) };

            public override System.Type BindToType(string a_strAssembly, string a_strType)
            {
                // Type.GetType gives null for a type it cannot load, and that is refused like any
                // type not allowed.
                System.Type pType = System.Type.GetType(a_strType + ", " + a_strAssembly);
                if (pType == null || !IsAllowed(pType))
                    throw new System.Runtime.Serialization.SerializationException("A packet may not hold " + a_strType);
                return pType;
            }

            private static bool IsAllowed(System.Type a_pType)
            {
                // Arrays are judged by their element type; arrays of arrays recurse.
                if (a_pType.IsArray)
                    return IsAllowed(a_pType.GetElementType());
                // The definition must be listed and every type argument allowed: List<string>
                // passes, List<Uri> does not.
                if (a_pType.IsGenericType)
                    return Array.IndexOf(m_pAllowed, a_pType.GetGenericTypeDefinition()) != -1 && Array.TrueForAll(a_pType.GetGenericArguments(), IsAllowed);
                // Any type from this assembly passes, as do primitives and enums.
                return a_pType.Assembly == typeof(Packet).Assembly || a_pType.IsPrimitive || a_pType.IsEnum || Array.IndexOf(m_pAllowed, a_pType) != -1;
            }
        }

        //CLASS PRIVATE METHODS:
        //======================
        private void Compress()
        {
            int version = 2;

            System.IO.MemoryStream pRet = new System.IO.MemoryStream();
            // Header: format byte 3, then compress version 2. Decompress skips both without
            // checking them.
            pRet.WriteByte(3);               // write serialize format version
            pRet.WriteByte((byte)version);   // write compress version 
            // leaveOpen is true so that closing the deflate stream leaves pRet open for reading
            // its buffer and Position.
            System.IO.Compression.DeflateStream pStream = new System.IO.Compression.DeflateStream(pRet, System.IO.Compression.CompressionMode.Compress, true);

            pStream.Write(m_pData, 0, m_pData.Length);

            pStream.Flush();
            // Close writes the final deflate block; pRet must not be read before it.
            pStream.Close();

            pRet.Flush();

            m_pData = pRet.GetBuffer();
            // Position counts the header plus deflated bytes; GetBuffer above may return a longer
            // array.
            m_i64DataLen = pRet.Position;		// store cropped length for buffer data

            pRet.Close();
        }

        private static byte[] Decompress(byte[] a_pData)
        {
            // Input shorter than two bytes gives a negative count, and this constructor throws.
            System.IO.MemoryStream pIn = new System.IO.MemoryStream(a_pData, 2, a_pData.Length - 2);
            byte[] buffer = new byte[4096];

            System.IO.Compression.DeflateStream pStream = new System.IO.Compression.DeflateStream(pIn, System.IO.Compression.CompressionMode.Decompress);

            // Reads in 4096-byte chunks until Read returns 0.
            int resultContentLength = pStream.Read(buffer, 0, buffer.Length);

            System.IO.MemoryStream pOut = new System.IO.MemoryStream();
            while (resultContentLength > 0)
            {
                pOut.Write(buffer, 0, resultContentLength);
                resultContentLength = pStream.Read(buffer, 0, buffer.Length);
            }

            // The returned array may have unused bytes after the decompressed data.
            return pOut.GetBuffer();
        }
    }
}
