using System;
using System.Collections;
using STM.Enums;
using STM.Objects;
using Xunit;

namespace STM.Tests
{
    /// <summary>
    /// Utility operations: the teacher's request becomes states on the users it names; the teacher's
    /// own device (it is in the classroom) and the student are given them.
    /// </summary>
    public partial class ClassRoomTests
    {
        private StateList StudentStates(string a_strUtility)
        {
            while (true)
            {
                Packet p = m_pStudent.Expect(PacketType.DATABASE, PacketCommand.USER_STATE);
                if (m_pStudent.User.Equals(p[1]) && ((StateList)p[2]).GetState(a_strUtility) != null)
                    return ((StateList)p[2]).GetState(a_strUtility);
            }
        }

        [Fact]
        public void WorkstationLocksAndProgramsReachTheDevicesAndAreUndone()
        {
            ClassRoom pClassRoom = Join();
            using (DeviceLog pDevice = new DeviceLog())
            {
                Assert.True(m_pManager.WorkstationOperations.LockScreen(pClassRoom, pClassRoom));
                pDevice.Expect("Workstation.CMCProcessUtilPropertySet({Locked=True}, 3)");
                Assert.Equal(true, StudentStates(Names._Workstation).GetProperty(CMCCommon.CMCCommonDefs.RROBJ_WKSCTRL_PROP_LOCKED));
                Assert.True(m_pManager.WorkstationOperations.UnlockScreen(pClassRoom, pClassRoom));
                pDevice.Expect("Workstation.CMCProcessUtilPropertySet({Locked=False}, 3)");

                Assert.True(m_pManager.WorkstationOperations.ExecuteProgram(pClassRoom, Utils.Communication.Me, "notepad", null));
                pDevice.Expect("Workstation.CMCProcessUtilPropertySet({PROGRAM/notepad/ProgramState=Started}, 3)");
                Assert.True(m_pManager.WorkstationOperations.EndProgram(pClassRoom, Utils.Communication.Me, "notepad", null));
                pDevice.Expect("Workstation.CMCProcessUtilPropertySet({PROGRAM/notepad/ProgramState=Closed}, 3)");
                Assert.Null(((StateList)((IItem)Utils.Database.GetItem(pClassRoom, Utils.Communication.Me)).StateListInterface).GetState(Names.Concat(Names._Workstation, "PROGRAM/notepad")));
                Assert.True(m_pManager.WorkstationOperations.OpenDocument(pClassRoom, Utils.Communication.Me, "notes", null));
                pDevice.Expect("Workstation.CMCProcessUtilPropertySet({DOCUMENT/notes/DocumentState=Opened}, 3)");
                Assert.True(m_pManager.WorkstationOperations.CloseFile(pClassRoom, Utils.Communication.Me, "notes", FileOpenType.DOCUMENT));
                pDevice.Expect("Workstation.CMCProcessUtilPropertySet({DOCUMENT/notes/DocumentState=Closed}, 3)");
            }
            Assert.False(m_pManager.WorkstationOperations.LockKeyboard(null, pClassRoom));
            Assert.False(m_pManager.WorkstationOperations.ExecuteProgram(pClassRoom, pClassRoom, null, null));
        }

        [Fact]
        public void ScreenTransfersAndThumbnailsStartChangeAndStopAtBothEnds()
        {
            ClassRoom pClassRoom = Join();
            IUser pTeacher = Utils.Communication.Me;
            using (DeviceLog pDevice = new DeviceLog())
            {
                Assert.True(m_pManager.ScreenOperations.StartScreenTransfer(pClassRoom, pTeacher, StudentIn(pClassRoom), PropertyBagOf("Quality", "high"), null));
                pDevice.Expect("Screen.StartScreenTransfer({Quality=high, ScreenConnectionIP=239.255.0.1, ScreenIsServer=True})");
                StateList pViewer = (StateList)StudentStates(Names._Screen).GetStateListInterface(0);
                Assert.Equal(pTeacher, pViewer.Type);
                Assert.Equal("False", pViewer.GetProperty(CMCCommon.CMCCommonDefs.CMC_SCREEN_IS_SERVER));
                Assert.True(m_pManager.ScreenOperations.StopScreenTransfer(pClassRoom, pTeacher, StudentIn(pClassRoom)));
                pDevice.Expect("Screen.StopScreenTransfer({ScreenIsServer=True, ScreenConnectionIP=239.255.0.1})");
                pDevice.Expect("Screen.StopScreenTransfer({Quality=high, ScreenConnectionIP=239.255.0.1, ScreenIsServer=True})");

                Assert.True(m_pManager.ScreenOperations.StartThumbnailTransfer(pClassRoom, StudentIn(pClassRoom), pTeacher));
                pDevice.Expect("Screen.StartThumbnailTransfer({ScreenConnectionIP=239.255.0.2, ScreenIsServer=False})");
                m_pManager.ScreenOperations.SetThumbnailProperties(pClassRoom, StudentIn(pClassRoom), pTeacher, PropertyBagOf("Width", 160), UtilPropertySetType.USER_PROPERTYSET);
                pDevice.Expect("Screen.SetScreenTransferProperties({ScreenConnectionIP=239.255.0.2, ScreenIsServer=False, Width=160})");
                Assert.True(m_pManager.ScreenOperations.StopThumbnailTransfer(pClassRoom, StudentIn(pClassRoom), pTeacher));
                pDevice.Expect("Screen.StopThumbnailTransfer({ScreenConnectionIP=239.255.0.2");
            }
            Assert.False(m_pManager.ScreenOperations.StartScreenTransfer(null, pTeacher, pClassRoom, null, null));
        }

