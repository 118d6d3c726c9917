using System;
using STM.Enums;
using STM.Objects;
using STM.OperationInterfaces;
using Xunit;

namespace STM.Tests
{
    /// <summary>
    /// The teacher's STM runs the state manager; a peer plays a logged in student.
    /// </summary>
    public partial class ClassRoomTests : IDisposable
    {
        private readonly StateManager m_pManager;
        private readonly Peer m_pStudent;
        private readonly User m_pServer;
        private readonly ICommonOperations m_pCommon;

        public ClassRoomTests()
        {
            string strCrossroad = Stm.NewCrossroad();
            m_pStudent = new Peer(strCrossroad);
            m_pManager = Stm.Start(UserType.Controller, strCrossroad);
            m_pCommon = StateManager.CommonOperationsX;
            m_pServer = m_pStudent.Expect(PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER).Sender;
            Send(PacketType.NONE, PacketCommand.LOGIN, StateOperation.ADD, null, UserType.idStudent, new VersionInfo());
            m_pStudent.Expect(PacketType.NONE, PacketCommand.LOGIN);
        }

        public void Dispose()
        {
            m_pManager.Interface.Shutdown();
            m_pStudent.Dispose();
        }

        private void Send(PacketType a_Type, PacketCommand a_Command, StateOperation a_Operation, IClassRoom a_pClassRoom, params object[] a_Data)
        {
            Packet p = Stm.NewPacket(PacketClass.SERVER, a_Type, a_Command, a_Operation, a_Data);
            p.FromClassRoom = a_pClassRoom;
            m_pStudent.Send(m_pServer, p);
        }

        private static IStateList Bag(string a_strName, object a_Value)
        {
            PropertyBag pBag = new PropertyBag();
            pBag.SetProperty(a_strName, a_Value);
            pBag.Inherit = true;
            return Converting.PropertyBagToStateList(pBag, StateOperation.INSERT);
        }

        /// <summary>The teacher opens the classroom, the student joins it with a state.</summary>
        private ClassRoom Join()
        {
            Assert.True(m_pCommon.JoinClassRoom("Room", null));
            Send(PacketType.COMMON, PacketCommand.JOIN_CLASSROOM, StateOperation.INSERT, null, "Room", Bag("Hand", "up"));
            Assert.Equal("Room", ((ClassRoom)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM)[0]).Name);
            ClassRoom pClassRoom = (ClassRoom)Utils.Database.GetClassRoomInterface("Room");
            Stm.WaitUntil(() => pClassRoom.UserListInterface.Count == 2);
            return pClassRoom;
        }

        private IUser StudentIn(IClassRoom a_pClassRoom)
        {
            return a_pClassRoom.UserListInterface.GetUserInterface(m_pStudent.User);
        }

