// Test helpers: a second CMC client on the same crossroad that plays the other side with real
// serialized packets, and starting/stopping the one STM of the test process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CMC;
using CMCCommon;
using STM.Enums;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace STM.Tests
{
    internal class Peer : IDisposable
    {
        public readonly CMCMultimediaClient Client = new CMCMultimediaClient();
        public readonly BlockingCollection<object> Received = new BlockingCollection<object>();
        public readonly BlockingCollection<CMCClientAddress> Left = new BlockingCollection<CMCClientAddress>();
        private readonly ManualResetEvent m_Connected = new ManualResetEvent(false);

        public Peer(string a_strCrossroad)
        {
            Client.m_eConnected = r => { m_Connected.Set(); return 0; };
            Client.m_eMemberChanged = (a, left) => { if (left) Left.Add(a); return 0; };
            Client.m_eDataReceived = (from, data) =>
            {
                if (data[0] == 3)
                {
                    Packet p = Packet.GetDeserializedPacket(data);
                    p.Sender = Converting.CMCClientToUser(from);
                    Received.Add(p);
                }
                else
                    Received.Add(new RawPacketSTM(data));
                return 0;
            };
            Assert.Equal(0, Client.Connect(a_strCrossroad, "", AddressType.eAddressTypeCrossroadIPAddress));
            Assert.True(m_Connected.WaitOne(5000));
        }

        public User User
        {
            get
            {
                MyCMCClientAddress pMe = null;
                Client.WhoAmI(ref pMe);
                return Converting.CMCClientToUser(pMe);
            }
        }


        public void Send(User a_pTo, Packet a_pPacket)
        {
            Client.SendDataTo(Converting.UserToAddressBag(a_pTo), a_pPacket.Data, (int)a_pPacket.DataLen);
        }

        public void SendRaw(User a_pTo, RawPacketSTM a_pPacket)
        {
            byte[] data = a_pPacket.Data;
            Client.SendDataTo(Converting.UserToAddressBag(a_pTo), data, data.Length);
        }

        /// <summary>Waits for the first packet that matches, skipping the others.</summary>
        public Packet Expect(PacketType a_Type, PacketCommand a_Command, int a_iMilliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(a_iMilliseconds);
            object item;
            while (Received.TryTake(out item, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                Packet p = item as Packet;
                if (p != null && p.Type == a_Type && p.Command == a_Command)
                    return p;
            }
            throw new Xunit.Sdk.XunitException("no " + a_Type + "/" + a_Command + " packet arrived");
        }

        public void Dispose()
        {
            Client.Dispose();
        }
    }


    /// <summary>
    /// What the CMC stand-in logs (to standard output) while it is open: the device calls.
    /// </summary>
    internal class DeviceLog : IDisposable
    {
        private readonly TextWriter m_pOut = Console.Out;
        private readonly StringWriter m_pLog = new StringWriter();
        private readonly TextWriter m_pSync;

        public DeviceLog()
        {
            m_pSync = TextWriter.Synchronized(m_pLog);
            Console.SetOut(m_pSync);
        }

        /// <summary>Waits until the stand-in logs the call, arguments included.</summary>
        public void Expect(string a_strCall)
        {
            Stm.WaitUntil(() => { lock (m_pSync) return m_pLog.ToString().Contains("CMC: " + a_strCall); });
        }

        public void Dispose()
        {
            Console.SetOut(m_pOut);
        }
    }

    internal static class Stm
    {
        public static string NewCrossroad()
        {
            TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
            pListener.Start();
            int iPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
            pListener.Stop();
            return "127.0.0.1:" + iPort;
        }

        public static StateManager Start(UserType a_Type, string a_strCrossroad)
        {
            StateManager pManager = new StateManager();
            Assert.True(pManager.Initialize(null));
            Assert.True(pManager.Interface.Connect(a_Type, a_strCrossroad, ""));
            return pManager;
        }

        public static void WaitUntil(Func<bool> a_Condition, int a_iMilliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(a_iMilliseconds);
            while (!a_Condition() && DateTime.Now < end)
                Thread.Sleep(20);
            Assert.True(a_Condition());
        }

        public static Packet NewPacket(PacketClass a_Class, PacketType a_Type, PacketCommand a_Command, StateOperation a_Operation, params object[] a_Data)
        {
            Packet p = new Packet();
            p.Class = a_Class;
            p.Type = a_Type;
            p.Command = a_Command;
            p.Operation = a_Operation;
            foreach (object o in a_Data)
                p.AddData(o);
            return p;
        }
    }
}
