using System;
using System.Windows.Forms;
using CMCCommon;
using STM.Enums;
using STM.Objects;
using Xunit;

namespace STM.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void EveryInitializeOverloadStartsAndShutdownStopsAndDisconnects()
        {
            Func<StateManager, bool>[] overloads =
            {
                m => m.Initialize((Form)null),
                m => m.Initialize((Form)null, true),
                m => m.Initialize((Form)null, (CMCUtilityInfoBag)null),
                m => m.Initialize(null, new CMCUtilityInfoBag(), false),
                m => m.Initialize(new CMCUtilityInfoBag(), false),
            };
            foreach (Func<StateManager, bool> initialize in overloads)
            {
                string strCrossroad = Stm.NewCrossroad();
                StateManager pManager = new StateManager();
                Assert.True(initialize(pManager));
                Assert.NotNull(Utils.CMCInterface);
                Assert.True(pManager.Interface.Connect(UserType.Controller, strCrossroad, ""));
                using (Peer pPeer = new Peer(strCrossroad))
                {
                    Stm.WaitUntil(() => pManager.Interface.Connected);
                    Assert.True(pManager.Interface.Shutdown());
                    Assert.Null(Utils.CMCInterface);
                    CMCClientAddress pLeft;
                    Assert.True(pPeer.Left.TryTake(out pLeft, 5000));
                }
            }
        }

        [Fact]
        public void ControllerConnectsWithItsAddressAndVersionAndDisconnects()
        {
            string strCrossroad = Stm.NewCrossroad();
            StateManager pManager = Stm.Start(UserType.Controller, strCrossroad);
            try
            {
                IStateManager pStm = pManager.Interface;
                Stm.WaitUntil(() => pStm.Connected);
                IUser pMe = null;
                Assert.True(pStm.WhoAmI(ref pMe));
                Assert.Equal(UserType.Controller, pMe.Type);
                Assert.Equal(strCrossroad, pStm.CrossroadName);
                Assert.Equal(9, pStm.Version().Major);
                Assert.Equal(4, pStm.Version().Minor);
                Assert.True(Utils.Communication.IAmServer);

                Assert.True(pStm.Disconnect());
                Stm.WaitUntil(() => !pStm.Connected);
                Assert.False(pStm.WhoAmI(ref pMe));
                Assert.Null(pStm.CrossroadName);
            }
            finally
            {
                pManager.Interface.Shutdown();
            }
        }

        [Fact]
        public void ForceReconnectDropsAndRestoresTheConnectionUnderTheSameAddress()
        {
            string strCrossroad = Stm.NewCrossroad();
            StateManager pManager = Stm.Start(UserType.idStudent, strCrossroad);
            try
            {
                IStateManager pStm = pManager.Interface;
                Stm.WaitUntil(() => pStm.Connected);
                IUser pBefore = null;
                pStm.WhoAmI(ref pBefore);
                bool bDisconnected = false, bReconnected = false;
                pStm.Events.eventDisconnected += () => bDisconnected = true;
                pStm.Events.eventConnected += (me, again) => bReconnected = again;

                pStm.ForceReconnect();

                Stm.WaitUntil(() => bDisconnected && bReconnected);
                IUser pAfter = null;
                Assert.True(pStm.WhoAmI(ref pAfter));
                Assert.Equal(pBefore, pAfter);
            }
            finally
            {
                pManager.Interface.Shutdown();
            }
        }

        [Fact]
        public void ConnectWithoutAUserTypeIsRefused()
        {
            StateManager pManager = new StateManager();
            pManager.Initialize(null);
            try
            {
                Assert.False(pManager.Interface.Connect(UserType.None, Stm.NewCrossroad(), ""));
                Assert.False(pManager.Interface.Connected);
            }
            finally
            {
                pManager.Interface.Shutdown();
            }
        }
    }
}
