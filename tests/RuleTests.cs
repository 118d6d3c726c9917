using STM.Enums;
using STM.Objects;
using Xunit;

namespace STM.Tests
{
    public class StateModifyTests
    {
        private static StateList Root(params StateList[] a_Children)
        {
            StateList pRoot = new StateList(Names._Root);
            foreach (StateList pChild in a_Children)
                pRoot.List.Add(pChild);
            return pRoot;
        }

        private static StateList State(string a_strType, object a_Value, StateOperation a_Operation, params StateList[] a_Children)
        {
            StateList pState = new StateList(a_strType);
            pState.Value = a_Value;
            pState.Operation = a_Operation;
            foreach (StateList pChild in a_Children)
                pState.List.Add(pChild);
            return pState;
        }

        [Fact]
        public void NewStateIsAddedAsSetAndChangedValueReplacesTheOld()
        {
            StateList pDest = Root();
            Assert.True(StateModify.Modify(pDest, Root(State("Hand", "raised", StateOperation.INSERT))));
            Assert.Equal(StateOperation.Set, pDest.GetState("Hand").Operation);

            Assert.True(StateModify.Modify(pDest, Root(State("Hand", "down", StateOperation.INSERT))));
            Assert.Equal("down", pDest.GetState("Hand").Value);
            Assert.False(StateModify.Modify(pDest, Root(State("Hand", "down", StateOperation.INSERT))));
        }

        [Fact]
        public void DeletingTheLastChildDeletesTheParent()
        {
            StateList pDest = Root(State("File", null, StateOperation.None, State("10.0.0.1", "x", StateOperation.None)));

            StateModify.Modify(pDest, Root(State("File", null, StateOperation.REMOVE, State("10.0.0.1", null, StateOperation.REMOVE))));

            Assert.Equal(StateOperation.Delete, pDest.GetState("File").Operation);
            Assert.Equal(StateOperation.Delete, pDest.GetState("File").GetState("10.0.0.1").Operation);
        }

        [Fact]
        public void DeletingAStateThatDoesNotExistChangesNothing()
        {
            StateList pDest = Root(State("Hand", "raised", StateOperation.None));
            Assert.False(StateModify.Modify(pDest, Root(State("Other", null, StateOperation.REMOVE))));
            Assert.Equal(1, pDest.Count);
        }

        [Fact]
        public void LockedOperationIsKeptAndALockedStateIsNotDeletedByAPlainDelete()
        {
            StateList pLocked = State("Audio", null, StateOperation.End);
            pLocked.LockOperation = true;
            StateList pDest = Root();

            StateModify.Modify(pDest, Root(pLocked));
            Assert.Equal(StateOperation.End, pDest.GetState("Audio").Operation);
            pDest.GetState("Audio").Operation = StateOperation.None;
            Assert.Equal(StateOperation.End, pDest.GetState("Audio").Operation);

            Assert.False(StateModify.Modify(pDest, Root(State("Audio", null, StateOperation.Delete))));
            Assert.NotNull(pDest.GetState("Audio"));
        }

        [Fact]
        public void OnlyInheritedStateRefusesOwnedStatesThatAreNotInherited()
        {
            StateList pDest = Root(State("Group", null, StateOperation.None));
            pDest.GetState("Group").OnlyInherited = true;
            StateList pModifier = State("Name", "x", StateOperation.Set);
            pModifier.Owned = true;
            pModifier.Inherit = false;

            Assert.False(StateModify.Modify(pDest, Root(State("Group", null, StateOperation.Set, pModifier))));
            Assert.Equal(0, pDest.GetState("Group").Count);

            pModifier.Inherit = true;
            Assert.True(StateModify.Modify(pDest, Root(State("Group", null, StateOperation.Set, pModifier))));
            Assert.Equal("x", pDest.GetState("Group").GetProperty("Name"));
        }

        [Fact]
        public void BuildFromStringMakesThePathAndQuotedSegmentsStayWhole()
        {
            StateList pList = StateModify.BuildFromString(Names.Concat(Names._File, StateModify.TypeToString("a/b")), 5);
            Assert.Equal(Names._File, pList.Type);
            Assert.Equal("a/b", pList.GetStateListInterface(0).Type);
            Assert.Equal(5, pList.GetStateListInterface(0).Value);
        }
    }

    public class PacketTests
    {
        [Fact]
        public void PacketSurvivesSerializationWithItsItemsAndStates()
        {
            StateList pStates = new StateList(Names._Root);
            pStates.List.Add(new StateList("Hand") { Value = "raised" });
            User pUser = new User("d", 7, UserType.idStudent, new UserInfo());
            pUser.States = pStates;
            Packet p = Stm.NewPacket(PacketClass.SERVER, PacketType.COMMON, PacketCommand.MODIFYSTATE, StateOperation.INSERT, pUser, pStates, null);
            p.FromClassRoom = new ClassRoom("Room");

            byte[] data = p.Data;
            Assert.Equal(3, Packet.GetPacketType(data));
            Packet pCopy = Packet.GetDeserializedPacket(data);

            Assert.Equal(PacketCommand.MODIFYSTATE, pCopy.Command);
            Assert.Equal(StateOperation.INSERT, pCopy.Operation);
            Assert.Equal("Room", pCopy.FromClassRoom.Name);
            User pUserCopy = (User)pCopy[0];
            Assert.Equal(pUser, pUserCopy);
            Assert.Equal(UserType.idStudent, pUserCopy.Type);
            Assert.Equal("raised", pUserCopy.States.GetProperty("Hand"));
            Assert.Equal("raised", ((StateList)pCopy[1]).GetProperty("Hand"));
            Assert.Null(pCopy[2]);
            Assert.Null(pCopy[3]);
        }

        [Fact]
        public void PacketHoldingATypeThatPacketsDoNotCarryIsRefused()
        {
            Packet p = Stm.NewPacket(PacketClass.SERVER, PacketType.COMMON, PacketCommand.OBJECT, StateOperation.SET, new System.Text.StringBuilder("text"));

            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => Packet.GetDeserializedPacket(p.Data));
        }

        [Fact]
        public void RawPacketSurvivesEncodingWithClassIdAndProperties()
        {
            RawPacketSTM pRaw = new RawPacketSTM(6);
            pRaw.PacketId = 42;
            pRaw.Add(new RawPacket.Property((int)RawTypes.ERROR_VERSION, "text"));

            byte[] data = pRaw.Data;
            Assert.Equal(4, Packet.GetPacketType(data));
            RawPacketSTM pCopy = new RawPacketSTM(data);

            Assert.Equal(6, pCopy.Class);
            Assert.Equal(42, pCopy.PacketId);
            Assert.Equal(3, pCopy.Count);
            Assert.Equal("text", pCopy.GetAt(2).Value);
            Assert.Equal((int)RawTypes.ERROR_VERSION, pCopy.GetAt(2).Type);
        }
    }

    public class TypesTests
    {
        [Fact]
        public void ItemFromStringMakesClassroomsSessionsAndUsers()
        {
            Assert.Equal("Room", ((IClassRoom)Types.ItemFromString("c;Room")).Name);
            Assert.Equal("S1", ((ISession)Types.ItemFromString("s;S1")).SessionId);
            IUser pUser = (IUser)Types.ItemFromString("u;" + (int)UserType.idStudent + ";12;dom");
            Assert.Equal("dom", pUser.Domain);
            Assert.Equal(12, pUser.WsId);
            Assert.Equal(UserType.idStudent, pUser.Type);
            Assert.Null(Types.ItemFromString("x;1"));
        }
    }
}