        [Fact]
        public void AudioBetweenTwoAndInAGroupStartsIsAdjustedAndEnds()
        {
            ClassRoom pClassRoom = Join();
            IUser pTeacher = Utils.Communication.Me;
            typeof(Server).GetField("m_iAddresses", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Utils.ServerInterface, 65535);
            using (DeviceLog pDevice = new DeviceLog())
            {
                m_pManager.AudioOperations.Discuss(pClassRoom, pTeacher, StudentIn(pClassRoom), PropertyBagOf("Volume", 5));
                pDevice.Expect("Audio.SetAudioProperty(239.255.0.1, Volume, 5)");
                pDevice.Expect("Audio.StartAudio(239.255.0.1)");
                StateList pAudio = StudentStates(Names._Audio);
                Assert.Equal(pTeacher, pAudio.GetState("239.255.0.1").Value);
                string strFrom = null, strTo = null;
                User pWithoutStates = (User)StudentIn(pClassRoom).Simple;
                pWithoutStates.States = null;
                Assert.False(CMCAudio.GetAddress(pClassRoom.UserListInterface.GetUserInterface(pTeacher), pWithoutStates, ref strFrom, ref strTo, StateOperation.Set, AudioMode.Unicast));
                m_pManager.AudioOperations.SetProperties(pClassRoom, pTeacher, StudentIn(pClassRoom), PropertyBagOf("Volume", 7), UtilPropertySetType.USER_PROPERTYSET);
                pDevice.Expect("Audio.SetAudioProperty(239.255.0.1, Volume, 7)");
                pDevice.Expect("Audio.ApplyAudioProperties()");
                m_pManager.AudioOperations.EndAudio(pClassRoom, pTeacher, StudentIn(pClassRoom));
                pDevice.Expect("Audio.StopAudio(239.255.0.1)");

                m_pManager.AudioOperations.StartAudio(pClassRoom, PropertyBagOf("Echo", "off"));
                pDevice.Expect("Audio.StartAudio(239.255.0.2)");
                m_pManager.AudioOperations.EndAudio(pClassRoom);
                pDevice.Expect("Audio.StopAudio(239.255.0.2)");
            }
        }

        [Fact]
        public void BrowsersAndWebcamsOpenTakeCommandsAndClose()
        {
            ClassRoom pClassRoom = Join();
            using (DeviceLog pDevice = new DeviceLog())
            {
                Assert.True(m_pManager.BrowserOperations.OpenBrowser(pClassRoom, pClassRoom, PropertyBagOf("Url", "http://a")));
                pDevice.Expect("ExtApp.ExternalAppStart(0, ClassRoom Room, ClassRoom Room)");
                pDevice.Expect("ExtApp.ExternalAppProperties(0, ClassRoom Room, ClassRoom Room, {Url=http://a})");
                Assert.True(m_pManager.BrowserOperations.BrowserCommand(pClassRoom, pClassRoom, PropertyBagOf("Url", "http://b")));
                pDevice.Expect("ExtApp.ExternalAppProperties(0, ClassRoom Room, ClassRoom Room, {Url=http://b})");
                Assert.True(m_pManager.BrowserOperations.CloseBrowser(pClassRoom, pClassRoom));
                pDevice.Expect("ExtApp.ExternalAppStop(0, ClassRoom Room, ClassRoom Room)");

                Assert.True(m_pManager.WebcamOperations.OpenWebcamClient(pClassRoom, pClassRoom, PropertyBagOf("Size", "320x240")));
                pDevice.Expect("ExtApp.ExternalAppProperties(3, ClassRoom Room, ClassRoom Room, {Size=320x240})");
                Assert.True(m_pManager.WebcamOperations.CloseWebcamClient(pClassRoom, pClassRoom));
                pDevice.Expect("ExtApp.ExternalAppStop(3, ClassRoom Room, ClassRoom Room)");
            }
            Assert.False(m_pManager.BrowserOperations.OpenBrowser(pClassRoom, null, null));
            Assert.False(m_pManager.WebcamOperations.OpenWebcamHost(null, pClassRoom, null));
        }

