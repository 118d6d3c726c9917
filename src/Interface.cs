using System;
using System.Windows.Forms;
using Logger.LoggerClient;
using CMC;
using CMCCommon;
using STM.Events;
using STM.Enums;
using STM.Objects;
using STM.OperationInterfaces;

namespace STM
{
    /// <summary>
    /// <para>State manager class.</para>
    /// <para>This class implements the <b>IStateManager</b> interface, and must be created from an external process.</para>
    /// <para>This class wraps all the operations available and provides an unique interface to access them.</para>
    /// </summary>
    /// <example>
    /// <code>
    /// StateManagerInterface = new MainInterface();
    /// </code>
    /// </example>
    internal class MainInterface : IStateManager, ICMCInterfaceOwner, IDisposable
	{
		#region Internal

		private IClassRoom m_LastClassroom = null;
        private bool m_bDeleted;

        private CommonOperations m_pCommon = null;
        private AudioOperations m_pAudio = null;
        private ScreenOperations m_pScreen = null;
        private WorkstationOperations m_pWorkstation = null;
        private BrowserOperations m_pBrowser = null;
        private WebcamOperations m_pWebcam = null;
        private MarkerOperations m_pMarker = null;
        private PlayerOperations m_pPlayer = null;
        private MixerOperations m_pMixer = null;
        private FileOperations m_pFile = null;
        private StreamerOperations m_pStreamer = null;
        private WhiteboardOperations m_pWhiteboard = null;
        private UpdateOperations m_pUpdate = null;
        private PollQueryOperations m_pPoll = null;
        private RelayOperations m_pRelay = null;

		// Creation

		/// <summary>
		/// Class constructor.
		/// </summary>
		public MainInterface()
		{
			m_bDeleted = false;
		}

		#endregion
		#region IStateManager Members

		/// <summary>
		/// <para>Main IStateManager interface instance.</para>
		/// </summary>
		public IStateManager Interface
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// <para>Returns the event notifier interface instance.</para>
		/// </summary>
		public virtual IStateManagerEvents Events
		{
			get
			{
                return Utils.Events;
			}
		}

        /// <summary>
        /// <para>Returns the common operations interface instance.</para>
        /// </summary>
        public virtual ICommonOperations CommonOperationsInterface
        {
            get
            {
                return m_pCommon;
            }
        }

        /// <summary>
        /// <para>Returns the audio operations interface instance.</para>
        /// </summary>
        public virtual IAudioOperations AudioOperationsInterface
        {
            get
            {
                return m_pAudio;
            }
        }

        /// <summary>
        /// <para>Returns the screen operations interface instance.</para>
        /// </summary>
        public virtual IScreenOperations ScreenOperationsInterface
        {
            get
            {
                return m_pScreen;
            }
        }

        /// <summary>
        /// <para>Returns the workstation operations interface instance.</para>
        /// </summary>
        public virtual IWorkstationOperations WorkstationOperationsInterface
        {
            get
            {
                return m_pWorkstation;
            }
        }

        /// <summary>
        /// <para>Returns the browser operations interface instance.</para>
        /// </summary>
        public virtual IBrowserOperations BrowserOperationsInterface
        {
            get
            {
                return m_pBrowser;
            }
        }

        /// <summary>
        /// <para>Returns the webcam operations interface instance.</para>
        /// </summary>
        public virtual IWebcamOperations WebcamOperationsInterface
        {
            get
            {
                return m_pWebcam;
            }
        }

        /// <summary>
        /// <para>Returns the marker operations interface instance.</para>
        /// </summary>
        public virtual IMarkerOperations MarkerOperationsInterface
        {
            get
            {
                return m_pMarker;
            }
        }

        /// <summary>
        /// <para>Returns the player operations interface instance.</para>
        /// </summary>
        public virtual IPlayerOperations PlayerOperationsInterface
        {
            get
            {
                return m_pPlayer;
            }
        }

        /// <summary>
        /// <para>Returns the mixer operations interface instance.</para>
        /// </summary>
        public virtual IMixerOperations MixerOperationsInterface
        {
            get
            {
                return m_pMixer;
            }
        }

