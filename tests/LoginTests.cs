using System;
using STM.Enums;
using STM.Events;
using STM.Objects;
using Xunit;

namespace STM.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// A student STM with the peer as its state manager, logged in.
        /// </summary>
        private static StateManager LoggedInStudent(Peer a_pServer, ref IVersionInfo a_pServerVersion)
        {
            StateManager pManager = Stm.Start(UserType.idStudent, CrossroadOf(a_pServer));
            IVersionInfo pVersion = null;
            pManager.Interface.Events.eventServerVersion += v => pVersion = v;

            Packet pWhois = a_pServer.Expect(PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER);
            Assert.Equal(PacketClass.SERVER, pWhois.Class);
            a_pServer.Send(pWhois.Sender, Stm.NewPacket(PacketClass.CLIENT, PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER, StateOperation.GET));

            Packet pLogin = a_pServer.Expect(PacketType.NONE, PacketCommand.LOGIN);
            Assert.Equal(StateOperation.ADD, pLogin.Operation);
            Assert.Equal(UserType.idStudent, (UserType)pLogin[0]);
            Assert.Equal(Utils.Version, pLogin[1]);
            a_pServer.Send(pLogin.Sender, Stm.NewPacket(PacketClass.CLIENT, PacketType.NONE, PacketCommand.LOGIN, StateOperation.ADD, new VersionInfo()));

            Stm.WaitUntil(() => Utils.Communication.LoginStatus == LoginStatus.CONNECTED && pVersion != null);
            a_pServerVersion = pVersion;
            return pManager;
        }

        private static string CrossroadOf(Peer a_pPeer)
        {
            string strName;
            a_pPeer.Client.GetCrossroadName(out strName);
            return strName;
        }

        [Fact]
        public void ClientFindsTheStateManagerLogsInAndLogsOut()
        {
            using (Peer pServer = new Peer(Stm.NewCrossroad()))
            {
                IVersionInfo pVersion = null;
                StateManager pManager = LoggedInStudent(pServer, ref pVersion);
                try
                {
                    Assert.Equal(Utils.Version.Major, pVersion.Major);
                    Assert.Equal(pServer.User, Utils.Communication.StateManager);

                    Assert.True(pManager.Interface.Logout());

                    Packet pLogout = pServer.Expect(PacketType.NONE, PacketCommand.LOGIN);
                    Assert.Equal(StateOperation.DEL, pLogout.Operation);
                    Assert.Equal(LoginStatus.Logged_Out, Utils.Communication.LoginStatus);
                    Assert.Null(Utils.Communication.StateManager);

                    Assert.True(pManager.Interface.Disconnect());
                    Stm.WaitUntil(() => !pManager.Interface.Connected);
                }
                finally
                {
                    pManager.Interface.Shutdown();
                }
            }
        }

        [Fact]
        public void ServerAnnouncesItselfAnswersTheHandshakeAndForgetsAClientThatLeaves()
        {
            string strCrossroad = Stm.NewCrossroad();
            using (Peer pClient = new Peer(strCrossroad))
            {
                StateManager pManager = Stm.Start(UserType.Controller, strCrossroad);
                try
                {
                    Packet pAnnounce = pClient.Expect(PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER);
                    Assert.Equal(PacketClass.CLIENT, pAnnounce.Class);
                    Stm.WaitUntil(() => Utils.Communication.LoginStatus == LoginStatus.CONNECTED);
                    User pServer = pAnnounce.Sender;

                    pClient.Send(pServer, Stm.NewPacket(PacketClass.SERVER, PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER, StateOperation.GET));
                    Assert.Equal(PacketClass.CLIENT, pClient.Expect(PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER).Class);

                    pClient.Send(pServer, Stm.NewPacket(PacketClass.SERVER, PacketType.NONE, PacketCommand.LOGIN, StateOperation.ADD, UserType.idStudent, new VersionInfo()));
                    Packet pReply = pClient.Expect(PacketType.NONE, PacketCommand.LOGIN);
                    Assert.Equal(StateOperation.ADD, pReply.Operation);
                    Assert.Equal(Utils.Version, pReply[0]);
                    Assert.Equal(UserType.idStudent, Utils.Database.GetUser(pClient.User).Type);

                    pClient.Client.DisConnect();
                    Stm.WaitUntil(() => !Utils.Database.Contains(pClient.User));
                }
                finally
                {
                    pManager.Interface.Shutdown();
                }
            }
        }

        [Fact]
        public void ClientLogoutPacketRemovesTheUserFromTheServer()
        {
            string strCrossroad = Stm.NewCrossroad();
            using (Peer pClient = new Peer(strCrossroad))
            {
                StateManager pManager = Stm.Start(UserType.Controller, strCrossroad);
                try
                {
                    User pServer = pClient.Expect(PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER).Sender;
                    pClient.Send(pServer, Stm.NewPacket(PacketClass.SERVER, PacketType.NONE, PacketCommand.LOGIN, StateOperation.ADD, UserType.idStudent, new VersionInfo()));
                    pClient.Expect(PacketType.NONE, PacketCommand.LOGIN);

                    pClient.Send(pServer, Stm.NewPacket(PacketClass.SERVER, PacketType.NONE, PacketCommand.LOGIN, StateOperation.DEL));

                    Stm.WaitUntil(() => !Utils.Database.Contains(pClient.User));
                }
                finally
                {
                    pManager.Interface.Shutdown();
                }
            }
        }

        [Fact]
        public void RawErrorVersionMakesTheVersionsIncompatible()
        {
            using (Peer pServer = new Peer(Stm.NewCrossroad()))
            {
                StateManager pManager = Stm.Start(UserType.idStudent, CrossroadOf(pServer));
                try
                {
                    bool bRaised = false;
                    pManager.Interface.Events.eventUncombatibleVersion += () => bRaised = true;
                    User pStudent = pServer.Expect(PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER).Sender;
                    RawPacketSTM pRaw = new RawPacketSTM(6);
                    pRaw.Add(new RawPacket.Property((int)RawTypes.ERROR_VERSION, null));

                    pServer.SendRaw(pStudent, pRaw);

                    Stm.WaitUntil(() => Utils.Communication.LoginStatus == LoginStatus.VERSIONS_NOT_COMPATIBLE && bRaised);
                }
                finally
                {
                    pManager.Interface.Shutdown();
                }
            }
        }

        [Fact]
        public void PacketsFromAnotherStateManagerAreIgnored()
        {
            string strCrossroad = Stm.NewCrossroad();
            using (Peer pServer = new Peer(strCrossroad))
            using (Peer pIntruder = new Peer(strCrossroad))
            {
                IVersionInfo pVersion = null;
                StateManager pManager = LoggedInStudent(pServer, ref pVersion);
                try
                {
                    pIntruder.Send(Utils.Communication.Me, Stm.NewPacket(PacketClass.CLIENT, PacketType.NONE, PacketCommand.LOGIN, StateOperation.DEL));
                    pIntruder.Send(Utils.Communication.Me, Stm.NewPacket(PacketClass.CLIENT, PacketType.DATABASE, PacketCommand.CLASSROOM, StateOperation.ADD, new ClassRoom("Other")));
                    System.Threading.Thread.Sleep(300);

                    Assert.Equal(LoginStatus.CONNECTED, Utils.Communication.LoginStatus);
                    Assert.Equal(0, Utils.Database.ClassRoomListInterface.Count);
                }
                finally
                {
                    pManager.Interface.Shutdown();
                }
            }
        }
    }
}
