// Working replacement for the connection part of the Camelot multimedia client (CMC/CMCCommon):
// a crossroad hub on loopback that relays data between the connected clients. The first client
// that finds no hub at the crossroad address starts it in its own process. Each client gets an
// address (domain + workstation id), sends to an address bag or to group ALL, and is told when
// members join or leave, when it is connected, disconnected and reconnected.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CMCCommon
{
    public enum AddressType
    {
        eAddressTypeCrossroadIPAddress
    }

    public class CMCClient
    {
    }

    public class CMCClientAddress : CMCClient
    {
        public string m_cstrDomain;
        public int m_lWsId;
        public object m_pInfo;

        public CMCClientAddress(string a_strDomain, int a_iWsId)
        {
            m_cstrDomain = a_strDomain;
            m_lWsId = a_iWsId;
        }

        public override bool Equals(object a_Other)
        {
            CMCClientAddress pOther = a_Other as CMCClientAddress;
            return pOther != null && pOther.m_lWsId == m_lWsId && pOther.m_cstrDomain == m_cstrDomain;
        }

        public override int GetHashCode()
        {
            return (m_cstrDomain ?? "").GetHashCode() ^ m_lWsId;
        }

        public override string ToString()
        {
            return m_cstrDomain + "/" + m_lWsId;
        }
    }

    public class MyCMCClientAddress : CMCClientAddress
    {
        public bool m_bPhoneSystemEnabled;

        public MyCMCClientAddress(string a_strDomain, int a_iWsId) : base(a_strDomain, a_iWsId)
        {
        }
    }

    public class CMCAddressBag
    {
        public readonly List<CMCClientAddress> Addresses = new List<CMCClientAddress>();
        public readonly List<string> Groups = new List<string>();

        public void CCMAdd(CMCClientAddress a_pAddress)
        {
            Addresses.Add(a_pAddress);
        }

        public void CCMAddGroup(string a_strGroup)
        {
            Groups.Add(a_strGroup);
        }
    }

    public interface ICMCConnection
    {
        void SendDataTo(CMCAddressBag a_pAddresses, byte[] a_pData, int a_iLength);
        void ForceReconnect();
    }
}

namespace CMC
{
    using CMCCommon;

    public delegate int CMCConnected(bool a_bReconnected);
    public delegate int CMCOnDisConnected(bool a_bReconnecting);
    public delegate int CMCOnConnectionProblem();
    public delegate int CMCOnDataReceived(CMCClientAddress a_From, byte[] a_Data);
    public delegate int CMCOnMembersChanged(CMCClientAddress a_Client, bool a_Left);

    /// <summary>
    /// The client's connection to a crossroad hub (host:port). The address given to Connect is used,
    /// else the setting STM_CROSSROAD, else localhost:4780.
    /// </summary>
    public partial class CMCMultimediaClient : ICMCConnection, IDisposable
    {
        private readonly object m_Lock = new object();
        private TcpClient m_pSocket;
        private Stream m_pStream;
        private string m_strCrossroad;
        private string m_strDomain;
        private MyCMCClientAddress m_pMe;
        private bool m_bUserDisconnect;

        public CMCConnected m_eConnected;
        public CMCOnDisConnected m_eDisConnected;
        public CMCOnConnectionProblem m_eConnectionProblem;
        public CMCOnDataReceived m_eDataReceived;
        public CMCOnMembersChanged m_eMemberChanged;

        public ICMCConnection ConnectionInterface
        {
            get { return this; }
        }

        /// <summary>Connects to the crossroad; returns 0 when the hub is reached.</summary>
        public int Connect(string a_strAddress, string a_strDomainPostfix, AddressType a_Type)
        {
            m_strCrossroad = string.IsNullOrEmpty(a_strAddress) ? (Environment.GetEnvironmentVariable("STM_CROSSROAD") ?? "localhost:4780") : a_strAddress;
            m_strDomain = string.IsNullOrEmpty(a_strDomainPostfix) ? "crossroad" : a_strDomainPostfix;
            m_bUserDisconnect = false;
            return Open(0) ? 0 : -1;
        }