        /// <summary>
        /// <para>Returns the file operations interface instance.</para>
        /// </summary>
        public virtual IFileOperations FileOperationsInterface
        {
            get
            {
                return m_pFile;
            }
        }

        /// <summary>
        /// <para>Returns the streamer operations interface instance.</para>
        /// </summary>
        public virtual IStreamerOperations StreamerOperationsInterface
        {
            get
            {
                return m_pStreamer;
            }
        }

        /// <summary>
        /// <para>Returns the whiteboard operations interface instance.</para>
        /// </summary>
        public virtual IWhiteboardOperations WhiteboardOperationsInterface
        {
            get
            {
                return m_pWhiteboard;
            }
        }

        /// <summary>
        /// <para>Returns the update operations interface instance.</para>
        /// </summary>
        public virtual IUpdateOperations UpdateOperationsInterface
        {
            get
            {
                return m_pUpdate;
            }
        }

        /// <summary>
        /// <para>Returns the poll operations interface instance.</para>
        /// </summary>
        public virtual IPollQueryOperations PollQueryOperationsInterface
        {
            get
            {
                return m_pPoll;
            }
        }

        /// <summary>
        /// <para>Returns the relay operations interface instance.</para>
        /// </summary>
        public virtual IRelayOperations RelayOperationsInterface
        {
            get
            {
                return m_pRelay;
            }
        }

        /// <summary>
        /// <para>Initializes the state manager.</para>
        /// </summary>
        /// <param name="a_Form">
        /// <para>Main interface instance.</para>
        /// </param>
        /// <param name="a_pUtilities">
        /// <para>Utilities interface.</para>
        /// <para>This can be a null reference.</para>
        /// </param>
        /// <param name="a_bMultipleInstance">
        /// <para>Multiple instance enabled/disabled.</para>
        /// </param>
        /// <returns>
        /// <para>True on success, false otherwise.</para>
        /// </returns>
        public bool Initialize(Form a_Form, CMCUtilityInfoBag a_pUtilities, bool a_bMultipleInstance)
		{
            Utils.Initialize(a_Form, a_pUtilities);
            Utils.DuplicateInstance = a_bMultipleInstance;

            m_pCommon = new CommonOperations();
            m_pAudio = new AudioOperations();
            m_pScreen = new ScreenOperations();
            m_pWorkstation = new WorkstationOperations();
            m_pBrowser = new BrowserOperations();
            m_pWebcam = new WebcamOperations();
            m_pMarker = new MarkerOperations();
            m_pPlayer = new PlayerOperations();
            m_pMixer = new MixerOperations();
            m_pFile = new FileOperations();
            m_pStreamer = new StreamerOperations();
            m_pWhiteboard = new WhiteboardOperations();
            m_pUpdate = new UpdateOperations();
            m_pPoll = new PollQueryOperations();
            m_pRelay = new RelayOperations();

            return true;
		}

        /// <summary>
        /// <para>Connects to the crossroad.</para>
        /// <para>Starts server if set.</para>
        /// <para>Do not starts login process.</para>
        /// </summary>
        /// <param name="a_UserType">
        /// <para>User type.</para>
        /// <para>This value is used to start server if server starter is enabled.</para> 
        /// <para>If server is enabled then trainer has priority over trainee.</para>
        /// </param>
        /// <param name="a_bRandomDomain">
        /// <para>True to indicate that the client needs to enter a new multicast domain, 
        /// False to indicate that the client has to enter the crossroad domain.</para>
        /// <para>If server is set to start as a coach user then a new multicast domain must be entered.</para>
        /// </param>
        /// <returns>
        /// <para>True if connection succeed.</para>
        /// <para>False otherwise.</para>
        /// </returns>
        public virtual bool Connect(UserType a_UserType, bool a_bRandomDomain)
        {
            return Connect(a_UserType, "", a_bRandomDomain);
        }

