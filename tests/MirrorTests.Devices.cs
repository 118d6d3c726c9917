using System;
using CMC.FileUtility;
using CMCCommon;
using NCommon;
using STM.Enums;
using STM.Objects;
using Xunit;

namespace STM.Tests
{
    /// <summary>
    /// Commands between participants, and the callbacks of the student's devices.
    /// </summary>
    public partial class MirrorTests
    {
        private class Transfer : IFileTransfer, IFileTransferEvents
        {
            public object Classroom { get; set; }
            public object Destination { get; set; }
            public FileTransferType Type { get; set; }
            public string IP { get; set; }
            public event FileTransferEnded eventTransferEnded;

            public void End()
            {
                eventTransferEnded(new TransferEndedEventArgs { Transfer = this });
            }
        }

        private static IPropertyBag Bag(string a_strName, object a_Value)
        {
            PropertyBag pBag = new PropertyBag();
            pBag.SetProperty(a_strName, a_Value);
            return pBag;
        }

        private StateList Requested(StateOperation a_Operation)
        {
            while (true)
            {
                Packet p = m_pServer.Expect(PacketType.COMMON, PacketCommand.MODIFYSTATE);
                if (p.Operation == a_Operation)
                    return (StateList)p[1];
            }
        }

        [Fact]
        public void PeerCommandsReachThePlayerMixerAndWorkstationAndTheApplicationListComesBack()
        {
            ClassRoom pClassRoom = Joined();
            IUser pFrom = null;
            CMCApplicationList pList = null;
            m_pManager.WorkstationOperations.Events.eventApplicationListReceived += (user, list) => { pFrom = user; pList = list; };
            using (DeviceLog pDevice = new DeviceLog())
            {
                Push(PacketType.PLAYER, PacketCommand.EVENTCALL, StateOperation.SET, TEventCall.Pause);
                pDevice.Expect("Player.CMCPlayerEventCall(Pause, 0)");
                Push(PacketType.PLAYER, PacketCommand.PROPERTIES, StateOperation.SET, Bag("0", "clip.mp4"));
                pDevice.Expect("Player.CMCPlayerSetPropertyString(CameCom_GroupSet, clip.mp4, 0)");
                Push(PacketType.MIXER, PacketCommand.RECORDING, StateOperation.SOP_ADD, 2);
                pDevice.Expect("Mixer.CMCSelectMixerDevice(2)");
                Push(PacketType.WORKSTATION, PacketCommand.SHUTDOWNCOMMAND, StateOperation.SET, Bag(CMCCommonDefs.RROBJ_WKSCTRL_PROP_EXITMETHOD, CMCCommonDefs.RROBJ_WKSEXITMETHOD_NAME_REBOOT));
                pDevice.Expect("Workstation.CMCProcessUtilPropertySet({ExitMethod=Reboot}, 3)");

                StateList pEventCall = new StateList(Names._Root);
                pEventCall.List.Add(StateModify.BuildFromString(Names.Concat(Names._Player, Names.Player._EventCall), TEventCall.Play));
                Push(PacketType.DATABASE, PacketCommand.USER_STATE, StateOperation.None, pClassRoom, m_pMe, pEventCall);
                pDevice.Expect("Player.CMCPlayerEventCall(Play, 0)");
                Push(PacketType.DATABASE, PacketCommand.USER_STATE, StateOperation.None, pClassRoom.Simple, m_pMe.ToSimple(), Root(Names.Concat(Names._Player, "5"), 10, StateOperation.Set));
                pDevice.Expect("Player.CMCPlayerSetPropertyInt(5, 10, 0)");
                Push(PacketType.DATABASE, PacketCommand.USER_STATE, StateOperation.None, pClassRoom.Simple, m_pMe.ToSimple(), Root(Names.Concat(Names._Player, "5"), null, StateOperation.Delete));
                pDevice.Expect("Player.CMCPlayerSetPropertyInt(5, 0, 0)");
            }

            Push(PacketType.WORKSTATION, PacketCommand.APPLIST, StateOperation.GET);
            Assert.Equal(StateOperation.ADD, m_pServer.Expect(PacketType.WORKSTATION, PacketCommand.APPLIST).Operation);
            CMCApplicationList pApplications = new CMCApplicationList();
            pApplications.m_list.Add(new CMCApplicationInfo { m_strApplicationName = "notepad", m_iPID = 7 });
            Push(PacketType.WORKSTATION, PacketCommand.APPLIST, StateOperation.ADD, pApplications);
            Stm.WaitUntil(() => pList != null);
            Assert.Equal("notepad", pList.m_list[0].m_strApplicationName);
            Assert.Equal(m_pServer.User, pFrom);

            Push(PacketType.DATABASE, PacketCommand.CLASSROOM_USER, StateOperation.ADD, pClassRoom.Simple, m_pServer.User);
            Stm.WaitUntil(() => pClassRoom.UserListInterface.Count == 2);
            Assert.True(m_pManager.PlayerOperations.EventCall(pClassRoom, m_pServer.User, TEventCall.Stop));
            Assert.Equal(TEventCall.Stop, m_pServer.Expect(PacketType.PLAYER, PacketCommand.EVENTCALL)[0]);
            m_pManager.MixerOperations.SelectMixerDevice(pClassRoom, m_pServer.User, 1);
            Assert.Equal(1, m_pServer.Expect(PacketType.MIXER, PacketCommand.RECORDING)[0]);
            Assert.True(m_pManager.WorkstationOperations.LogOff(pClassRoom, m_pServer.User, false));
            string strName = null;
            object method = null;
            ((IPropertyBag)m_pServer.Expect(PacketType.WORKSTATION, PacketCommand.SHUTDOWNCOMMAND)[0]).Get(0, ref strName, ref method);
            Assert.Equal(CMCCommonDefs.RROBJ_WKSEXITMETHOD_NAME_LOGOFF, method);
            Assert.True(m_pManager.WorkstationOperations.CloseFile(pClassRoom, m_pServer.User, "notes", FileOpenType.DOCUMENT));
            ((IPropertyBag)m_pServer.Expect(PacketType.WORKSTATION, PacketCommand.DOCUMENT)[2]).Get(0, ref strName, ref method);
            Assert.Equal(CMCCommonDefs.RROBJ_DOCSTATE_NAME_CLOSED, method);
            Assert.True(m_pManager.WorkstationOperations.GetOpenApplications(pClassRoom, m_pServer.User));
            Assert.Equal(StateOperation.GET, m_pServer.Expect(PacketType.WORKSTATION, PacketCommand.APPLIST).Operation);
            Assert.False(m_pManager.WorkstationOperations.Shutdown(null, m_pServer.User, true));
        }