        public void DisConnect()
        {
            bool bWasOpen;
            lock (m_Lock)
            {
                bWasOpen = m_pSocket != null;
                m_bUserDisconnect = true;
                Close();
            }
            if (bWasOpen && m_eDisConnected != null)
                m_eDisConnected(false);
        }

        public void ForceReconnect()
        {
            lock (m_Lock)
            {
                if (m_pSocket != null)
                    m_pSocket.Client.Shutdown(SocketShutdown.Both);
            }
        }

        public void WhoAmI(ref MyCMCClientAddress a_pAddress)
        {
            a_pAddress = m_pMe;
        }

        public void GetCrossroadName(out string a_strName)
        {
            a_strName = m_pSocket != null ? m_strCrossroad : null;
        }

        public bool IsPhoneSystemEnabled
        {
            get { return false; }
        }

        public void SendDataTo(CMCAddressBag a_pAddresses, byte[] a_pData, int a_iLength)
        {
            MemoryStream pFrame = new MemoryStream();
            BinaryWriter pWriter = new BinaryWriter(pFrame);
            pWriter.Write(Crossroad.SEND);
            pWriter.Write(a_pAddresses.Addresses.Count + a_pAddresses.Groups.Count);
            foreach (CMCClientAddress pAddress in a_pAddresses.Addresses)
            {
                pWriter.Write(false);
                pWriter.Write(pAddress.m_cstrDomain);
                pWriter.Write(pAddress.m_lWsId);
            }
            foreach (string strGroup in a_pAddresses.Groups)
            {
                pWriter.Write(true);
                pWriter.Write(strGroup);
            }
            pWriter.Write(a_iLength);
            pWriter.Write(a_pData, 0, a_iLength);
            lock (m_Lock)
            {
                if (m_pStream != null)
                    Crossroad.WriteFrame(m_pStream, pFrame.ToArray());
            }
        }

        private bool Open(int a_iWsId)
        {
            TcpClient pSocket = Crossroad.Reach(m_strCrossroad);
            if (pSocket == null)
                return false;

            lock (m_Lock)
            {
                m_pSocket = pSocket;
                m_pStream = pSocket.GetStream();
                MemoryStream pFrame = new MemoryStream();
                BinaryWriter pWriter = new BinaryWriter(pFrame);
                pWriter.Write(Crossroad.HELLO);
                pWriter.Write(m_strDomain);
                pWriter.Write(a_iWsId);
                Crossroad.WriteFrame(m_pStream, pFrame.ToArray());
            }
            Thread pReader = new Thread(() => Read(pSocket, a_iWsId != 0));
            pReader.IsBackground = true;
            pReader.Name = "CMC reader";
            pReader.Start();
            return true;
        }

        private void Close()
        {
            if (m_pSocket != null)
                m_pSocket.Close();
            m_pSocket = null;
            m_pStream = null;
        }