        /// <summary>
        /// <para>Connects to the server.</para>
        /// <para>Starts server if set.</para>
        /// <para>Do not starts login process.</para>
        /// </summary>
        /// <param name="a_UserType">
        /// <para>User type.</para>
        /// <para>This value is used to start server if server starter is enabled.</para>
        /// <para>If server is enabled then trainer has priority over trainee.</para>
        /// </param>
        /// <param name="a_strDomainPostfix">
        /// <para>Domain postfix.</para>
        /// <para>CrossroadName</para>
        /// <para>If server is set to start as a coach user then a new multicast domain must be entered.</para>
        /// </param>
        /// <returns>
        /// <para>True if connection succeed.</para>
        /// <para>False otherwise.</para>
        /// </returns>
        public virtual bool Connect(UserType a_UserType, string a_strDomainPostfix)
        {
            return Connect(a_UserType, "", a_strDomainPostfix);
        }

        /// <summary>
        /// <para>Connects to the server.</para>
        /// <para>Starts server if set.</para>
        /// <para>Do not starts login process.</para>
        /// </summary>
        /// <param name="a_UserType">
        /// <para>User type.</para>
        /// <para>This value is used to start server if server starter is enabled.</para>
        /// <para>If server is enabled then trainer has priority over trainee.</para>
        /// </param>
        /// <param name="a_strAddress">
        /// <para>IP address of the crossroad.</para>
        /// </param>
        /// <param name="a_bRandomDomain">
        /// <para>True to indicate that the client needs to enter a new multicast domain, 
        /// False to indicate that the client has to enter the crossroad domain.</para>
        /// <para>If server is set to start as a coach user then a new multicast domain must be entered.</para>
        /// </param>
        /// <returns>
        /// <para>True if connection succeed.</para>
        /// <para>False otherwise.</para>
        /// </returns>
        public virtual bool Connect(UserType a_UserType, string a_strAddress, bool a_bRandomDomain)
        {
            return Connect(a_UserType, a_strAddress, a_bRandomDomain, AddressType.eAddressTypeCrossroadIPAddress);
        }

        /// <summary>
        /// <para>Connects to the server.</para>
        /// <para>Starts server if set.</para>
        /// <para>Do not starts login process.</para>
        /// </summary>
        /// <param name="a_UserType">
        /// <para>User type.</para>
        /// <para>This value is used to start server if server starter is enabled.</para>
        /// <para>If server is enabled then trainer has priority over trainee.</para>
        /// </param>
        /// <param name="a_strAddress">
        /// <para>IP address of the crossroad.</para>
        /// </param>
        /// <param name="a_strDomainPostfix">
        /// <para>Domain postfix.</para>
        /// <para>CrossroadName</para>
        /// <para>If server is set to start as a coach user then a new multicast domain must be entered.</para>
        /// </param>
        /// <returns>
        /// <para>True if connection succeed.</para>
        /// <para>False otherwise.</para>
        /// </returns>
        public virtual bool Connect(UserType a_UserType, string a_strAddress, string a_strDomainPostfix)
        {
            return Connect(a_UserType, a_strAddress, a_strDomainPostfix, AddressType.eAddressTypeCrossroadIPAddress);
        }

        /// <summary>
        /// <para>Connects to the server.</para>
        /// <para>Starts server if set.</para>
        /// <para>Do not starts login process.</para>
        /// </summary>
        /// <param name="a_UserType">
        /// <para>User type.</para>
        /// <para>This value is used to start server if server starter is enabled.</para>
        /// <para>If server is enabled then trainer has priority over trainee.</para>
        /// </param>
        /// <param name="a_strAddress">
        /// <para>IP address of the crossroad.</para>
        /// </param>
        /// <param name="a_bRandomDomain">
        /// <para>True to indicate that the client needs to enter a new multicast domain, 
        /// False to indicate that the client has to enter the crossroad domain.</para>
        /// <para>If server is set to start as a coach user then a new multicast domain must be entered.</para>
        /// </param>
        /// <param name="a_AddressType">
        /// <para>Address type.</para>
        /// </param>
        /// <returns>
        /// <para>True if connection succeed.</para>
        /// <para>False otherwise.</para>
        /// </returns>
        public virtual bool Connect(UserType a_UserType, string a_strAddress, bool a_bRandomDomain, AddressType a_AddressType)
        {
            string strDomain;

            if (a_bRandomDomain == true)
            {
                Random pRand = new Random();
                strDomain = string.Format("{0}", pRand.Next());
            }
            else
            {
                strDomain = "";
            }

            return Connect(a_UserType, a_strAddress, strDomain, a_AddressType);
        }