        [Fact]
        public void StudentJoinsGetsTheClassroomAndItsUsersAndLeaves()
        {
            int iUserLists = 0;
            m_pCommon.Events.eventUserListReceived += (cr, users) => iUserLists++;
            ClassRoom pClassRoom = Join();

            User pTeacherSeen = (User)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_USER)[1];
            Assert.Equal(Utils.Communication.Me, pTeacherSeen);
            User pSelfSeen = (User)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_USER)[1];
            Assert.Equal(m_pStudent.User, pSelfSeen);
            StateList pOwnStates = (StateList)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.USER_STATE)[2];
            Assert.Equal("up", pOwnStates.GetProperty("Hand"));
            Assert.Equal("up", StudentIn(pClassRoom).StateListInterface.GetProperty("Hand"));
            Assert.Equal(UserType.idStudent, StudentIn(pClassRoom).Type);

            Send(PacketType.COMMON, PacketCommand.JOIN_CLASSROOM, StateOperation.REMOVE, pClassRoom);

            Packet pGone = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM);
            Assert.Equal(StateOperation.DELETE, pGone.Operation);
            Assert.Null(StudentIn(pClassRoom));
            Stm.WaitUntil(() => iUserLists >= 3);
        }

        [Fact]
        public void JoinerIsSentTheExistingSessionsAndClassroomStates()
        {
            Assert.True(m_pCommon.JoinClassRoom("Room", null));
            IClassRoom pClassRoom = Utils.Database.GetClassRoomInterface("Room");
            m_pCommon.SetState(pClassRoom, pClassRoom, PropertyBagOf("Lesson", 3));
            m_pCommon.CreateSession(pClassRoom, "Group", SessionType.Local);

            Send(PacketType.COMMON, PacketCommand.JOIN_CLASSROOM, StateOperation.INSERT, null, "Room", null);

            Packet pSession = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_SESSION);
            Assert.Equal(StateOperation.CREATE, pSession.Operation);
            Assert.Equal("Group", ((Session)pSession[1]).SessionId);
            Assert.Equal(3, ((StateList)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_STATE)[1]).GetProperty("Lesson"));
        }

        [Fact]
        public void StudentsSeeOnlyTheStatesOfOthersThatAreVisibleToAll()
        {
            ClassRoom pClassRoom = Join();
            using (Peer pOther = new Peer(m_pManager.Interface.CrossroadName))
            {
                pOther.Send(m_pServer, Stm.NewPacket(PacketClass.SERVER, PacketType.NONE, PacketCommand.LOGIN, StateOperation.ADD, UserType.idStudent, new VersionInfo()));
                pOther.Send(m_pServer, Stm.NewPacket(PacketClass.SERVER, PacketType.COMMON, PacketCommand.JOIN_CLASSROOM, StateOperation.INSERT, "Room", null));
                Stm.WaitUntil(() => pClassRoom.UserListInterface.Count == 3);
                StateList pVisible = (StateList)Bag("Name", "Ann");
                pVisible.GetState("Name").VisibleToAll = true;

                m_pCommon.SetState(pClassRoom, StudentIn(pClassRoom), PropertyBagOf("Mark", 5));
                Send(PacketType.COMMON, PacketCommand.MODIFYSTATE, StateOperation.INSERT, pClassRoom, m_pStudent.User.Simple, pVisible);

                StateList pSeen = (StateList)pOther.Expect(PacketType.DATABASE, PacketCommand.USER_STATE)[2];
                Assert.Equal("Ann", pSeen.GetProperty("Name"));
                Assert.Null(pSeen.GetProperty("Mark"));
                Assert.Equal(5, StudentIn(pClassRoom).StateListInterface.GetProperty("Mark"));
            }
        }

        [Fact]
        public void SessionsAreCreatedFilledEmptiedAndDeleted()
        {
            ClassRoom pClassRoom = Join();
            Assert.True(m_pCommon.CreateSession(pClassRoom, "Group", SessionType.Local));
            ISession pSession = pClassRoom.SessionListInterface.GetSessionInterface("Group");
            Assert.NotNull(pSession);
            Assert.Equal(StateOperation.Set, m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_SESSION).Operation);

            Assert.True(m_pCommon.AddUserToSession(pClassRoom, pSession, StudentIn(pClassRoom)));
            Packet pAdded = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.SESSION_USER);
            Assert.Equal(StateOperation.ADD, pAdded.Operation);
            Assert.True(pSession.UserListInterface.Contains(m_pStudent.User));

            Assert.True(m_pCommon.RemoveUserFromSession(pClassRoom, pSession, StudentIn(pClassRoom)));
            Assert.Equal(StateOperation.DEL, m_pStudent.Expect(PacketType.DATABASE, PacketCommand.SESSION_USER).Operation);
            Assert.Equal(0, pSession.UserListInterface.Count);

            Assert.True(m_pCommon.DeleteSession(pClassRoom, pSession));
            Assert.Equal(StateOperation.Delete, m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_SESSION).Operation);
            Assert.Null(pClassRoom.SessionListInterface.GetSessionInterface("Group"));
        }

        [Fact]
        public void TheFirstUserOfASessionGivesItItsSessionInheritedStates()
        {
            ClassRoom pClassRoom = Join();
            StateList pGroupState = (StateList)Bag("Topic", "verbs");
            pGroupState.GetState("Topic").SessionsInherit = true;
            m_pCommon.SetState(pClassRoom, StudentIn(pClassRoom), PropertyBagOf("Other", 1));
            Utils.Database.StartRequestedModification(Utils.Communication.Me);
            Utils.Database.ModifyUserState(pClassRoom, StudentIn(pClassRoom), pGroupState, true);
            Utils.Database.EndRequestedModification();
            m_pCommon.CreateSession(pClassRoom, "Group", SessionType.Local);
            ISession pSession = pClassRoom.SessionListInterface.GetSessionInterface("Group");

            m_pCommon.AddUserToSession(pClassRoom, pSession, StudentIn(pClassRoom));

            Assert.Equal("verbs", pSession.StateListInterface.GetProperty("Topic"));
            Assert.Null(pSession.StateListInterface.GetProperty("Other"));
        }

        [Fact]
        public void StatesAreSetAndRemovedOnAUserInBothFormsAndTheStudentIsTold()
        {
            ClassRoom pClassRoom = Join();
            m_pStudent.Expect(PacketType.DATABASE, PacketCommand.USER_STATE);
            IUser pStudent = StudentIn(pClassRoom);

            Assert.True(m_pCommon.SetState(pClassRoom, pStudent, (PropertyBagOf("Mode", "exam"))));
            Assert.Equal("exam", ((StateList)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.USER_STATE)[2]).GetProperty("Mode"));
            Assert.Equal("exam", pStudent.StateListInterface.GetProperty("Mode"));

            Assert.True(m_pCommon.RemoveState(pClassRoom, pStudent, PropertyBagOf("Mode", null)));
            StateList pRemoved = (StateList)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.USER_STATE)[2];
            Assert.Equal(StateOperation.Delete, pRemoved.GetState("Mode").Operation);
            Assert.Null(pStudent.StateListInterface.GetStateInterface("Mode"));

            Assert.True(m_pCommon.RemoveState(pClassRoom, pStudent, StateModify.BuildFromString("Hand")));
            Assert.Null(pStudent.StateListInterface.GetStateInterface("Hand"));
        }

        [Fact]
        public void StatesOnTheClassroomAndASessionReachTheirUsers()
        {
            ClassRoom pClassRoom = Join();
            m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_STATE);
            Assert.True(m_pCommon.SetState(pClassRoom, pClassRoom, PropertyBagOf("Lesson", 3)));
            Assert.Equal(3, ((StateList)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_STATE)[1]).GetProperty("Lesson"));
            Assert.Equal(3, pClassRoom.StateListInterface.GetProperty("Lesson"));

            m_pCommon.CreateSession(pClassRoom, "Group", SessionType.Local);
            ISession pSession = pClassRoom.SessionListInterface.GetSessionInterface("Group");
            m_pCommon.AddUserToSession(pClassRoom, pSession, StudentIn(pClassRoom));
            Assert.True(m_pCommon.SetState(pClassRoom, pSession, PropertyBagOf("Task", "read")));
            Assert.Equal("read", ((StateList)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.SESSION_STATE)[2]).GetProperty("Task"));

            Assert.True(Utils.Database.ModifyUserStates(pClassRoom, Bag("Quiet", true), false));
            Assert.Equal(true, StudentIn(pClassRoom).StateListInterface.GetProperty("Quiet"));
            Assert.Equal(true, pClassRoom.UserListInterface.GetUserInterface(Utils.Communication.Me).StateListInterface.GetProperty("Quiet"));
            Assert.Equal(1, Utils.Database.HasState(StateModify.BuildFromString("Lesson")));
            Assert.Equal(2, Utils.Database.HasState(StateModify.BuildFromString("Quiet")));
            Assert.Equal(0, Utils.Database.HasState(StateModify.BuildFromString("Nothing")));
        }

        [Fact]
        public void StudentsOwnStateRequestIsMergedWithTheRequesterAndHooked()
        {
            ClassRoom pClassRoom = Join();
            string strHooked = null;
            m_pCommon.Events.HookProperty("Hand", (cr, item, path, state, op) => strHooked = path + "=" + ((IStateList)state).Value);

            Send(PacketType.COMMON, PacketCommand.MODIFYSTATE, StateOperation.INSERT, pClassRoom, m_pStudent.User.Simple, Bag("Hand", "down"));

            Packet pUpdate = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.USER_STATE);
            while (((StateList)pUpdate[2]).GetProperty("Hand") as string != "down")
                pUpdate = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.USER_STATE);
            Assert.Equal(m_pStudent.User, pUpdate[3]);
            Assert.Equal(m_pStudent.User, ((StateList)pUpdate[2]).GetState("Hand").Creator);
            Stm.WaitUntil(() => strHooked == "Hand=down");
        }

        [Fact]
        public void JoinLeaveAndDeleteEventsPutTheirStatesOnTheUser()
        {
            Assert.True(m_pCommon.JoinClassRoom("Room", null));
            ClassRoom pClassRoom = (ClassRoom)Utils.Database.GetClassRoomInterface("Room");
            PropertyBag pEvents = new PropertyBag();
            pEvents.CreateParent = true;
            pEvents.SetProperty(Names.Concat(Names.Concat(Names.Concat(Names._Events, Names.Events._OnJoin), Names.Events._User), "Greeting"), "hello");
            pEvents.SetProperty(Names.Concat(Names.Concat(Names.Concat(Names._Events, Names.Events._OnLeave), Names.Events._Classroom), "Left"), "yes");
            Assert.True(m_pCommon.SetState(pClassRoom, pClassRoom, pEvents));

            Send(PacketType.COMMON, PacketCommand.JOIN_CLASSROOM, StateOperation.INSERT, null, "Room", null);
            Stm.WaitUntil(() => StudentIn(pClassRoom) != null && "hello".Equals(StudentIn(pClassRoom).StateListInterface.GetProperty("Greeting")));

            StateList pQuiz = new StateList("Quiz");
            StateEvents.AddEvent(pQuiz, Names.Events._OnDelete, Names.Events._User, (StateList)Bag("Done", true), StateOperation.Set);
            StateEvents.AddEvent(pQuiz, Names.Events._OnDelete, Names.Events._Classroom, (StateList)Bag("Over", true), StateOperation.Set);
            StateList pRoot = new StateList(Names._Root);
            pRoot.List.Add(pQuiz);
            Send(PacketType.COMMON, PacketCommand.MODIFYSTATE, StateOperation.INSERT, pClassRoom, m_pStudent.User.Simple, pRoot);
            Stm.WaitUntil(() => StudentIn(pClassRoom).StateListInterface.GetStateInterface("Quiz") != null);
            m_pCommon.RemoveState(pClassRoom, StudentIn(pClassRoom), StateModify.BuildFromString("Quiz"));
            Assert.Equal(true, StudentIn(pClassRoom).StateListInterface.GetProperty("Done"));
            Assert.Null(StudentIn(pClassRoom).StateListInterface.GetProperty("Over"));
            Assert.Equal(true, pClassRoom.StateListInterface.GetProperty("Over"));

            Send(PacketType.COMMON, PacketCommand.JOIN_CLASSROOM, StateOperation.REMOVE, pClassRoom);
            Stm.WaitUntil(() => StudentIn(pClassRoom) == null && "yes".Equals(pClassRoom.StateListInterface.GetProperty("Left")));
        }

        [Fact]
        public void ServiceUserWhoseServiceEndsLeavesTheClassroom()
        {
            ClassRoom pClassRoom = Join();
            m_pCommon.SetState(pClassRoom, StudentIn(pClassRoom), PropertyBagOf(Names.Reserved._ServiceActive, true));

            m_pCommon.RemoveState(pClassRoom, StudentIn(pClassRoom), PropertyBagOf(Names.Reserved._ServiceActive, null));

            Assert.Null(StudentIn(pClassRoom));
        }

        [Fact]
        public void QueriesAreAnsweredInTheFormsTheClientReads()
        {
            ClassRoom pClassRoom = Join();
            m_pCommon.SetState(pClassRoom, pClassRoom, PropertyBagOf("Subject", "French"));
            m_pCommon.CreateSession(pClassRoom, "Group", SessionType.Local);
            ISession pSession = pClassRoom.SessionListInterface.GetSessionInterface("Group");

            Send(PacketType.COMMON, PacketCommand.CLASSROOM, StateOperation.QUERY, null, "Room");
            Packet pRoom = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM);
            Assert.Equal(StateOperation.GET, pRoom.Operation);
            Assert.Equal("French", ((ClassRoom)pRoom[0]).States.GetProperty("Subject"));

            Send(PacketType.COMMON, PacketCommand.CLASSROOM_LIST, StateOperation.QUERY, null, PropertyBagOf("Subject", "French"), PropertyBagOf("Hand", "up"));
            Assert.Equal(1, ((ClassRoomList)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_LIST)[0]).Count);
            Send(PacketType.COMMON, PacketCommand.CLASSROOM_LIST, StateOperation.QUERY, null, PropertyBagOf("Subject", "Maths"), null);
            Assert.Equal(0, ((ClassRoomList)m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_LIST)[0]).Count);

            Send(PacketType.COMMON, PacketCommand.USER_LIST, StateOperation.QUERY, null, pClassRoom.Simple, PropertyBagOf("Hand", "up"));
            Packet pUsers = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.USER_LIST);
            Assert.Equal(1, ((UserList)pUsers[1]).Count);
            Assert.Null(pUsers[2]);

            Send(PacketType.COMMON, PacketCommand.USER_LIST, StateOperation.QUERY, null, pClassRoom.Simple, null, pSession.Simple);
            Packet pSessionUsers = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.USER_LIST);
            Assert.Equal(0, ((UserList)pSessionUsers[1]).Count);
            Assert.Equal("Group", ((Session)pSessionUsers[2]).SessionId);

            Send(PacketType.COMMON, PacketCommand.CLASSROOM_SESSION, StateOperation.QUERY, null, pClassRoom.Simple, pSession.Simple);
            Packet pGroup = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM_SESSION);
            Assert.Equal(StateOperation.GET, pGroup.Operation);
            Assert.Equal("Group", ((Session)pGroup[1]).SessionId);
        }

        [Fact]
        public void RemovedUserAndDeletedClassroomAreGoneForEveryone()
        {
            ClassRoom pClassRoom = Join();
            Assert.True(m_pCommon.RemoveUser(pClassRoom, StudentIn(pClassRoom)));
            Assert.Equal(StateOperation.DELETE, m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM).Operation);
            Assert.Null(StudentIn(pClassRoom));

            Assert.True(m_pCommon.DeleteClassRoom(pClassRoom));
            Assert.Null(Utils.Database.GetClassRoomInterface("Room"));
            Assert.Equal(0, m_pManager.Interface.ClassRoomListInterface.Count);
        }

        [Fact]
        public void RequestsWithoutTheirItemsOrForUnknownItemsChangeNothing()
        {
            ClassRoom pClassRoom = Join();
            Assert.False(m_pCommon.SetState(null, pClassRoom, PropertyBagOf("a", 1)));
            Assert.False(m_pCommon.SetState(pClassRoom, null, PropertyBagOf("a", 1)));
            Assert.False(m_pCommon.CreateSession(null, "Group", SessionType.Local));
            Assert.False(m_pCommon.AddUserToSession(pClassRoom, null, StudentIn(pClassRoom)));
            Assert.False(m_pCommon.AddUserToSession(pClassRoom, new Session("None", SessionType.Local), null));
            Assert.False(m_pCommon.LeaveClassRoom(null));

            Send(PacketType.COMMON, PacketCommand.CLASSROOM, StateOperation.QUERY, null, "Unknown");
            Send(PacketType.COMMON, PacketCommand.MODIFYSTATE, StateOperation.INSERT, new ClassRoom("Unknown"), m_pStudent.User.Simple, Bag("x", 1));
            m_pCommon.AddUserToSession(pClassRoom, new Session("None", SessionType.Local), StudentIn(pClassRoom));
            m_pCommon.RemoveState(pClassRoom, StudentIn(pClassRoom), PropertyBagOf("Missing", null));
            Send(PacketType.COMMON, PacketCommand.CLASSROOM, StateOperation.QUERY, null, "Room");

            Packet pNext = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM);
            while (pNext.Operation != StateOperation.GET)
                pNext = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.CLASSROOM);
            Assert.Equal("Room", ((ClassRoom)pNext[0]).Name);
            Assert.Null(Utils.Database.GetClassRoomInterface("Unknown"));
            Assert.Null(StudentIn(pClassRoom).StateListInterface.GetStateInterface("Missing"));
            Assert.Null(pClassRoom.SessionListInterface.GetSessionInterface("None"));
        }

        private static IPropertyBag PropertyBagOf(string a_strName, object a_Value)
        {
            PropertyBag pBag = new PropertyBag();
            pBag.SetProperty(a_strName, a_Value);
            return pBag;
        }
    }
}