        private void Read(TcpClient a_pSocket, bool a_bReconnected)
        {
            Stream pStream = a_pSocket.GetStream();
            try
            {
                byte[] pFrame;
                while ((pFrame = Crossroad.ReadFrame(pStream)) != null)
                {
                    BinaryReader pReader = new BinaryReader(new MemoryStream(pFrame));
                    byte cmd = pReader.ReadByte();
                    if (cmd == Crossroad.WELCOME)
                    {
                        m_pMe = new MyCMCClientAddress(m_strDomain, pReader.ReadInt32());
                        if (m_eConnected != null)
                            m_eConnected(a_bReconnected);
                        continue;
                    }
                    CMCClientAddress pFrom = new CMCClientAddress(pReader.ReadString(), pReader.ReadInt32());
                    if (cmd == Crossroad.DATA && m_eDataReceived != null)
                        m_eDataReceived(pFrom, pReader.ReadBytes(pReader.ReadInt32()));
                    else if (cmd != Crossroad.DATA && m_eMemberChanged != null)
                        m_eMemberChanged(pFrom, cmd == Crossroad.LEFT);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            lock (m_Lock)
            {
                if (m_bUserDisconnect || m_pSocket != a_pSocket)
                    return;
                Close();
            }
            // The connection was lost: tell the owner and reconnect under the same address
            if (m_eDisConnected != null)
                m_eDisConnected(true);
            if (m_pMe != null)
                Open(m_pMe.m_lWsId);
        }

        public void Dispose()
        {
            lock (m_Lock)
            {
                m_bUserDisconnect = true;
                Close();
            }
        }
    }

    /// <summary>
    /// The crossroad hub: one per host:port in a process, relaying frames between its members.
    /// </summary>
    internal class Crossroad
    {
        internal const byte HELLO = 1, SEND = 2, WELCOME = 3, DATA = 4, JOINED = 5, LEFT = 6;

        private static readonly Dictionary<int, Crossroad> s_Hubs = new Dictionary<int, Crossroad>();

        private readonly TcpListener m_pListener;
        private readonly List<Member> m_Members = new List<Member>();
        private int m_iLastWsId;

        private class Member
        {
            public string Domain;
            public int WsId;
            public Stream Stream;
        }

        private Crossroad(IPAddress a_Address, int a_iPort)
        {
            m_pListener = new TcpListener(a_Address, a_iPort);
            m_pListener.Start();
            Thread pAccept = new Thread(Accept);
            pAccept.IsBackground = true;
            pAccept.Name = "Crossroad " + a_iPort;
            pAccept.Start();
        }

        /// <summary>Connects to the hub at host:port, starting it here when none answers on this machine.</summary>
        internal static TcpClient Reach(string a_strCrossroad)
        {
            int iColon = a_strCrossroad.LastIndexOf(':');
            string strHost = iColon < 0 ? a_strCrossroad : a_strCrossroad.Substring(0, iColon);
            int iPort = iColon < 0 ? 4780 : int.Parse(a_strCrossroad.Substring(iColon + 1));
            IPAddress pAddress = Dns.GetHostAddresses(strHost)[0];
            for (int iTry = 0; iTry < 2; iTry++)
            {
                try
                {
                    TcpClient pSocket = new TcpClient(pAddress.AddressFamily);
                    pSocket.NoDelay = true;
                    pSocket.Connect(pAddress, iPort);
                    return pSocket;
                }
                catch (SocketException)
                {
                    if (!IPAddress.IsLoopback(pAddress))
                        return null;
                    lock (s_Hubs)
                    {
                        if (!s_Hubs.ContainsKey(iPort))
                        {
                            try
                            {
                                s_Hubs[iPort] = new Crossroad(pAddress, iPort);
                            }
                            catch (SocketException)
                            {
                            }
                        }
                    }
                }
            }
            return null;
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient pSocket = m_pListener.AcceptTcpClient();
                pSocket.NoDelay = true;
                Thread pThread = new Thread(() => Serve(pSocket));
                pThread.IsBackground = true;
                pThread.Start();
            }
        }

        private void Serve(TcpClient a_pSocket)
        {
            Member pMember = new Member();
            pMember.Stream = a_pSocket.GetStream();
            try
            {
                byte[] pFrame;
                while ((pFrame = ReadFrame(pMember.Stream)) != null)
                {
                    BinaryReader pReader = new BinaryReader(new MemoryStream(pFrame));
                    if (pReader.ReadByte() == HELLO)
                        Join(pMember, pReader.ReadString(), pReader.ReadInt32());
                    else
                        Relay(pMember, pReader);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (m_Members)
            {
                if (!m_Members.Remove(pMember))
                    return;
            }
            Announce(pMember, LEFT);
            a_pSocket.Close();
        }

        private void Join(Member a_pMember, string a_strDomain, int a_iWsId)
        {
            lock (m_Members)
            {
                // A reconnecting member keeps its address and replaces its old connection
                m_Members.RemoveAll(m => m.WsId == a_iWsId);
                a_pMember.Domain = a_strDomain;
                a_pMember.WsId = a_iWsId != 0 ? a_iWsId : ++m_iLastWsId;
                m_Members.Add(a_pMember);
            }
            MemoryStream pFrame = new MemoryStream();
            BinaryWriter pWriter = new BinaryWriter(pFrame);
            pWriter.Write(WELCOME);
            pWriter.Write(a_pMember.WsId);
            Send(a_pMember, pFrame.ToArray());
            Announce(a_pMember, JOINED);
        }

        private void Relay(Member a_pFrom, BinaryReader a_pReader)
        {
            List<Member> pTargets = new List<Member>();
            int iCount = a_pReader.ReadInt32();
            lock (m_Members)
            {
                for (int i = 0; i < iCount; i++)
                {
                    if (a_pReader.ReadBoolean())
                    {
                        a_pReader.ReadString();
                        pTargets.AddRange(m_Members.FindAll(m => m != a_pFrom && !pTargets.Contains(m)));
                    }
                    else
                    {
                        string strDomain = a_pReader.ReadString();
                        int iWsId = a_pReader.ReadInt32();
                        pTargets.AddRange(m_Members.FindAll(m => m.WsId == iWsId && m.Domain == strDomain && !pTargets.Contains(m)));
                    }
                }
            }
            byte[] pData = a_pReader.ReadBytes(a_pReader.ReadInt32());
            MemoryStream pFrame = new MemoryStream();
            BinaryWriter pWriter = new BinaryWriter(pFrame);
            pWriter.Write(DATA);
            pWriter.Write(a_pFrom.Domain);
            pWriter.Write(a_pFrom.WsId);
            pWriter.Write(pData.Length);
            pWriter.Write(pData);
            foreach (Member pTarget in pTargets)
                Send(pTarget, pFrame.ToArray());
        }

        private void Announce(Member a_pMember, byte a_Command)
        {
            MemoryStream pFrame = new MemoryStream();
            BinaryWriter pWriter = new BinaryWriter(pFrame);
            pWriter.Write(a_Command);
            pWriter.Write(a_pMember.Domain);
            pWriter.Write(a_pMember.WsId);
            List<Member> pOthers;
            lock (m_Members)
            {
                pOthers = m_Members.FindAll(m => m != a_pMember);
            }
            foreach (Member pOther in pOthers)
                Send(pOther, pFrame.ToArray());
        }

        private static void Send(Member a_pMember, byte[] a_pFrame)
        {
            try
            {
                lock (a_pMember)
                {
                    WriteFrame(a_pMember.Stream, a_pFrame);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        internal static void WriteFrame(Stream a_pStream, byte[] a_pFrame)
        {
            byte[] pLength = BitConverter.GetBytes(a_pFrame.Length);
            a_pStream.Write(pLength, 0, 4);
            a_pStream.Write(a_pFrame, 0, a_pFrame.Length);
        }

        internal static byte[] ReadFrame(Stream a_pStream)
        {
            byte[] pLength = ReadExactly(a_pStream, 4);
            return pLength == null ? null : ReadExactly(a_pStream, BitConverter.ToInt32(pLength, 0));
        }

        private static byte[] ReadExactly(Stream a_pStream, int a_iCount)
        {
            byte[] pBuffer = new byte[a_iCount];
            int iRead = 0;
            while (iRead < a_iCount)
            {
                int n = a_pStream.Read(pBuffer, iRead, a_iCount - iRead);
                if (n <= 0)
                    return null;
                iRead += n;
            }
            return pBuffer;
        }
    }
}