        /// <summary>
        /// <para>Connects to the server.</para>
        /// <para>Starts server if set.</para>
        /// <para>Do not starts login process.</para>
        /// </summary>
        /// <param name="a_UserType">
        /// <para>User type.</para>
        /// <para>This value is used to start server if server starter is enabled.</para>
        /// <para>If server is enabled then trainer has priority over trainee.</para>
        /// </param>
        /// <param name="a_strAddress">
        /// <para>IP address of the crossroad.</para>
        /// </param>
        /// <param name="a_strDomainPostfix">
        /// <para>Domain postfix.</para>
        /// <para>CrossroadName</para>
        /// <para>If server is set to start as a coach user then a new multicast domain must be entered.</para>
        /// </param>
        /// <param name="a_AddressType">
        /// <para>Address type.</para>
        /// </param>
        /// <returns>
        /// <para>True if connection succeed.</para>
        /// <para>False otherwise.</para>
        /// </returns>
        public virtual bool Connect(UserType a_UserType, string a_strAddress, string a_strDomainPostfix, AddressType a_AddressType)
        {
            if (Utils.CMCInterface == null)
            {
                Log.LogError("STM", "Critical error!");
                return false;
            }

            StateManager.CommonOperationsX.UserPropertyBag.Set(Names.STM._Postfix, a_strDomainPostfix, false);
            return Utils.CMCInterface.Connect(a_UserType, a_strAddress, a_strDomainPostfix, a_AddressType);
        }

        /// <summary>
        /// <para>Disconnects the client from the crossroad.</para>
        /// <para>Shutdowns server if necessary.</para>
        /// </summary>
        /// <returns>
        /// <para>True if disconnection succeed.</para>
        /// <para>False otherwise.</para>
        /// </returns>
        public virtual bool Disconnect()
        {
            if (Utils.CMCInterface == null)
            {
                Log.LogError("STM", "Critical error!");
                return false;
            }

            return Utils.CMCInterface.Disconnect();
        }

        /// <summary>
        /// <para>Forces a disconnection and a reconnection.</para> 
        /// </summary>
        public virtual void ForceReconnect()
        {
            Utils.Camelot.Connection.ForceReconnect();
        }

        /// <summary>
        /// <para>CrossroadName gate.</para>
        /// </summary>
        public virtual string CrossroadName
        {
			get
			{
				string strCrossroadName = null;

                if (Utils.CMCInterface == null)
                {
                    Log.LogError("STM", "Critical error!");
                    return null;
                }

				Utils.m_pCMC.GetCrossroadName(out strCrossroadName);
				return strCrossroadName;
			}
			set
			{
                if (Utils.CMCInterface == null)
                {
                    Log.LogError("STM", "Critical error!");
                    throw new Exception("CMC not initialized!");
                }
			}
        }

        /// <summary>
        /// <para>CrossroadName gate.</para>
        /// </summary>
        public virtual int ConnectByCrossroadName
        {
            get
            {
                if (Utils.CMCInterface == null)
                {
                    Log.LogError("STM", "Critical error!");
                    return 0;
                }

                return 0;
            }
            set
            {
                if (Utils.CMCInterface == null)
                {
                    Log.LogError("STM", "Critical error!");
                    throw new Exception("CMC not initialized!");
                }
            }
        }

        /// <summary>
        /// <para>Login to the STM.</para>
        /// </summary>
        /// <returns>
        /// <para>True if login succeed.</para>
        /// <para>False otherwise.</para>
        /// </returns>
        public bool Login()
        {
            if (Utils.Communication.IAmServer == true)
                return false;

            if (Utils.CMCInterface == null)
            {
                Log.LogError("STM", "Critical error!");
                return false;
            }

            return Utils.CMCInterface.Login();
        }

