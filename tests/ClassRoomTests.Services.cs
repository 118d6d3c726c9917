using System;
using Pridelio.Licensing;
using STM.Enums;
using STM.Events;
using STM.Objects;
using Xunit;

namespace STM.Tests
{
    /// <summary>
    /// Objects, services, licences and relay users through the teacher's state manager.
    /// </summary>
    public partial class ClassRoomTests
    {
        [Fact]
        public void ObjectsReachTheDestinationsUsersWithTheirSender()
        {
            ClassRoom pClassRoom = Join();
            IUser pFrom = null;
            object received = null;
            m_pCommon.Events.eventClassRoomObjectReceived += (user, cr, data) => { pFrom = user; received = data; };

            Send(PacketType.COMMON, PacketCommand.DELIVER_OBJECT, StateOperation.None, pClassRoom, pClassRoom.Simple, Serialized("to all"), true);
            Stm.WaitUntil(() => "to all".Equals(received));
            Assert.Equal(m_pStudent.User, pFrom);

            Assert.True(m_pCommon.SendObject(pClassRoom, StudentIn(pClassRoom), "to you"));
            Packet pObject = m_pStudent.Expect(PacketType.COMMON, PacketCommand.OBJECT);
            Assert.Equal(PacketClass.GUI, pObject.Class);
            Assert.Equal(m_pStudent.User, pObject[0]);
            Assert.Equal("to you", Misc.Deserialize((byte[])pObject[1]));
            Assert.Equal(Utils.Communication.Me, pObject[2]);

            Assert.True(m_pCommon.SendObject(pClassRoom, pClassRoom, "marks", "grader"));
            Packet pService = m_pStudent.Expect(PacketType.SERVICE, PacketCommand.OBJECT);
            Assert.Equal("grader", pService[0]);
            Assert.Equal("marks", Misc.Deserialize((byte[])pService[1]));
            Assert.Equal(Utils.Communication.Me, pService[2]);

            Assert.False(m_pCommon.SendObject(pClassRoom, null, "lost"));
            Assert.False(m_pCommon.SendObject(pClassRoom, pClassRoom, null, "grader"));
            Assert.False(m_pCommon.SendObject(pClassRoom, pClassRoom, "lost", (string)null));
        }

        [Fact]
        public void ServicesAreRegisteredListedMovedAndReachedOrComeBackAsErrors()
        {
            Assert.True(m_pCommon.JoinClassRoom("Room", null));
            IClassRoom pClassRoom = Utils.Database.GetClassRoomInterface("Room");
            Send(PacketType.SERVICE, PacketCommand.REGISTER_RECEIVER, StateOperation.INSERT, null, "grader");
            Send(PacketType.SERVICE, PacketCommand.LIST_SERVICES, StateOperation.UNSET, null);
            IUserList pServices = (IUserList)m_pStudent.Expect(PacketType.SERVICE, PacketCommand.LIST_SERVICES)[0];
            Assert.Equal(m_pStudent.User, pServices.GetUserInterface(0));

            Assert.True(m_pCommon.SendObjectToService("essay", "grader"));
            Packet pObject = m_pStudent.Expect(PacketType.SERVICE, PacketCommand.OBJECT);
            Assert.Equal("essay", Misc.Deserialize((byte[])pObject[1]));
            Assert.Equal(Utils.Communication.Me, pObject[2]);

            Assert.True(m_pCommon.MoveService(m_pStudent.User, pClassRoom));
            Assert.Equal("Room", ((ClassRoom)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM)[0]).Name);
            Assert.NotNull(StudentIn(pClassRoom));
            Assert.True(m_pCommon.RemoveService(m_pStudent.User, pClassRoom));
            Assert.Null(StudentIn(pClassRoom));

            Send(PacketType.SERVICE, PacketCommand.REGISTER_RECEIVER, StateOperation.REMOVE, null, "grader");
            Send(PacketType.SERVICE, PacketCommand.OBJECT, StateOperation.None, null, "grader", Serialized("essay"));
            Packet pError = m_pStudent.Expect(PacketType.SERVICE, PacketCommand.ERROR);
            Assert.Equal("grader", pError[0]);
            Assert.Equal(m_pStudent.User, pError[2]);
        }