        [Fact]
        public void DeviceCallbacksReachTheHostAndChangeTheirStates()
        {
            ClassRoom pClassRoom = Joined();
            CMC.CMCMultimediaClient pDevice = Utils.m_pCMC;
            int iMic = 0;
            bool bProblem = false;
            Events.FileStartEventArgs pStarted = null;
            m_pManager.AudioOperations.Events.eventAudioLevelChanged += (mic, speaker) => iMic = mic;
            m_pManager.Interface.Events.eventConnectionProblem += () => bProblem = true;
            m_pManager.FileOperations.Events.eventFileStartSend += e => pStarted = e;
            m_pManager.ScreenOperations.Events.eventScreenTransferStart += (IUser user, ref ScreenTransfer.ScreenView view) => view = new ScreenTransfer.ScreenView();

            pDevice.m_eAudioLevel(3, 7);
            pDevice.m_eConnectionProblem();
            ScreenTransfer.ScreenView pView = null;
            pDevice.m_eScreenTransferStart(Converting.UserToCMCClient(m_pServer.User), ref pView);
            Assert.NotNull(pView);
            Stm.WaitUntil(() => iMic == 7 && bProblem);

            Transfer pTransfer = new Transfer { Classroom = pClassRoom, Destination = pClassRoom, Type = FileTransferType.Send, IP = "239.255.0.9" };
            pDevice.m_eFileUtilStartTransfer(pTransfer);
            Stm.WaitUntil(() => pStarted != null);
            pTransfer.End();
            StateList pFile = Requested(StateOperation.REMOVE);
            Assert.Equal(Names._File, pFile.Type);
            Assert.NotNull(pFile.GetState("239.255.0.9"));

            pDevice.m_eWhiteboardClosed(pClassRoom, pClassRoom);
            StateList pWhiteboard = Requested(StateOperation.REMOVE);
            Assert.Equal(Names._Whiteboard, pWhiteboard.Type);
            Assert.Equal(pClassRoom, pWhiteboard.GetStateListInterface(0).Type);

            CMCApplicationInfo pApplication = new CMCApplicationInfo { m_strApplicationName = "notepad", m_iPID = 42 };
            pDevice.m_eApplicationStarted(Converting.UserToCMCClient(m_pMe), pApplication);
            Assert.Equal("notepad", ((CMCApplicationInfo)Requested(StateOperation.INSERT).GetState(Names.Concat(Names.Workstation._Applications, "42")).Value).m_strApplicationName);
            pDevice.m_eApplicationClosed(Converting.UserToCMCClient(m_pMe), pApplication);
            Assert.NotNull(Requested(StateOperation.REMOVE).GetState(Names.Concat(Names.Workstation._Applications, "42")));
        }
    }
}
