/*
 * Connects a lower-level communication object (Utils.m_pCMC) to the STM state layer. The
 * constructor starts a worker thread that waits on m_pDataReceived. The callbacks wired in
 * HookEvents decode incoming bytes into Packet or RawPacketSTM objects, set their sender and
 * append them to m_pDataList, then signal the thread. The thread drains that queue under
 * lock(m_pMainThread) and hands each item to the Controller. Connect, Login, Logout and the
 * connect/disconnect callbacks move Utils.Communication.LoginStatus between states. Shutdown sets
 * m_bQuit, which makes the public calls and many callbacks return early, and wakes the thread so
 * it can exit.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using STM.Objects;
using STM.Enums;

using RawPacket;

using NCommon;
using CMCCommon;
using CMC;



namespace STM
{
	/// <summary>
	/// STM interface
	/// </summary>
	internal class CMCInterface : ICMCInterface, IWhiteboardOwner, IDisposable
	{
		/// <summary>
		/// Utility descriptions given to the communication object. InitUtilities either replaces
		/// this bag or adds one default entry to it, and ReleaseUtilities releases and empties it
		/// during Shutdown.
		/// </summary>
		private CMCUtilityInfoBag m_pUtilities;		// utilities
		private string m_strAddress;			// address of the state manager
		private string m_strClassRoom;			// name of the classroom
		/// <summary>
		/// Starts as None and is set only by Connect. Controller takes the server path in Connect,
		/// Login and CMCConnected; SubController makes CMCConnected build a Relay for Me; every
		/// other type takes the client path.
		/// </summary>
		private Enums.UserType m_UserType;		// my usertype
		private string m_strDomainPostfix;		// domain postfix, for example .school.example

		/// <summary>
		/// The controller interface returned by CMCControllerInterface; disposed and set to null in
		/// Shutdown.
		/// </summary>
		private CMCController m_pCMCController;		// Cmc controller interface
		/// <summary>
		/// Owns the Server and Client sides. Queued packets are sent to its ProcessPacket, and
		/// Shutdown disposes it and sets it to null.
		/// </summary>
		private Controller m_pController;		// controller object

		/// <summary>
		/// Set to true only in Shutdown and never reset. The public calls and many callbacks check
		/// it so that no new work starts while closing, and the worker thread reads it after each
		/// wake-up to decide whether to leave its loop.
		/// </summary>
		private bool m_bQuit;				// true when we are closing
		private bool m_blConnect;

		/// <summary>
		/// FIFO queue holding Packet and RawPacketSTM objects. Producers append under
		/// lock(m_pMainThread), and MainThread removes items from the front under the same lock, so
		/// the list is never changed by two threads at once.
		/// </summary>
		private ArrayList m_pDataList;

		/// <summary>
		/// Besides running MainThread, this object is the monitor that serializes queue access,
		/// packet decoding, Login and Logout. Monitor locks are reentrant, so nested calls on one
		/// thread, such as CMCDataReceived calling ProcessObjectPacket, do not deadlock.
		/// </summary>
		private Thread m_pMainThread;			// Main thread
		/// <summary>
		/// Auto-reset event: each Set releases one WaitOne. Several Sets made before the thread
		/// wakes count as one, which is why MainThread drains the whole queue on every wake-up
		/// instead of taking one item.
		/// </summary>
		private AutoResetEvent m_pDataReceived;		// Received new data from connection

#region Constructor_and_destructor

		/// <summary>
		/// Constructor for CMC Interface
		/// </summary>
		public CMCInterface() 
		{
			// Registration paired with Utils.RemoveResource in Release.
			Utils.AddResource(this);

			Logger.LoggerClient.Log.LogInformation("STM", "LOG_INIT");

			m_pCMCController = new CMCController(this);
			m_pController = new Controller();
			m_UserType = Enums.UserType.None;

			m_pUtilities = new CMCUtilityInfoBag();

			// LoginStatusChanged acts only on Logged_Out and Timeout. It clears shared state and,
			// after a timeout, logs in again.
			Utils.Events.eventLoginStatusChanged += new Events.STMLoginStatusChanged(LoginStatusChanged);

		    m_bQuit = false;

			m_pDataList = new ArrayList();

			// Created non-signalled, so the worker blocks until the first queued packet or until
			// Shutdown.
			m_pDataReceived = new AutoResetEvent( false );

			// Start main event processing thread
			m_pMainThread = new Thread(new ThreadStart( MainThread ));
			m_pMainThread.Name = "STM Main";
			// The thread is running before HookEvents is called. It simply waits, because nothing
			// signals the event until a data callback or Shutdown does.
			m_pMainThread.Start();

			Logger.LoggerClient.Log.LogInformation("STM", "LOG_INIT_OK");
		}

		/// <summary>
		/// Reached only through Dispose(true). It stops all communication first and then undoes the
		/// AddResource registration made in the constructor.
		/// </summary>
		private void Release()
		{
			Shutdown();

			Utils.RemoveResource(this);
		}

		/// <summary>
		/// Getter for controller
		/// </summary>
		public ICMCController CMCControllerInterface 
		{
			get
			{
				return m_pCMCController;
			}
		}

		/// <summary>
		/// Getter for CMC object
		/// </summary>
		public IExternalAudioSource CMCObject
		{
			get
			{
				return Utils.m_pCMC;
			}
		}

#endregion

		/// <summary>
		/// Shutdown communication
		/// </summary>
		public void Shutdown()
		{
			// One try with an empty catch covers the whole teardown. An exception in any step
			// skips the steps after it, but the final log line still runs.
			try 
			{
				Logger.LoggerClient.Log.LogInformation("STM", "LOG_EXIT");

				// Both sides get OnLogout before anything is disconnected. The null checks allow
				// for a side that Connect never opened.
				if (m_pController != null) 
				{
					if( m_pController.Client != null )
					{
						m_pController.Client.OnLogout();
					}

					if( m_pController.Server != null )
					{
						m_pController.Server.OnLogout();
					}
				}


				// To completely close the main thread we must unhook events before we stop main thread!
				UnhookEvents();

				// The flag must be set before the Set below. Once woken, the thread reads it,
				// still processes whatever is queued in that pass, and then leaves its loop.
				m_bQuit = true;
				m_pDataReceived.Set();	// To quit the main thread

				// Disconnect
				Utils.m_pCMC.DisConnect();

				// Release CMC utilitie(s)
				ReleaseUtilities();

				// Release controller
				if (m_pCMCController != null)
				{
					// Disposed before being set to null, so a second Shutdown skips this block
					// instead of disposing twice.
					m_pCMCController.Dispose();
				}
				m_pCMCController = null;

				// Release controller
				if (m_pController != null)
				{
					m_pController.Dispose();
				}
				m_pController = null;

			}
			catch (Exception) 
			{
			}

			Logger.LoggerClient.Log.LogInformation("STM", "All communication stopped, STM is closed.");
		}
		/// <summary>
		/// Connect to the state maneger.Called by the application that created this control
		/// </summary>
		/// <param name="a_UserType"></param>
		/// <param name="a_strAddress">name or ip-address of the server</param>
		/// <param name="a_strDomainPostfix"></param>
		/// <param name="a_AddressType"></param>
		/// <returns>true if success</returns>
		public bool Connect( Enums.UserType a_UserType, 
							    string a_strAddress, 
								string a_strDomainPostfix, 
							    AddressType a_AddressType )
		{
			// Returns false after Shutdown, returns true without doing anything if already
			// connected, and rejects UserType.None.
			if (m_bQuit == true) 
			{
				return false;
			}

			if (Utils.Communication.Connected == true) 
			{
				return true;
			}

			if (a_UserType == Enums.UserType.None) 
			{
				// Illegal
				return false;
			}

			// Only one side stays open. Controller opens the server and closes the client; every
			// other user type opens the client and closes the server.
			if (a_UserType == Enums.UserType.Controller) 
			{
				// Create server
				m_pController.OpenServer();
				m_pController.CloseClient();
			}
			else 
			{
				// Create client
				m_pController.OpenClient();
				m_pController.CloseServer();
			}

			m_strAddress = a_strAddress;
			m_UserType = a_UserType;

			Logger.LoggerClient.Log.LogInformation("STM", "Connecting..." + a_UserType + a_strAddress);
			m_strDomainPostfix = a_strDomainPostfix;
			// True means the communication object's Connect returned 0.
			// Utils.Communication.Connected is set to true later, in the CMCConnected callback,
			// not here.
			return Utils.m_pCMC.Connect( a_strAddress, a_strDomainPostfix, a_AddressType ) == 0;
		}

		/// <summary>
		/// Returns false after Shutdown. Otherwise it always returns true, whatever Logout reports.
		/// </summary>
		public bool Disconnect()
		{
			if (m_bQuit == true) 
			{
				return false;
			}

			Logger.LoggerClient.Log.LogInformation("STM", "Disconnecting...");

			// Logout runs first because it does nothing once Utils.Communication.Connected is
			// false, and the disconnect callback clears that flag.
			Logout();

			Utils.m_pCMC.DisConnect();

			return true;
		}

		/// <summary>
		/// Needs an established connection. It acts only from Logged_Out; any other status,
		/// including a login already in progress, returns true at once. Exceptions are handled
		/// inside, and after the early checks it returns true even when the attempt failed.
		/// </summary>
		public bool Login()
		{
			if (m_bQuit == true) 
			{
				return false;
			}

			if (!Utils.Communication.Connected) 
			{
				return false;
			}

			// Held so that a login cannot run while the worker thread is processing packets or a
			// Logout is changing the status.
			lock (m_pMainThread) 
			{
				try 
				{
					if( Utils.Communication.LoginStatus != Enums.LoginStatus.Logged_Out )
					{
						return true;
					}

					Logger.LoggerClient.Log.LogInformation("STM", "Logging in...");

					if (m_UserType == Enums.UserType.Controller) 
					{
						// Controller path: no login request is sent; this instance announces
						// itself as state manager and waits in Logging_in.
						Utils.Communication.LoginStatus = Enums.LoginStatus.Logging_in;
						m_pController.Server.SendStateManagerInfo(true);
					}
					else 
					{
						// First try to login to the classroom!
						Utils.Communication.LoginStatus = Enums.LoginStatus.Login_to_Server;
						// Client path: if no state manager is known yet it only asks who the state
						// manager is, and the actual Login call is made only once
						// Utils.Communication.StateManager is set.
						if (Utils.Communication.StateManager == null) 
						{
							m_pController.Client.WhoisStateManager();
						}
						else 
						{
							m_pController.Client.Login(Utils.Communication.StateManager, m_UserType);
						}
					}
				}
                catch (Exception exception)
                {
                    try
                    {
                        Logger.LoggerClient.Log.LogInformation("STM", "Error during login" + exception.ToString());
                        // On failure the status is first marked Login_Failed and then Logout runs.
                        // Logout ends by setting Logged_Out, so a failed attempt leaves the status
                        // ready for another Login.
                        Utils.Communication.LoginStatus = Enums.LoginStatus.Login_Failed;
                        Logout();
                    }
                    catch (Exception)
                    {
                    }
                }
			}
			return true;
		}

		/// <summary>
		/// Returns false after Shutdown or when not connected, and true if already logged out.
		/// Every path that gets past these checks ends with LoginStatus set to Logged_Out,
		/// including the exception path.
		/// </summary>
		public bool Logout()
		{
			if( m_bQuit == true )
				return false;

			if( !Utils.Communication.Connected )
				return false;

			// Check if we already are in logged out state
			if( Utils.Communication.LoginStatus == Enums.LoginStatus.Logged_Out )
				return true;

			lock( m_pMainThread )
			{
				try
				{
					// We can't change the state if we are timeouted
					if( Utils.Communication.LoginStatus != Enums.LoginStatus.Timeout )
					{
						// The Timeout status is kept through the logout steps rather than replaced
						// by Logging_out; both paths reach Logged_Out below.
						Utils.Communication.LoginStatus = Enums.LoginStatus.Logging_out;
					}
					else
					{
						Logger.LoggerClient.Log.LogInformation("STM", "Login timeout!");
					}

					Logger.LoggerClient.Log.LogInformation("STM", "Logging out...");

					// Only the server side sends a logout. A client just changes its local status.
					if(  Utils.Communication.IAmServer == true &&
						 m_pController.Server != null )
					{
						m_pController.Server.Logout();
					}

					Logger.LoggerClient.Log.LogInformation("STM", "Logged out!");
					Utils.Communication.LoginStatus = Enums.LoginStatus.Logged_Out;
				}
				catch( Exception e )
				{
					Logger.LoggerClient.Log.LogInformation("STM", "Error during logout" + e.ToString());
					Utils.Communication.LoginStatus = Enums.LoginStatus.Logged_Out;
				}
			}

			return true;
		}

		/// <summary>
		/// Hook events to CMCM
		/// </summary>
		/// <returns>true if success</returns>
		public bool HookEvents() 
		{
			// Listener for the events
			Logger.LoggerClient.Log.LogInformation("STM", "Hooking events...");
			// Some event handling...
			Utils.m_pCMC.m_eConnected					= new CMC.CMCConnected( CMCConnected );
			// Each handler is assigned with =, not +=, so calling HookEvents again replaces the
			// delegates instead of registering duplicates.
			Utils.m_pCMC.m_eDisConnected				= new CMCOnDisConnected( CMCDisconnected );
			Utils.m_pCMC.m_eConnectionProblem			= new CMC.CMCOnConnectionProblem( CMCOnConnectionProblem );
			Utils.m_pCMC.m_eConnectionStatusChanged		= new CMC.CMCConnectionStatusChanged( CMCConnectionStatusChanged );
			Utils.m_pCMC.m_eDataReceived				= new CMCOnDataReceived( CMCDataReceived );
			Utils.m_pCMC.m_eError						= new CMCOnError( CMCError );
			Utils.m_pCMC.m_eSendObject					= new CMCOnSendObject( CMCSendObject );
			Utils.m_pCMC.m_eMemberChanged				= new CMCOnMembersChanged( CMCMemberChanged );

			Utils.m_pCMC.m_eAudioLevel					= new CMCOnAudioLevel( CMCAudioLevelChanged );

			Utils.m_pCMC.m_eScreenTransferStop			= new CMCOnScreenTransferStop( CMCScreenTransferStop );
			Utils.m_pCMC.m_eScreenTransferStart			= new CMCOnScreenTransferStart( CMCScreenTransferStart );
			Utils.m_pCMC.m_eThumbnailReceive			= new CMCOnThumbnailReceiveStart ( CMCThumbnailReceiveStart );
			Utils.m_pCMC.m_eThumbnailStop				= new CMCOnThumbnailReceiveStop( CMCThumbnailReceiveStop );
			Utils.m_pCMC.m_eThumbnailReceived			= new CMCOnThumbnailReceived ( CMCThumbnailReceived );
			Utils.m_pCMC.m_eSnapsReceived				= new CMCOnSnapsReceived ( CMCSnapsReceived );

			Utils.m_pCMC.m_eScreenRecordingStarted		= new CMCOnScreenRecordingStarted ( CMCScreenRecordStart );
			Utils.m_pCMC.m_eScreenRecordingEnded		= new CMCOnScreenRecordingEnded ( CMCScreenRecordStop);
					
			Utils.m_pCMC.m_ePlayerAnnotationCallback    = new CMCOnPlayerAnnotationCallback( CMCPlayerAnnotationCallback );
			Utils.m_pCMC.m_ePlayerEventCallback			= new CMCOnPlayerEventCallback( CMCPlayerEventCallback );	
			Utils.m_pCMC.m_ePlayerTimelineInfo			= new CMCOnPlayerTimelineInfo( CMCPlayerTimelineInfo );	

			Utils.m_pCMC.m_eMixerVolumeChanged			= new CMCOnMixerVolumeChanged( CMCMixerVolumeChanged );
			Utils.m_pCMC.m_eMixerSidetoneChanged		= new CMCOnMixerSidetoneChanged(CMCMixerSidetoneChanged);

			Utils.m_pCMC.m_eMixerAudioDeviceEventOccured = new CMCOnMixerAudioDeviceEventOccured(CMCMixerAudioDeviceEventOccured);

			Utils.m_pCMC.m_eFileUtilFolderShare			= new CMC.CMCOnFileUtilFolderShare( CMCFileUtilFolderShare );
			Utils.m_pCMC.m_eFileUtilFileListReceived	= new CMC.CMCOnFileUtilFileListReceived( CMCFileUtilFileListReceived );
			Utils.m_pCMC.m_eFileUtilShareListReceived	= new CMC.CMCOnFileUtilShareListReceived( CMCFileUtilShareListReceived );
			Utils.m_pCMC.m_eFileUtilStartTransfer		= new CMC.CMCOnFileUtilStartTransfer( CMCFileUtilStartTransfer );
			Utils.m_pCMC.m_eFileUtilFolderUpdated		= new CMC.CMCOnFileUtilFolderUpdated( CMCFileUtilFolderUpdated );

			Utils.m_pCMC.m_eApplicationBlocked			= new CMC.CMCOnApplicationBlocked( CMCApplicationBlocked );
			Utils.m_pCMC.m_eApplicationStarted			= new CMC.CMCOnApplicationStarted( CMCApplicationStarted );
			Utils.m_pCMC.m_eApplicationClosed			= new CMC.CMCOnApplicationClosed( CMCApplicationClosed );
			Utils.m_pCMC.m_eDocumentClosed				= new CMC.CMCOnDocumentClosed( CMCDocumentClosed );
			Utils.m_pCMC.m_eMarkerClosed				= new CMC.CMCOnMarkerClosed( CMCMarkerClosed );
			Utils.m_pCMC.m_eWhiteboardClosed			= new CMC.CMCOnWhiteboardClosed(CMCWhiteboardClosed);
			Utils.m_pCMC.m_eLicenseEvent				= new LicenseEventHandler( CMCLicenseEvent );
			Utils.m_pCMC.m_eApplicationListArrived		= new CMCOnApplicationListArrived( CMCApplicationListArrived );
			Utils.m_pCMC.m_eLockWindowCreating			= new CMCOnLockWindowCreating( CMCLockWindowCreating );

			Utils.m_pCMC.m_eUpdateTransferStarted		= new DelegateUpdateFileTransferStarted( CMCUpdateTransferStarted );
			Utils.m_pCMC.m_eUpdateTransferFinished		= new DelegateUpdateFileTransferFinished( CMCUpdateTransferFinished );
			Utils.m_pCMC.m_eUpdateTransferError			= new DelegateUpdateFileTransferError( CMCUpdateTransferError );

			Utils.m_pCMC.m_eKeyboardDriverError			= new DelegateKeyboardBlockerDriverError( CMCKeyboardDriverError );

			return true;
		}

		/// <summary>
		/// With a null bag, one default CMCUtilityInfo(0) is added to the bag already held. With a
		/// non-null bag, that bag replaces the held one. Either way the resulting bag is passed to
		/// the communication object together with the form.
		/// </summary>
		public void InitUtilities( Form a_Form, CMCUtilityInfoBag a_pUtilities )
		{
			if (a_pUtilities == null) 
			{
				CMCUtilityInfo	pUtilityInfo = new CMCUtilityInfo(0);
				m_pUtilities.CMMAdd( pUtilityInfo );
			}
			else 
			{
				m_pUtilities = a_pUtilities;
			}
			Utils.m_pCMC.InitUtility( a_Form, m_pUtilities );
		}

		public void ResetUtilities( CMCUtilityInfoBag a_pUtilities )
		{
			Logger.LoggerClient.Log.LogInformation("STM", "Reseting CMC utilitie");
			// The argument goes straight to the communication object. m_pUtilities is not
			// replaced, so ReleaseUtilities later releases the bag from InitUtilities, not this
			// one.
			Utils.m_pCMC.ResetUtility( a_pUtilities );
		}

		#region CMCInterface

		/// <summary>
		/// Sends data to users
		/// </summary>
		/// <param name="a_pClassRoom">Classroom where SM is located or the name of it</param>
		/// <param name="a_pTo">Receiver of the message. Could be an Item or a string</param>
		/// <param name="a_pData">Data to send</param>
		/// <param name="a_PacketClass">Class of social packet, to speed up between module operations</param>
		/// <returns>zero on success</returns>
		public virtual int SendData( Object a_pClassRoom, Object a_pTo, Object a_pData, Enums.PacketClass a_PacketClass ) 
		{
			return 0;
		}

		/// <summary>
		/// The classroom and the receiver may each be given as an object or as a string. A value
		/// that is not the expected interface is cast to string and resolved with
		/// Types.ItemFromString, so a value that is neither throws InvalidCastException. A null
		/// stays null. The method returns 0 whatever the send does.
		/// </summary>
		public virtual int SendData( Object a_pClassRoom, Object a_pTo, Object a_pData, string a_strPacketClass ) 
		{
			IClassRoom	pClassRoom = null;
			IItem		pTo = null;

			if( a_pClassRoom != null )
			{
				pClassRoom = a_pClassRoom as IClassRoom;

				if( pClassRoom == null )
				{
					pClassRoom = Types.ItemFromString( (string) a_pClassRoom ) as IClassRoom;
				}
			}

			if( a_pTo != null )
			{
				pTo = a_pTo as IItem;

				if( pTo == null )
				{
					pTo = Types.ItemFromString( (string) a_pTo );
				}
			}

			StateManager.CommonOperationsX.SendObject( pClassRoom, pTo, a_pData, a_strPacketClass );

			return 0;
		}

		/// <summary>
		/// Session or STM session has closed
		/// </summary>
		/// <param name="a_pClassRoom"></param>
		/// <param name="a_pSession"></param>
		/// <returns></returns>
		public virtual int OnClosed( Object a_pClassRoom, Object a_pSession ) 
		{
			return 0;
		}
		#endregion	// CMCInterface

		#region Process events

		/// <summary>
		/// Main thread that process data packages received
		/// </summary>
		private void MainThread() 
		{
			// Worker loop: wake on the event, take the lock, drain the queue, repeat. A Shutdown
			// signal ends the loop only after the pass in which m_bQuit is seen.
			Object pData;
			bool bQuit = false;

			int nCount;
			int i;
			Packet pPacket = null;
			RawPacketSTM raw = null;
			PerformanceTimer pTimer = null;

			Logger.LoggerClient.Log.LogInformation("STM", "Main thread started");

			while( !bQuit )
			{
				m_pDataReceived.WaitOne();

				lock( m_pMainThread )
				{
					try
					{
						// End?
						if( m_bQuit == true )
						{
							// The loop does not exit at once; packets already queued are still
							// processed in this pass.
							bQuit = true;
						}

						// Producers append only while holding the same lock, so the list cannot
						// grow during the loop and this count covers every queued item.
						nCount = m_pDataList.Count;
						// Process all new messages
						for( i = 0; i < nCount; i++ )
						{
							// Get next packet
							pData = m_pDataList[0];
							// Items are taken from index 0, so packets are handled in arrival
							// order.
							m_pDataList.RemoveAt(0);

							// Start performance measurement
							pTimer = PerformanceTimer.StartProcessPacket();

							// The inner try isolates each item: one failing packet is logged and
							// the loop goes on with the next one.
							try 
							{
								// Find packet type
								if ( pData.GetType().Equals(typeof(Packet))) 
								{
									pPacket = pData as Packet;
									ProcessData( pPacket );
								}
								else if ( pData.GetType().Equals(typeof(RawPacketSTM)) ) 
								{
									raw = pData as RawPacketSTM;
									// Raw packets go straight to the controller, without the
									// login-status check that ProcessData applies to object
									// packets.
									m_pController.ProcessPacket( raw );
								}
							}
							catch( Exception exception )
							{
								Logger.LoggerClient.Log.LogError("STM", string.Format("Error in main thread (ProcessData): {0}", exception));
							}
							// End performance measurement
							PerformanceTimer.StopProcessPacket(this, pTimer, pPacket);
						} // Next packet
					}
					catch( Exception e )
					{
						Logger.LoggerClient.Log.LogError("STM", string.Format("Error in main thread: {0}", e));
					}
				}
			}
			Logger.LoggerClient.Log.LogInformation("STM", "Main thread closed");
		}

		/// <summary>
		/// Unhook events from CMCM
		/// </summary>
		/// <returns>true if success</returns>
		bool UnhookEvents() 
		{
			Logger.LoggerClient.Log.LogInformation("STM", "Unhooking events...");
			return true;
		}

		/// <summary>
		/// Releases m_pUtilities through the communication object and then empties its list, so the
		/// same entries are not released twice.
		/// </summary>
		void ReleaseUtilities() 
		{
			Logger.LoggerClient.Log.LogInformation("STM", "Releasing CMC utilitie");
			Utils.m_pCMC.ReleaseUtility( m_pUtilities );
			m_pUtilities.m_ListOfUtilInfos.Clear();
		}

		/// <summary>
		/// Process incoming packet
		/// </summary>
		/// <param name="a_pPacket"></param>
		void ProcessData(Packet a_pPacket) 
		{
			// Process packet
			if( Utils.Communication.LoginStatus != Enums.LoginStatus.Logged_Out )
			{
				// Object packets are dropped while logged out and are processed in every other
				// login state.
				m_pController.ProcessPacket( a_pPacket );
			}
		}

		/// <summary>
		/// Object has been received, process object packet
		/// </summary>
		/// <param name="a_cmcFromAddress"></param>
		/// <param name="a_Data"></param>
		void ProcessObjectPacket( CMCClientAddress a_cmcFromAddress, byte[] a_Data )
		{
			Packet		pPacket = null;

			PerformanceTimer pTimer = null;

			User	pRelayUser;
			User	pClientUser;
			User pUser;
			try 
			{
				lock( m_pMainThread ) 
				{
					// Start performance measurement			
					pTimer = null;
					// Timing and tracing apply only to buffers over 100000 bytes. For example, a
					// 150000-byte buffer is traced as 146KB, since 150000 / 1024 is 146 in integer
					// division.
					if( a_Data.Length > 100000 ) 
					{
						pTimer = new PerformanceTimer();
						pTimer.Start();
					}

					try 
					{
						// Initialize packet from buffer
						pPacket = Packet.GetDeserializedPacket( a_Data );

						if( a_Data.Length > 100000 ) 
						{
							// Stop performance measurement
							pTimer.Stop();

							Trace.WriteLine(string.Format("Packet: {0}", pPacket));
							Trace.WriteLine(string.Format("Packet {0}KB deserialized in {1} m", a_Data.Length / 1024, pTimer.Duration(TimeFormat.ms)));
						}
					}
					catch( Exception ) 
					{
						Logger.LoggerClient.Log.LogError("STM", string.Format("Uncombatible data from client {0}", a_cmcFromAddress.ToString()));
						// Only the server tells the sender about a packet it cannot decode, by
						// sending an ERROR_VERSION raw message to that user. A client just logs it
						// and drops the packet.
						if( Utils.Communication.IAmServer == true ) 
						{ 
							// Send info to the sender
							pUser = Converting.CMCClientToUser(a_cmcFromAddress);
							SendRawMessage( pUser, RawTypes.ERROR_VERSION, null, false );
						}

						return;
					}

					#region Set sender of the packet
					// Packet relayed
					if( pPacket.FromRelayUser != null ) 
					{
						// For a relayed packet, the relay user recorded inside the packet becomes
						// the sender instead of the network address it arrived from.
						pRelayUser = pPacket.FromRelayUser;

						// Always the relayuser is the proper user
						pPacket.Sender = pRelayUser;
					}
					else 
					{
						// Normal packet
						pClientUser = Converting.CMCClientToUser( a_cmcFromAddress );

						pPacket.Sender = pClientUser;
					}

					if (Utils.Database == null) 
					{
						return;
					}

					// The sender is replaced with the database's own user object when one exists.
					// Otherwise it is replaced with the state manager object when the two are
					// equal, so later handlers see one shared instance.
					pUser = Utils.Database.GetUser(pPacket.Sender);

					if (pUser != null) 
					{
						pPacket.Sender = pUser;
					}
					else if (Utils.Communication.StateManager != null &&
						     pPacket.Sender.Equals(Utils.Communication.StateManager)) 
					{
						pPacket.Sender = Utils.Communication.StateManager;
					}

					// Check the sender
					if( pPacket.Sender == null )
					{
						Logger.LoggerClient.Log.LogError("STM", "Can't find sender object");
						return;
					}
					#endregion

					// discard packets sent by self
					if( pPacket.Sender.Equals(Utils.Communication.Me) &&
						pPacket.Class != Enums.PacketClass.GUI )
					{
						return;
					}

					// Process packet
					m_pDataList.Add( pPacket );
					// Inform main thread
					m_pDataReceived.Set();		
				}
			}
			catch( Exception exception )
			{
				Logger.LoggerClient.Log.LogError("STM", exception.ToString());
			}
		}

		/// <summary>
		/// Process raw message
		/// </summary>
		/// <param name="a_cmcFromAddress"></param>
		/// <param name="a_Data"></param>
		void ProcessRawPacket( CMCClientAddress a_cmcFromAddress, byte[] a_Data )
		{
			User		pUser;
			RawPacketSTM	pPacketRaw = null;

			try 
			{
				lock( m_pMainThread )
				{
					// Initialize packet from buffer
					try 
					{
						// A buffer that cannot be parsed is logged and dropped; the sender is not
						// told, unlike with object packets.
						pPacketRaw = new RawPacketSTM( a_Data );
					}
					catch( Exception exception ) 
					{
						Logger.LoggerClient.Log.LogError("STM", exception.ToString());
						return;
					}

					if( pPacketRaw != null ) 
					{
						// Set user properties
						pUser = Converting.CMCClientToUser( a_cmcFromAddress );

						pPacketRaw.Sender = pUser;
						// discard messages sent by self
						if( pPacketRaw.Sender != null &&
							pPacketRaw.Sender.Equals(Utils.Communication.Me) )
							return;

						// Process packet
						m_pDataList.Add( pPacketRaw );

						// Inform main thread
						m_pDataReceived.Set();		
					}
				}
			}
			catch( Exception exception )
			{
				Logger.LoggerClient.Log.LogError("STM", exception.ToString());
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Both handled states first clear the user database, call OnLogout on whichever sides
		/// exist and forget the state manager. Timeout then starts a new Login; any other status is
		/// ignored.
		/// </summary>
		void LoginStatusChanged( Enums.LoginStatus a_Status )
		{
			switch( a_Status )
			{
				case Enums.LoginStatus.Logged_Out:
					Utils.Database.Clear();
					if( m_pController.Server != null )										
					{
						m_pController.Server.OnLogout();
					}
					if( m_pController.Client != null )										
					{
						m_pController.Client.OnLogout();
					}

					Utils.Communication.StateManager = null;
					break;
				case Enums.LoginStatus.Timeout:
					Logger.LoggerClient.Log.LogInformation("STM", "Login timeout! Clearing database and buffers.");
					Utils.Database.Clear();
					if( m_pController.Server != null )										
					{
						m_pController.Server.OnLogout();
					}
					if( m_pController.Client != null )										
					{
						m_pController.Client.OnLogout();
					}

					Utils.Communication.StateManager = null;

					// Relogin
					Logger.LoggerClient.Log.LogInformation("STM", "Relogging...");
					Login();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Sends a raw message to a user
		/// </summary>
		/// <param name="a_pUser"></param>
		/// <param name="a_eType"></param>
		/// <param name="a_strArgument"></param>
		/// <param name="a_BufferMessage"></param>
		/// <returns></returns>
		bool SendRawMessage( IUser a_pUser, RawTypes a_eType, string a_strArgument, bool a_BufferMessage )
		{
			RawPacketSTM		pPacket = new RawPacketSTM(6);

			pPacket.Add( new Property( (int) a_eType, a_strArgument ) );

			return Utils.Communication.SendToUser( a_pUser, pPacket );
		}

		/// <summary>
		/// Error occured
		/// </summary>
		/// <returns></returns>
		int CMCError() 
		{
			return 0;
		}

		// Member left/join session
		int CMCMemberChanged(CMCClientAddress a_Client, bool a_Left) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			User	pClientUser = Converting.CMCClientToUser(a_Client);

			if (a_Left == true) 
			{
				// A member left
				if (Utils.Communication.IAmServer) 
				{
					m_pController.Server.FreeLicense(pClientUser);
					
					Utils.Database.RemoveUser( pClientUser );
				}
				else 
				{
					// check if state manager left
					if (Utils.Communication.StateManager != null &&
						Utils.Communication.StateManager.Equals(pClientUser)) 
					{
						Utils.Communication.LoginStatus = Enums.LoginStatus.Login_to_Server;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Connected to the network
		/// </summary>
		/// <returns></returns>
		int CMCConnected(bool bReconnected)
		{
			if( m_bQuit == true )
			{
				return 0;
			}

			MyCMCClientAddress	pMyAddress = null;
			Utils.m_pCMC.WhoAmI( ref pMyAddress );

			User	pMe = Converting.CMCClientToUser( pMyAddress );
			if( m_UserType == Enums.UserType.SubController ) 
			{
				pMe = new Relay( pMe.Domain, pMe.WsId );
			}
			pMe.Type = m_UserType;

			Utils.Communication.Me = pMe;

			// Update phone system enabled information
			int iPSEnabled = ( pMyAddress.m_bPhoneSystemEnabled == true ) ? 1 : 0;
			CMCPropertyChanged( Names.STM._PhoneSystem, iPSEnabled, false, false );

			// A fresh connection resets the state manager, the database and the login status
			// before announcing itself. A reconnection keeps all of that and only raises Connected
			// with true.
			if( bReconnected == false )
			{
				Utils.Communication.StateManager = null;
				Utils.Database.Clear();

				// Check is we need to set Logged Out phase to StateManager
				if( Utils.Communication.LoginStatus != Enums.LoginStatus.Logged_Out )
					Utils.Communication.LoginStatus = Enums.LoginStatus.Logged_Out;

				// Check connection state
				if( Utils.Communication.Connected == true )
					Utils.Events.RaiseConnectionTimeout();

				Utils.Communication.Connected = true;
				Logger.LoggerClient.Log.LogInformation("STM", "Connected!" + Utils.Communication.Me);

				Utils.Events.RaiseConnected( Utils.Communication.Me, false );

				// Controllers announce themselves as state manager at once, and other user types
				// start a login. This is the step that logs in automatically after Connect
				// succeeds.
				if( m_UserType == Enums.UserType.Controller ) 
				{
					// I am the controller, just send my information to all
					Utils.Communication.LoginStatus = Enums.LoginStatus.Logging_in;
					m_pController.Server.SendStateManagerInfo(true);
				}
				else 
				{
					// I am client, I may be able to login to session
					Login();
				}
			}
			else 
			{
				Utils.Events.RaiseConnected( Utils.Communication.Me, true );
			}

			return 0;
		}

		/// <summary>
		/// Disconnected from the network
		/// </summary>
		/// <returns></returns>
		int CMCDisconnected( bool a_blReconnecting)
		{
			if (m_bQuit == true) 
			{
				// Ignore
				return 0;
			}

			if ( a_blReconnecting == false ) 
			{
				Logger.LoggerClient.Log.LogInformation("STM", "Disconnected!");
			}
			else 
			{
				Logger.LoggerClient.Log.LogInformation("STM", "Disconnected! CMC is trying to reconnect");
			}

			m_strAddress = null;	// we're not connected to anyone anymore
			Utils.Communication.LoginStatus = Enums.LoginStatus.Logged_Out;
			if (m_pController != null && m_pController.Server != null) 
			{
				m_pController.Server.FreeAllLicenses();
			}
			Utils.Database.Clear();
			Utils.Communication.Connected = false;
			Utils.Communication.Me = null;
			Utils.Communication.StateManager = null;

			Utils.Events.RaiseDisconnected();

			return 0;
		}

		int CMCOnConnectionProblem() 
		{
			Logger.LoggerClient.Log.LogInformation("STM", "Connection problem!");
			Utils.Events.RaiseConnectionProblem();
			return 0;
		}

		int CMCConnectionStatusChanged( ConnectionEventArgs a_pArgs) 
		{
			return 0;
		}

		/// <summary>
		/// Data received from connection. This could be time consuming
		/// operation so avoid this calling as much as possible.
		/// </summary>
		/// <param name="a_cmcFromAddress"></param>
		/// <param name="a_Data"></param>
		private int CMCDataReceived(CMCClientAddress a_cmcFromAddress, byte[] a_Data) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			// Two states, packet or raw message
			try 
			{
				// The lock is taken here and taken again, reentrantly, inside both process
				// methods, so decoding and queuing happen as one step relative to the worker.
				lock( m_pMainThread ) 
				{
					// Check type of message
					int nType = Packet.GetPacketType( a_Data );

					switch( nType ) 
					{
						case 3:
							ProcessObjectPacket( a_cmcFromAddress, a_Data );
							break;
						case 4:
							ProcessRawPacket( a_cmcFromAddress, a_Data );
							break;
						default:
							if( Utils.Communication.IAmServer == true )
							{
								User pUser = Converting.CMCClientToUser(a_cmcFromAddress);
								SendRawMessage( pUser, RawTypes.ERROR_VERSION, null, false );
							}
							break;
					}
				}
			}
			catch (Exception error ) 
			{
				Logger.LoggerClient.Log.LogError("STM", error.ToString());
			}

			return 0;
		}

		/// <summary>
		/// Forwards to the string-class SendData overload, so classroom and receiver may be objects
		/// or strings.
		/// </summary>
		int CMCSendObject(Object a_pClassRoom, Object a_pSession, Object a_pData, string a_strId) 
		{
			SendData(a_pClassRoom, a_pSession, a_pData, a_strId);
			return 0;
		}

		/// <summary>
		/// Sets a_Count to -1 when the item is not found, to the user-list count when the item owns
		/// a user list, and to 1 otherwise; the return value is always 0. A classroom with 12 users
		/// gives 12, and a single user gives 1.
		/// </summary>
		int CMCGetClientCount( Object a_pClassRoom, Object a_pDestination, ref int a_Count ) 
		{
			a_Count = -1;

			IItem		pItem = Utils.Database.GetItem( a_pClassRoom as IClassRoom, a_pDestination as IItem );

			if( pItem == null )
			{
				return 0;
			}


			IUserListOwner pUserList = pItem as IUserListOwner;
			if( pUserList != null ) 
			{
				a_Count = pUserList.UserListInterface.Count;
			}
			else 
			{
				// Its user
				a_Count = 1;
			}
			return 0;
		}

		int CMCAudioLevelChanged( int a_iSpeakerLevel, int a_iMicLevel ) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			// Raise the event
			Utils.Events.RaiseAudioLevelChanged( a_iMicLevel, a_iSpeakerLevel );

			return 0;
		}

		int CMCScreenTransferStart(CMCClientAddress a_Client, ref ScreenTransfer.ScreenView a_View ) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			User pClientUser = null;
			// A null client is passed on as a null user rather than converted.
			if (a_Client != null) 
				pClientUser = Converting.CMCClientToUser( a_Client );


			// Raise the event
			Utils.Events.RaiseScreenTransferStart( pClientUser, ref a_View );

			return 0;
		}

		int CMCScreenTransferStop(CMCClientAddress a_Client) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			User		pClientUser = Converting.CMCClientToUser(a_Client);

			// Raise the event
			Utils.Events.RaiseScreenTransferStop( pClientUser );

			return 0;
		}

		int CMCThumbnailReceiveStart(CMCClientAddress a_Client, ref int ar_rhvndWindow) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			User		pClientUser = Converting.CMCClientToUser(a_Client);

			// Raise the event
			Utils.Events.RaiseThumbnailReceiveStart( pClientUser, ref ar_rhvndWindow );
			
			return 0;
		}

		int CMCThumbnailReceiveStop(CMCClientAddress a_Client) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			User		pClientUser = Converting.CMCClientToUser( a_Client );

			// Raise the event
			Utils.Events.RaiseThumbnailReceiveStop( pClientUser );

			return 0;
		}

		int CMCThumbnailReceived(Object a_Classroom, Object a_Sender, Bitmap a_Bitmap) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			IClassRoom	pClassroom = a_Classroom as IClassRoom;
			IUser		pUser = a_Sender as IUser;

			// Raise thumbnail events
			Utils.Events.RaiseThumbnailReceived( pClassroom, pUser, a_Bitmap );

			return 0;
		}

		int CMCSnapsReceived(Object a_Classroom, Object a_Sender, Bitmap a_Bitmap) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			IClassRoom	pClassroom = a_Classroom as IClassRoom;
			IUser		pUser = a_Sender as IUser;

			// Raise snapshot events
			Utils.Events.RaiseSnapshotReceived( pClassroom, pUser, a_Bitmap );

			return 0;
		}

		// Record events
		int CMCScreenRecordStart(string filename) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			// Raise the event
			Utils.Events.RaiseScreenRecordStart( filename );
			
			return 0;
		}
		
		int CMCScreenRecordStop(string filename) 
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			// Raise the event
			Utils.Events.RaiseScreenRecordStop( filename );
			
			return 0;
		}
		// Record events end
		
		// Player events
		int CMCPlayerAnnotationCallback(TAnnotationCallType a_Type, IPlayerAnnotation a_Annotation)
		{
			if (m_bQuit == true) 
			{
				return 0;
			}
			
			Utils.Events.RaisePlayerAnnotationCallback( a_Type, a_Annotation );			
			
			return 0;
		}
	
		int CMCPlayerEventCallback(TEventCallback a_PlayerEvent)
		{
			if (m_bQuit == true) 
			{
				return 0;
			}

			Utils.Events.RaisePlayerEventCallback( a_PlayerEvent );
			
			return 0;
		}

		void CMCPlayerTimelineInfo( TimelineInfo info )
		{
			if( m_bQuit == false )
			{
				Utils.Events.RaisePlayerTimelineInfo( info );
			}
		}
		// Player events end

		// Volume events
		int CMCMixerVolumeChanged( Object sender, Object args ) 
		{
			if( m_bQuit == true ) 
			{
				return 0;
			}
			Utils.Events.RaiseMixerVolumeChanged(sender, args);
			return 0;
		}

		int CMCMixerSidetoneChanged( Object sender, Object args ) 
		{
			if( m_bQuit == true ) 
			{
				return 0;
			}
			Utils.Events.RaiseMixerSidetoneChanged(sender, args);
			return 0;
		}
		// Volume events

		// Audio device events
		int CMCMixerAudioDeviceEventOccured( Object sender, Object args )
		{
			if( m_bQuit == true ) 
			{
				return 0;
			}
			Utils.Events.RaiseMixerAudioDeviceEventOccured(sender, args);
			return 0;
		}

		/// <summary>
		/// The classroom comes from Database.UtilityProcessingData, not from the callback. The
		/// first special-cased name is ignored, and the second closes the master browser for that
		/// classroom and user. Every other application has its applications entry, keyed by PID,
		/// removed from the user property bag.
		/// </summary>
		int CMCApplicationClosed( CMCClientAddress a_Client, CMCApplicationInfo a_ApplicationInfo ) 
		{
			if( m_bQuit == true ) 
			{
				return 0;
			}

			IClassRoom	pClassroom = Database.UtilityProcessingData.m_pClassRoom;
			IUser		pUser = Converting.CMCClientToUser( a_Client );

			// Check what was closed
			if( a_ApplicationInfo.m_strApplicationName.Equals( "IExplore.exe" ) ) 
			{
				// Browser BHO closed
			}
					// Check if it is TeacherBrowser
			else if (a_ApplicationInfo.m_strApplicationName.Equals("TeacherBrowser.exe")) 
			{
				
				StateManager.BrowserOperationsX.CloseMasterBrowser(pClassroom, null, pUser);
			}
			else 
			{
				// Check the handle List
				CMCPropertyChanged( Names.Concat( Names.Workstation._Applications, Convert.ToString( a_ApplicationInfo.m_iPID ) ), a_ApplicationInfo, false, true );
			}

			return 0;
		}

		int CMCApplicationStarted(CMCClientAddress a_Client, CMCApplicationInfo a_ApplicationInfo)
		{
			// A PID of 0 is resolved by looking up running processes with the same file name,
			// without extension, and taking the first whose main window handle equals the reported
			// handle. If none matches, the PID stays 0 and the entry is keyed "0". The handle
			// string is parsed with int.Parse, which throws on non-numeric text. m_bQuit is not
			// checked here, but CMCPropertyChanged checks it before storing anything.
			if (a_ApplicationInfo.m_iPID == 0)
			{
				Process[] aProcess = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(a_ApplicationInfo.m_strApplicationName));                
				for (int i = 0; i < aProcess.Length; i++)
				{
				    if ((int)aProcess[i].MainWindowHandle == int.Parse(a_ApplicationInfo.m_strWindowHandle))
					{
						a_ApplicationInfo.m_iPID = aProcess[i].Id;
						break;
					}
                }
			}

			CMCPropertyChanged(Names.Concat(Names.Workstation._Applications, Convert.ToString(a_ApplicationInfo.m_iPID)), a_ApplicationInfo, false, false);
            
            return 0;
		}

		int CMCDocumentClosed( CMCClientAddress a_Client, string a_DocumentName ) 
		{
			if( m_bQuit == true ) 
			{
				return 0;
			}

			// Check the handle List
			CMCPropertyChanged( Names.Concat( Names.Workstation._Documents, a_DocumentName ), null, false, true );

			return 0;
		}

		int CMCApplicationBlocked( string a_AppName ) 
		{
			if( m_bQuit == true ) 
			{
				return 0;
			}

			Utils.Events.RaiseApplicationBlocked( a_AppName );

			return 0;
		}

		int CMCFileUtilFolderShare( CMC.FileUtility.IShareItem a_Share, bool a_Removed ) { return 0; }
		int CMCFileUtilFileListReceived( Object a_Classroom, Object a_Client, string a_Path, System.IO.FileInfo[] a_Files, bool a_IsShare ) 
		{
			// Dropped when any argument is null or the client and classroom are not of the
			// expected types, so subscribers always get non-null values.
			if( m_bQuit == true || a_Classroom == null || 
				a_Client == null || a_Path == null || a_Files == null )
			{
				return 0;
			}

			IUser pUser = a_Client as IUser;
			if( pUser == null )
				return 0;
			IClassRoom pClassroom = a_Classroom as IClassRoom;
			if( pClassroom == null )
				return 0;

			Utils.Events.RaiseFileFileListReceived( new Events.FileListReceivedEventArgs( pClassroom, pUser, 
				a_Path, a_Files, a_IsShare ) );

			return 0;
		}
		int CMCFileUtilShareListReceived( Object a_Classroom, Object a_Client, CMC.FileUtility.IShareItem[] a_Shares ) 
		{
			if( m_bQuit == true || a_Classroom == null || 
				a_Client == null || a_Shares == null )
			{
				return 0;
			}

			// Unlike the file-list handler, these casts are not checked, so the event can carry a
			// null classroom or user when the objects are of other types.
			IClassRoom pClassroom = a_Classroom as IClassRoom;
			IUser pUser = a_Client as IUser;

			int nLength = a_Shares.Length;
			Events.IFileShareItem[] aShareItems = new Events.IFileShareItem[nLength];
			// Each share is copied into the event's own item type with its path, name and access
			// rights, and the array keeps the same length and order.
			for( int i = 0; i < a_Shares.Length; i++ )
			{
				aShareItems[i] = new Events.IFileShareItem();
				aShareItems[i].Path = a_Shares[i].Path;
				aShareItems[i].Name = a_Shares[i].Name;
				aShareItems[i].AccessRights = a_Shares[i].AccessRights;
			}

			Utils.Events.RaiseFileShareListReceived( new Events.ShareListReceivedEventArgs( pClassroom, pUser, aShareItems ) );

			return 0;
		}
		int CMCFileUtilStartTransfer( CMC.FileUtility.IFileTransfer a_Transfer ) 
		{
			if( m_bQuit == true || a_Transfer == null )
			{
				return 0;
			}

			((CMC.FileUtility.IFileTransferEvents)a_Transfer).eventTransferEnded += new CMC.FileUtility.FileTransferEnded( CMCFileUtilTransferEnded );

			IClassRoom pClassRoom = a_Transfer.Classroom as IClassRoom;
			IItem pDestination = a_Transfer.Destination as IItem;

			// Send transfers raise the start-send event; every other transfer type raises the
			// start-receive event.
			if( a_Transfer.Type == CMC.FileUtility.FileTransferType.Send )
			{
				Utils.Events.RaiseFileStartSend( new Events.FileStartEventArgs(  pClassRoom, pDestination, new Events.StartTransferEventArgs( a_Transfer ) ) );
			}
			else
			{
                Utils.Events.RaiseFileStartReceive( new Events.FileStartEventArgs( pClassRoom, pDestination, new Events.StartTransferEventArgs( a_Transfer ) ) );
			}

			return 0;
		}
		void CMCFileUtilTransferEnded( CMC.FileUtility.TransferEndedEventArgs a_Args ) 
		{
			if( m_bQuit == false )
			{
				IClassRoom		pClassRoom = a_Args.Transfer.Classroom as IClassRoom;
				StateList		sList;

				// The state key is the file name joined with the transfer's IP. That key is
				// removed from this instance's own state in the transfer's classroom.
				sList = StateModify.BuildFromString(Names.Concat(Names._File, a_Args.Transfer.IP));
				StateManager.CommonOperationsX.RemoveState(( pClassRoom ), ( Utils.Communication.Me ), 
					( sList ));
			}
		}
		int CMCFileUtilFolderUpdated( Object a_Classroom, Object a_Sender, string a_Path, bool a_IsShare ) 
		{
			if( m_bQuit == true || a_Classroom == null || 
				a_Sender == null || a_Path == null )
			{
				return 0;
			}

			IUser pUser = a_Sender as IUser;
			if( pUser == null )
				return 0;
			IClassRoom pClassroom = a_Classroom as IClassRoom;
			if( pClassroom == null )
				return 0;

			Utils.Events.RaiseFolderUpdated( new Events.FolderUpdatedEventArgs( pClassroom, pUser, a_Path, a_IsShare ) );

			return 0;
		}

		/// <summary>
		/// Either sets or removes a named entry in the user property bag; a_Hidden is used only
		/// when setting. Many handlers above go through this, so all of them are skipped after
		/// Shutdown.
		/// </summary>
		int CMCPropertyChanged( string a_Name, Object a_Value, bool a_Hidden, bool a_Remove ) 
		{
			if( m_bQuit == true ) 
			{
				return 0;
			}

			if( a_Remove == false )
			{
				StateManager.CommonOperationsX.UserPropertyBag.Set( a_Name, a_Value, a_Hidden );
			}
			else
			{
				StateManager.CommonOperationsX.UserPropertyBag.Remove( a_Name );
			}

			return 0;
		}

		int CMCApplicationListArrived( CMCClientAddress a_cmcFromAddress, CMCApplicationInfoBag a_sApplicationList ) 
		{
			// Each entry gets the same PID resolution as CMCApplicationStarted and is stored under
			// applications plus its PID; two unresolved entries both get the key "0".
			foreach( CMCApplicationInfo appInfo in a_sApplicationList.m_list )
			{
				if (appInfo.m_iPID == 0)
				{
					Process[] aProcess = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(appInfo.m_strApplicationName));				                
					for (int i = 0; i < aProcess.Length; i++)
					{
                        if ((int)aProcess[i].MainWindowHandle == int.Parse(appInfo.m_strWindowHandle))
						{
							appInfo.m_iPID = aProcess[i].Id;
							break;
						}
                    }
				}

				CMCPropertyChanged( Names.Concat( Names.Workstation._Applications, Convert.ToString( appInfo.m_iPID ) ), appInfo, false, false );
			}
			return 0;
		}

		int CMCLockWindowCreating(ref Object a_MainWindowControl)
		{
			// The control is passed by ref, so a subscriber can replace the object the caller
			// receives.
			Utils.Events.RaiseLockWindowCreating(ref a_MainWindowControl);
			return 0;
		}

		int CMCWhiteboardClosed( object a_pClassRoom, object a_pSession ) 
		{
			if( m_bQuit == true ) 
			{
				return 0;
			}

			IClassRoom		pClassroom = a_pClassRoom as IClassRoom;
			// The list is whiteboard, then the session, marked as inherited with the Remove
			// operation. RemoveState then clears that session's data from this instance's state in
			// the classroom.
			StateList		sList = new StateList( Names._Whiteboard );
			sList.List.Add( new StateList( a_pSession ) );
			StateModify.SetInherit( sList, true );
			StateModify.SetOperation( sList, StateOperation.Remove, true );

			// Remove whiteboard session data since we closed it
			StateManager.CommonOperationsX.RemoveState(( pClassroom ), 
				( Utils.Communication.Me ), ( sList ));
			return 0;
		}


		int CMCMarkerClosed() 
		{
			Utils.Events.RaiseMarkerClosed();
			return 0;
		}

		// License handling
		void CMCLicenseEvent(EventArgs e) 
		{
		}

		// Update process events
		void CMCUpdateTransferStarted(string src, string dst)
		{
			Utils.Events.RaiseUpdateFileTransferStarted(src, dst);
		}

		void CMCUpdateTransferFinished(string src, string dst)
		{
			Utils.Events.RaiseUpdateFileTransferFinished(src, dst);
		}

		void CMCUpdateTransferError(string src, string dst, string error)
		{
			Utils.Events.RaiseUpdateFileTransferError(src, dst, error);
		}

		void CMCKeyboardDriverError()
		{
			Utils.Events.RaiseKeyboardDriverError();
		}


		#endregion

		#region IDisposable

		/// <summary>
		/// Only the disposing path does any work, running Release and through it Shutdown.
		/// </summary>
		protected virtual void Dispose( bool a_bDisposing )
		{
			if( a_bDisposing )
			{
				Release();
			}
		}

		/// <summary>
		/// Each call runs Release again; Shutdown skips the objects it has already set to null and
		/// swallows any exception.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		#endregion
	}
}