        [Fact]
        public void LicenceRequestsAreAnsweredRefused()
        {
            Send(PacketType.COMMON, PacketCommand.LICENSE, StateOperation.QUERY, null, "Lab");
            LicenseReply pReply = (LicenseReply)m_pStudent.Expect(PacketType.COMMON, PacketCommand.LICENSE)[0];
            Assert.Equal(ServerClientCommon.Command.Acquire, pReply.Action);
            Assert.Equal(ServerClientCommon.Result.Refused, pReply.Result);

            Send(PacketType.COMMON, PacketCommand.LICENSECOUNTQUERY, StateOperation.QUERY, null, "Lab");
            pReply = (LicenseReply)m_pStudent.Expect(PacketType.COMMON, PacketCommand.LICENSE)[0];
            Assert.Equal(ServerClientCommon.Command.Count, pReply.Action);
            Assert.Equal(ServerClientCommon.Result.Refused, pReply.Result);

            Send(PacketType.NONE, PacketCommand.LOGIN, StateOperation.DEL, null);
            pReply = (LicenseReply)m_pStudent.Expect(PacketType.COMMON, PacketCommand.LICENSE)[0];
            Assert.Equal(ServerClientCommon.Command.Release, pReply.Action);
        }

        [Fact]
        public void RelayUsersAreCreatedActForThemselvesAndAreRemoved()
        {
            Assert.True(m_pCommon.JoinClassRoom("Room", null));
            ClassRoom pClassRoom = (ClassRoom)Utils.Database.GetClassRoomInterface("Room");
            using (Peer pRelay = new Peer(m_pManager.Interface.CrossroadName))
            {
                pRelay.Send(m_pServer, Stm.NewPacket(PacketClass.SERVER, PacketType.NONE, PacketCommand.LOGIN, StateOperation.ADD, UserType.SubController, new VersionInfo()));
                pRelay.Send(m_pServer, Stm.NewPacket(PacketClass.SERVER, PacketType.RELAY, PacketCommand.CREATE_USER, StateOperation.SOP_ADD, UserType.idStudent, null));
                Packet pCreated = pRelay.Expect(PacketType.RELAY, PacketCommand.CREATE_USER);
                Assert.Equal(StateOperation.ADD, pCreated.Operation);
                User pUser = (User)pCreated[0];
                Assert.Equal(pRelay.User, pUser.Parent);
                Assert.NotEqual(pRelay.User, pUser);

                Packet pJoin = Stm.NewPacket(PacketClass.SERVER, PacketType.COMMON, PacketCommand.JOIN_CLASSROOM, StateOperation.INSERT, "Room", Bag("Hand", "up"));
                pJoin.FromRelayUser = pUser;
                pRelay.Send(m_pServer, pJoin);
                Assert.Equal("Room", ((ClassRoom)pRelay.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM)[0]).Name);
                Stm.WaitUntil(() => pClassRoom.UserListInterface.GetUserInterface(pUser) != null &&
                    "up".Equals(pClassRoom.UserListInterface.GetUserInterface(pUser).StateListInterface.GetProperty("Hand")));

                Assert.True(m_pCommon.SendObject(pClassRoom, pUser, "for the relay user"));
                Assert.Equal(pUser, pRelay.Expect(PacketType.COMMON, PacketCommand.OBJECT)[0]);

                pRelay.Send(m_pServer, Stm.NewPacket(PacketClass.SERVER, PacketType.RELAY, PacketCommand.CREATE_USER, StateOperation.SOP_DELETE, pUser));
                Assert.Equal(StateOperation.DEL, pRelay.Expect(PacketType.RELAY, PacketCommand.CREATE_USER).Operation);
                Assert.Null(pClassRoom.UserListInterface.GetUserInterface(pUser));
            }
            Assert.ThrowsAny<Exception>(() => m_pManager.RelayOperations.StartUserOperation(Utils.Communication.Me));
            Assert.True(System.Threading.Tasks.Task.Run(() => Assert.ThrowsAny<Exception>(() => m_pManager.RelayOperations.StartUserOperation(Utils.Communication.Me))).Wait(2000));
        }

        private static byte[] Serialized(object a_Object)
        {
            byte[] aData = null;
            int iSize = 0;
            Misc.Serialize(a_Object, ref aData, ref iSize);
            return aData;
        }
    }
}
