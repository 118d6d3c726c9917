using System;
using STM.Enums;
using STM.Objects;
using Xunit;

namespace STM.Tests
{
    /// <summary>
    /// The student's STM mirrors what a peer playing the state manager pushes to it.
    /// </summary>
    public partial class MirrorTests : IDisposable
    {
        private readonly Peer m_pServer;
        private readonly StateManager m_pManager;
        private readonly User m_pMe;

        public MirrorTests()
        {
            string strCrossroad = Stm.NewCrossroad();
            m_pServer = new Peer(strCrossroad);
            m_pManager = Stm.Start(UserType.idStudent, strCrossroad);
            m_pMe = m_pServer.Expect(PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER).Sender;
            Push(PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER, StateOperation.GET);
            m_pServer.Expect(PacketType.NONE, PacketCommand.LOGIN);
            Push(PacketType.NONE, PacketCommand.LOGIN, StateOperation.ADD, new VersionInfo());
            Stm.WaitUntil(() => Utils.Communication.LoginStatus == LoginStatus.CONNECTED);
        }

        public void Dispose()
        {
            m_pManager.Interface.Shutdown();
            m_pServer.Dispose();
        }

        private void Push(PacketType a_Type, PacketCommand a_Command, StateOperation a_Operation, params object[] a_Data)
        {
            m_pServer.Send(m_pMe, Stm.NewPacket(PacketClass.CLIENT, a_Type, a_Command, a_Operation, a_Data));
        }

        private ClassRoom Joined()
        {
            Push(PacketType.DATABASE, PacketCommand.CLASSROOM, StateOperation.ADD, new ClassRoom("Room"));
            User pMe = m_pMe.ToSimple();
            pMe.Type = UserType.idStudent;
            Push(PacketType.DATABASE, PacketCommand.CLASSROOM_USER, StateOperation.ADD, new ClassRoom("Room"), pMe);
            Stm.WaitUntil(() => m_pManager.Interface.GetClassRoomInterface("Room") != null &&
                m_pManager.Interface.GetClassRoomInterface("Room").UserListInterface.Count == 1);
            return (ClassRoom)m_pManager.Interface.LastClassRoomInterface;
        }

        private static StateList Root(string a_strPath, object a_Value, StateOperation a_Operation)
        {
            StateList pRoot = new StateList(Names._Root);
            StateList pState = StateModify.BuildFromString(a_strPath, a_Value);
            StateModify.SetOperation(pState, a_Operation, true);
            pRoot.List.Add(pState);
            return pRoot;
        }

        [Fact]
        public void PushedClassroomUsersSessionsAndStatesAreMirroredWithEvents()
        {
            IClassRoom pEvent = null;
            ISession pSessionEvent = null;
            StateManager.CommonOperationsX.Events.eventClassRoomChanged += (cr, op) => pEvent = cr;
            StateManager.CommonOperationsX.Events.eventClassRoomSessionChanged += (cr, s, op) => pSessionEvent = s;
            ClassRoom pClassRoom = Joined();
            Assert.Equal(1, m_pManager.Interface.ClassRoomListInterface.Count);
            Stm.WaitUntil(() => pEvent != null && pEvent.Name == "Room");

            Push(PacketType.DATABASE, PacketCommand.CLASSROOM_SESSION, StateOperation.CREATE, pClassRoom.Simple, new Session("Group", SessionType.Local));
            Push(PacketType.DATABASE, PacketCommand.SESSION_USER, StateOperation.ADD, pClassRoom.Simple, new Session("Group", SessionType.Local), m_pMe.ToSimple());
            Push(PacketType.DATABASE, PacketCommand.CLASSROOM_STATE, StateOperation.None, pClassRoom.Simple, Root("Lesson", 3, StateOperation.Set));
            Push(PacketType.DATABASE, PacketCommand.SESSION_STATE, StateOperation.None, pClassRoom.Simple, new Session("Group", SessionType.Local), Root("Task", "read", StateOperation.Set));

            Stm.WaitUntil(() => pClassRoom.SessionListInterface.GetSessionInterface("Group") != null &&
                "read".Equals(pClassRoom.SessionListInterface.GetSessionInterface("Group").StateListInterface.GetProperty("Task")));
            Assert.True(pClassRoom.SessionListInterface.GetSessionInterface("Group").UserListInterface.Contains(m_pMe));
            Assert.Equal(3, pClassRoom.StateListInterface.GetProperty("Lesson"));
            Stm.WaitUntil(() => pSessionEvent != null);

            Push(PacketType.DATABASE, PacketCommand.CLASSROOM, StateOperation.DELETE, pClassRoom.Simple);
            Stm.WaitUntil(() => m_pManager.Interface.GetClassRoomInterface("Room") == null);
        }