        [Fact]
        public void WhiteboardsAndMarkersStartTakePropertiesAndStop()
        {
            ClassRoom pClassRoom = Join();
            using (DeviceLog pDevice = new DeviceLog())
            {
                m_pManager.WhiteboardOperations.Start(pClassRoom, pClassRoom);
                pDevice.Expect("Whiteboard.WhiteboardStart(ClassRoom Room, ClassRoom Room)");
                m_pManager.WhiteboardOperations.SetProperty(pClassRoom, pClassRoom, PropertyBagOf("Pen", "red"));
                pDevice.Expect("Whiteboard.WhiteboardSetProperty(ClassRoom Room, ClassRoom Room, Pen, red)");
                m_pManager.WhiteboardOperations.Stop(pClassRoom, pClassRoom);
                pDevice.Expect("Whiteboard.WhiteboardStop(ClassRoom Room, ClassRoom Room)");

                Assert.True(m_pManager.MarkerOperations.StartMarker(pClassRoom, StudentIn(pClassRoom), StudentIn(pClassRoom)));
                pDevice.Expect("Marker.ActivateMarker(" + Converting.UserToCMCClient(StudentIn(pClassRoom)) + ")");
                PropertyBag pColour = new PropertyBag();
                pColour.CreateParent = true;
                pColour.SetProperty(Names.Concat(Names._Marker, "Colour"), "yellow");
                Assert.True(m_pCommon.SetState(pClassRoom, Utils.Communication.Me, pColour));
                pDevice.Expect("Marker.MarkerSetProperty(ClassRoom Room, Colour, yellow)");
            }
        }

        [Fact]
        public void FilesAreSentAndFoldersWatchedAndListenedTo()
        {
            ClassRoom pClassRoom = Join();
            IUser pTeacher = Utils.Communication.Me;
            using (DeviceLog pDevice = new DeviceLog())
            {
                m_pManager.FileOperations.Send(pClassRoom, StudentIn(pClassRoom), "/tmp/notes.txt", "Shared", "tag", PropertyBagOf(Names.File._ConnectionType, "UNICAST"));
                pDevice.Expect("File.SendFile(ClassRoom Room, " + StudentIn(pClassRoom) + ", Shared, /tmp/notes.txt, 239.255.0.1, System.Byte[], True)");
                m_pManager.FileOperations.WatchFolder(pClassRoom, pClassRoom, "/home/work");
                pDevice.Expect("File.WatchFolder(ClassRoom Room, " + pTeacher + ", /home/work)");
                Assert.Equal("/home/work", StudentStates(Names._File).GetState(Names.File.Folders._This).GetStateListInterface(0).GetStateListInterface(0).Type);
                m_pManager.FileOperations.RemoveWatchFolder(pClassRoom, pClassRoom, "/home/work");
                pDevice.Expect("File.RemoveWatchFolder(ClassRoom Room, " + pTeacher + ", /home/work)");
                m_pManager.FileOperations.ListenFolder(pClassRoom, StudentIn(pClassRoom), "/out");
                pDevice.Expect("File.ListenFolder(ClassRoom Room, " + pTeacher + ", " + StudentIn(pClassRoom) + ", /out)");
            }
        }

        [Fact]
        public void StreamsAreShownHiddenAndStoppedWhenTheirLeftCreatorsStreamIsUsedNoMore()
        {
            ClassRoom pClassRoom = Join();
            using (DeviceLog pDevice = new DeviceLog())
            {
                Send(PacketType.STREAMER, PacketCommand.STREAM, StateOperation.SOP_ADD, pClassRoom, pClassRoom.Simple, "media1", "Lesson.MPEG4", "rtsp://media1/lesson.sdp");
                pDevice.Expect("Streamer.ShowStream(rtsp://media1/lesson.sdp)");
                Send(PacketType.COMMON, PacketCommand.JOIN_CLASSROOM, StateOperation.REMOVE, pClassRoom);
                Stm.WaitUntil(() => StudentIn(pClassRoom) == null);

                m_pManager.StreamerOperations.Stop(pClassRoom, pClassRoom);
                pDevice.Expect("Streamer.HideStream(rtsp://media1/lesson.sdp)");
                pDevice.Expect("Streamer.StopStream({}, {" + global::Streamer.Properties.SDPType + "=Lesson.MPEG4})");
            }
        }
    }
}