        /// <summary>
        /// <para>Logout from the STM.</para>
        /// </summary>
        /// <returns>
        /// <para>True if logout succeed.</para>
        /// <para>False otherwise.</para>
        /// </returns>
        public bool Logout()
        {
            if (Utils.Communication.IAmServer == true)
                return false;

            if (Utils.CMCInterface == null)
            {
                Log.LogError("STM", "Critical error!");
                return false;
            }

            return Utils.CMCInterface.Logout();
        }

        /// <summary>
        /// <para>Returns the local user instance.</para>
        /// </summary>
        /// <param name="a_pUser">
        /// <para>User interface.</para>
        /// <para>This param will contain the local user instance when the function ends.</para>
        /// </param>
        /// <returns>
        /// <para>True on success, false otherwise.</para>
        /// </returns>
        public virtual bool WhoAmI(ref IUser a_pUser)
        {
            if (Utils.Communication == null)
            {
                Log.LogError("STM", "Critical error!");
                return false;
            }

            if (Utils.Communication.Me == null)
            {
                Log.LogError("STM", "Local user not initialized");
                return false;
            }

            a_pUser = Utils.Communication.Me;
            return true;
        }

        /// <summary>
        /// <para>Returns true if the client is connected to the server.</para>
        /// </summary>
        public virtual bool Connected
        {
            get
            {
                return Utils.Communication.Connected;
            }
        }

        /// <summary>
        /// <para>Returns the version info interface instance.</para>
        /// </summary>
        /// <returns>
        /// <para>Version info interface.</para>
        /// </returns>
        public virtual IVersionInfo Version()
        {
            return Utils.Version;
        }

		/// <summary>
		/// <para>Shutdowns the state manager.</para>
        /// <para>Destroys the state manager interface and all the resources allocated.</para>
		/// </summary>
        /// <returns>
        /// <para>True.</para>
        /// </returns>
		public virtual bool Shutdown()
		{
            Log.LogInformation("STM", "MainInterface::Shutdown() ->");

			if (m_bDeleted == true)
				return true;

            if (Utils.Events != null)
                Utils.Events.WaitForEvents(true);

            Disconnect();
            Utils.Shutdown();

            m_bDeleted = true; 

			Log.LogInformation("STM", "MainInterface::Shutdown() <-");
			return true;
		}

        /// <summary>
        /// <para>Returns the classroom by name.</para>
        /// </summary>
        /// <param name="a_strName">
        /// <para>Classroom name.</para>
        /// </param>
        /// <returns>
        /// <para>ClassRoom instance.</para>
        /// </returns>
        public virtual IClassRoom GetClassRoomInterface(string a_strName)
        {
            IClassRoom pClassRoom = Utils.Database.GetClassRoomInterface(a_strName);
            m_LastClassroom = pClassRoom;

            return pClassRoom; 
        }

        /// <summary>
        /// <para>Returns the classroom list.</para>
        /// </summary>
        /// <returns>
        /// <para>Classroom list.</para>
        /// </returns>
        public virtual IClassRoomList ClassRoomListInterface
        {
            get
            {
                return Utils.Database.ClassRoomListInterface;
            }
        }

        /// <summary>
        /// <para>Returns the last classroom used.</para>
        /// </summary>
        public virtual IClassRoom LastClassRoomInterface
        {
            get
            {
                return m_LastClassroom;
            }
        }
		#endregion

		private void ReleaseResources()
		{
		}

		/// <summary>
		/// Dispose managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing">
		/// True if the Dispose method has been called explicitly.
		/// If this param is true all the finalizable managed resources can be managed as well, an must be released
		/// If this param is false this method has been called from the garbage collector, and only unmanaged resources 
		/// must be released, because managed resources may not exist or exist but in an undetermined state.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				ReleaseResources();
			}
		}

		#region IDisposable Members

		/// <summary>
		/// <para>Finalize unmanaged and managed resources.</para>
		/// </summary>
		/// <remarks>
		/// This class must be used like this:
		/// using (GIMInterface pInterface = new GIMInterface())
		/// {
		///     pInterface.Initialize();
		/// }
		/// When the using statement ends, Dispose is called, and all the unmanaged resources allocated will be freed.
		/// </remarks>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
