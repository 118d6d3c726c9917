/*
 * Owns at most one Client and one Server and routes incoming packets to them by class. Raw packets
 * are scanned only for version errors. Decoded packets go to the Client for the CLIENT class and
 * to the Server for SERVER. GUI packets are turned into Utils.Events here. The Open methods create
 * each side once and reuse it; the Close methods dispose it and clear the field, and Dispose
 * closes both before removing the controller from Utils.
 */
using System;
using System.Diagnostics;
using STM;
using STM.Objects;
using STM.Enums;
using STM.Events;
using System.Timers;
using Roundabout;
using LoggerClient = Logger.LoggerClient;

namespace STM
{
    internal class Controller : IDisposable
    {
        private Server m_pServer;
        private Client m_pClient;

        #region construct
        public Controller()
        {
            Utils.AddResource(this);
        }
        #endregion
        
        #region methods
        /// <summary>
        /// Creating the client again only after CloseClient has nulled the field.
        /// </summary>
        public void OpenClient()
        {
            if (m_pClient == null)
            {
                m_pClient = new Client(this);
            }
        }//end method OpenClient
        public void OpenServer()
        {
            if (m_pServer == null)
            {
                m_pServer = new Server(this);
            }
        }//end method OpenServer
        /// <summary>
        /// The field is cleared even when it was already null, so calling this twice is harmless.
        /// </summary>
        public void CloseClient()
        {
            Client pClient = m_pClient;
            if (pClient != null)
            {
                pClient.Dispose();
            }
            m_pClient = null;
        }//end method CloseClient
        public void CloseServer()
        {
            Server pServer = m_pServer;
            if (pServer != null)
            {
                pServer.Dispose();
            }
            m_pServer = null;
        }//end method CloseServer
        /// <summary>
        /// Only raw packets of class 6 are examined; every path returns true.
        /// </summary>
        public Boolean ProcessPacket(RawPacketSTM a_pRawPacket)
        {
            if (a_pRawPacket.Class != 6)
                return true;
            return ProcessRawPacket(a_pRawPacket);
        }
        /// <summary>
        /// The field is copied to a local before the null check, and a missing client or server is
        /// only written to Trace.
        /// </summary>
        public void ProcessPacket(Packet a_pPacket)
        {
            switch (a_pPacket.Class)
            {
	            case PacketClass.CLIENT:
		        {
			        Client pClient = m_pClient;
			        if (pClient != null)
			        {
				        pClient.ProcessPacket(a_pPacket);
			        }
			        else
			        {
				        Trace.WriteLine("Client object is nullptr!");
			        }
			        break;
		        }
	            case PacketClass.SERVER:
		        {
			        Server pServer = m_pServer;
			        if (pServer != null)
			        {
				        pServer.ProcessPacket(a_pPacket);
			        }
			        else
			        {
				        Trace.WriteLine("Server object is nullptr!");
			        }
			        break;
		        }
	            case PacketClass.GUI:
		        {
			        ProcessGuiPacket(a_pPacket);
			        break;
		        }
                default:
			        break;
            }
           
        }

        /// <summary>
        /// Exposed as IServer; null until OpenServer runs and again after CloseServer.
        /// </summary>
        public IServer Server
        {
	        get
	        {
		        return m_pServer;
	        }
        }//end method getServer

        /// <summary>
        /// Exposed as IClient; null until OpenClient runs and again after CloseClient.
        /// </summary>
        public IClient Client
        {
	        get
	        {
		        return m_pClient;
	        }
        }//end method getClient
        #endregion

        /// <summary>
        /// Only OBJECT commands are handled. Index 0 is the target item and index 1 the serialized
        /// data. A packet from the state manager carries the original sender at index 2. A
        /// non-user, non-session target raises the classroom event, and a session target the
        /// session event. A user target raises the relay-user event when we are a RELAY_CLIENT,
        /// otherwise the user event.
        /// </summary>
        private void ProcessGuiPacket(Packet a_pPacket)
        {
            if (a_pPacket.Command == PacketCommand.OBJECT)
            {
                IUser pSender;
                if (a_pPacket.Sender.Type == UserType.STATE_MANAGER)
                {
                    pSender = a_pPacket[2] as IUser;
                }
                else
                {
                    pSender = a_pPacket.Sender;
                }
                IItem sTarget = a_pPacket[0] as IItem;
                Object pData = Misc.Deserialize(a_pPacket[1] as Byte[]);
                if (!Types.IsUser(sTarget))
                {
                    if (!Types.IsSession(sTarget))
                    {
                        Utils.Events.RaiseClassRoomObjectReceived(pSender, a_pPacket.FromClassRoom, pData);
                    }
                    else
                    {
                        Utils.Events.RaiseSessionObjectReceived(pSender, a_pPacket.FromClassRoom, sTarget as ISession, pData);
                    }
                }
                else
                {
                    if (Utils.Communication.Me.Type == UserType.RELAY_CLIENT)
                    {
                        Utils.Events.RaiseRelayUserObjectReceived(pSender, sTarget as IUser, a_pPacket.FromClassRoom, pData);
                    }
                    else
                    {
                        Utils.Events.RaiseUserObjectReceived(pSender, a_pPacket.FromClassRoom, pData);
                    }
                }
            }
        }

        #region private methods
        /// <summary>
        /// Every ERROR_VERSION entry sets VERSIONS_NOT_COMPATIBLE and raises the event, so two such
        /// entries raise it twice.
        /// </summary>
        private Boolean ProcessRawPacket(RawPacketSTM a_pRawPacket)
        {
            int lCount = a_pRawPacket.Count;
            for (int i = 0; i < lCount; ++i )
            {
                if (a_pRawPacket.GetAt(i).Type == (int)RawTypes.ERROR_VERSION)
                {
                    Utils.Communication.LoginStatus = LoginStatus.VERSIONS_NOT_COMPATIBLE;
                    Utils.Events.RaiseUncombatibleVersion();
                }
            }
            return true;
        }

        /// <summary>
        /// Disposes the client, then the server, then undoes the constructor's Utils.AddResource.
        /// </summary>
        private void Cleanup()
        {
            LoggerClient.Log.LogInformation("STM", new string[] { "LOG_EXIT" });
            this.CloseClient();
            this.CloseServer();
            Utils.RemoveResource(this);
        }
        #endregion

        protected virtual void Dispose(Boolean a_bDisposing)
        {
            if (a_bDisposing)
            {
                Cleanup();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

// namespace STM