        [Fact]
        public void ChangesOfTheLocalUsersStatesGoToTheDevices()
        {
            ClassRoom pClassRoom = Joined();
            Database.UtilityProcessingData.m_pClassRoom = null;

            Push(PacketType.DATABASE, PacketCommand.USER_STATE, StateOperation.None, pClassRoom.Simple, m_pMe.ToSimple(), Root(Names.Concat(Names._Whiteboard, "Board"), null, StateOperation.Set));

            Stm.WaitUntil(() => Database.UtilityProcessingData.m_pClassRoom != null);
            Assert.Equal(pClassRoom, Database.UtilityProcessingData.m_pClassRoom);
            Assert.NotNull(pClassRoom.UserListInterface.GetUserInterface(m_pMe).StateListInterface.GetStateInterface(Names._Whiteboard));
        }

        [Fact]
        public void OwnPropertiesBecomeStateRequestsInEveryClassroom()
        {
            ClassRoom pClassRoom = Joined();

            m_pManager.UserPropertyBag.Set("Mood", "fine", false);

            Packet pSet = m_pServer.Expect(PacketType.COMMON, PacketCommand.MODIFYSTATE);
            Assert.Equal(StateOperation.INSERT, pSet.Operation);
            Assert.Equal("Room", pSet.FromClassRoom.Name);
            Assert.Equal(m_pMe, pSet[0]);
            Assert.Equal("fine", ((StateList)pSet[1]).GetProperty("Mood"));

            m_pManager.UserPropertyBag.Remove("Mood");

            Packet pRemove = m_pServer.Expect(PacketType.COMMON, PacketCommand.MODIFYSTATE);
            Assert.Equal(StateOperation.REMOVE, pRemove.Operation);
            Assert.Equal(StateOperation.Delete, ((StateList)pRemove[1]).GetState("Mood").Operation);
        }

        [Fact]
        public void QueryRepliesReachTheHostAsEvents()
        {
            IClassRoomList pList = null;
            IUserList pUsers = null;
            StateManager.CommonOperationsX.Events.eventClassRoomListReceived += l => pList = l;
            StateManager.CommonOperationsX.Events.eventUserListReceived += (cr, l) => pUsers = l;
            ClassRoomList pClassRooms = new ClassRoomList();
            pClassRooms.m_pClassRooms.Add(new ClassRoom("A"));
            UserList pUserList = new UserList();
            pUserList.AddUser(m_pMe.ToSimple());

            Assert.True(StateManager.CommonOperationsX.GetClassRoomList(null, null));
            m_pServer.Expect(PacketType.COMMON, PacketCommand.CLASSROOM_LIST);
            Push(PacketType.DATABASE, PacketCommand.CLASSROOM_LIST, StateOperation.GET, pClassRooms);
            Push(PacketType.DATABASE, PacketCommand.USER_LIST, StateOperation.GET, new ClassRoom("A"), pUserList);

            Stm.WaitUntil(() => pList != null && pList.Count == 1 && pUsers != null && pUsers.Count == 1);
            Assert.Null(m_pManager.Interface.GetClassRoomInterface("A"));
        }
    }
}
