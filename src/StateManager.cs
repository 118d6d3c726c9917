using System;
using System.Windows.Forms;
using CMCCommon;
using STM.Objects;
using STM.Events;
using STM.OperationInterfaces;

namespace STM
{
    /// <summary>
    /// <para>State manager class.</para>
    /// <para>This class contains all the interface methods.</para>
    /// <para>It has no finalize destructors because it has to be used with the "using" statement.</para>
    /// </summary>
    /// <example>
    /// <code>
    /// using (GIMInterface pInterface = new GIMInterface())
    /// {
    ///     pInterface.Initialize();
    /// }
    /// </code>
    /// </example>
    public class StateManager : IDisposable
    {
        /// <summary>
        /// <para>State manager instance.</para>
        /// </summary>
        private static MainInterface m_pStateManager = null;

        #region Functions

        /// <summary>
        /// <para>State manager constructor.</para>
        /// <para>Builds the state manager interface.</para>
        /// </summary>
        public StateManager()
        {
            m_pStateManager = new MainInterface();
        }

        /// <summary>
        /// <para>Initializes the state manager.</para>
        /// </summary>
        /// <param name="a_Form">
        /// <para>Main interface instance.</para>
        /// </param>
        /// <returns>
        /// <para>True on success, false otherwise.</para>
        /// </returns>
        public bool Initialize(Form a_Form)
        {
            return m_pStateManager.Initialize(a_Form, null, false);
        }

        /// <summary>
        /// <para>Initializes the state manager.</para>
        /// </summary>
        /// <param name="a_Form">
        /// <para>Main interface instance.</para>
        /// </param>
        /// <param name="a_MultipleInstance">
        /// <para>Multiple instance enabled/disabled.</para>
        /// </param>
        /// <returns>
        /// <para>True on success, false otherwise.</para>
        /// </returns>
        public bool Initialize(Form a_Form, bool a_MultipleInstance)
        {
            return m_pStateManager.Initialize(a_Form, null, a_MultipleInstance);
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
        /// <returns>
        /// <para>True on success, false otherwise.</para>
        /// </returns>
        public bool Initialize(Form a_Form, CMCUtilityInfoBag a_pUtilities)
        {
            return m_pStateManager.Initialize(a_Form, a_pUtilities, false);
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
        /// <param name="a_MultipleInstance">
        /// <para>Multiple instance enabled/disabled.</para>
        /// </param>
        /// <returns>
        /// <para>True on success, false otherwise.</para>
        /// </returns>
        public bool Initialize(Form a_Form, CMCUtilityInfoBag a_pUtilities, bool a_MultipleInstance)
        {
            return m_pStateManager.Initialize(a_Form, a_pUtilities, a_MultipleInstance);
        }

        /// <summary>
        /// <para>Initializes the state manager.</para>
        /// <para>Form instance is set to null.</para>
        /// </summary>
        /// <param name="a_pUtilities">
        /// <para>Utilities interface.</para>
        /// <para>This can be a null reference.</para>
        /// </param>
        /// <param name="a_MultipleInstance">
        /// <para>Multiple instance enabled/disabled.</para>
        /// </param>
        /// <returns>
        /// <para>True on success, false otherwise.</para>
        /// </returns>
        public bool Initialize(CMCUtilityInfoBag a_pUtilities, bool a_MultipleInstance)
        {
            return m_pStateManager.Initialize(null, a_pUtilities, a_MultipleInstance);
        }
        #endregion

        /// <summary>
        /// <para>State manager interface.</para>
        /// </summary>
        public IStateManager Interface
        {
            get
            {
                return m_pStateManager;
            }
        }

        /// <summary>
        /// <para>Common operations interface instance.</para>
        /// </summary>
        public ICommonOperations CommonOperations
        {
            get
            {
                return m_pStateManager.CommonOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Audio operations interface instance.</para>
        /// </summary>
        public IAudioOperations AudioOperations
        {
            get
            {
                return m_pStateManager.AudioOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Screen operations interface instance.</para>
        /// </summary>
        public IScreenOperations ScreenOperations
        {
            get
            {
                return m_pStateManager.ScreenOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Workstation operations interface instance.</para>
        /// </summary>
        public IWorkstationOperations WorkstationOperations
        {
            get
            {
                return m_pStateManager.WorkstationOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Browser operations interface instance.</para>
        /// </summary>
        public IBrowserOperations BrowserOperations
        {
            get
            {
                return m_pStateManager.BrowserOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Webcam operations interface instance.</para>
        /// </summary>
        public IWebcamOperations WebcamOperations
        {
            get
            {
                return m_pStateManager.WebcamOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Marker operations interface instance.</para>
        /// </summary>
        public IMarkerOperations MarkerOperations
        {
            get
            {
                return m_pStateManager.MarkerOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Player operations interface instance.</para>
        /// </summary>
        public IPlayerOperations PlayerOperations
        {
            get
            {
                return m_pStateManager.PlayerOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Mixer operations interface instance.</para>
        /// </summary>
        public IMixerOperations MixerOperations
        {
            get
            {
                return m_pStateManager.MixerOperationsInterface;
            }
        }

        /// <summary>
        /// <para>File operations interface instance.</para>
        /// </summary>
        public IFileOperations FileOperations
        {
            get
            {
                return m_pStateManager.FileOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Streamer operations interface instance.</para>
        /// </summary>
        public IStreamerOperations StreamerOperations
        {
            get
            {
                return m_pStateManager.StreamerOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Poll operations interface instance.</para>
        /// </summary>
        public IPollQueryOperations PollQueryOperations
        {
            get
            {
                return m_pStateManager.PollQueryOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Relay operations interface instance.</para>
        /// </summary>
        public IRelayOperations RelayOperations
        {
            get
            {
                return m_pStateManager.RelayOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Whiteboard operations interface instance.</para>
        /// </summary>
        public IWhiteboardOperations WhiteboardOperations
        {
            get
            {
                return m_pStateManager.WhiteboardOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Update operations interface instance.</para>
        /// </summary>
        public IUpdateOperations UpdateOperations
        {
            get
            {
                return m_pStateManager.UpdateOperationsInterface;
            }
        }

        /// <summary>
        /// <para>User property bag interface.</para>
        /// </summary>
        public ISTMUserPropertyBag UserPropertyBag
        {
            get
            {
                return m_pStateManager.CommonOperationsInterface.UserPropertyBag;
            }
        }

        /// <summary>
        /// <para>Main interface instance.</para>
        /// </summary>
        public static IStateManager InterfaceX
        {
            get
            {
                return m_pStateManager;
            }
        }

        /// <summary>
        /// <para>Common operations interface.</para>
        /// </summary>
        public static ICommonOperations CommonOperationsX
        {
            get
            {
                return m_pStateManager.CommonOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Workstation operations interface.</para>
        /// </summary>
        public static IWorkstationOperations WorkstationOperationsX
        {
            get
            {
                return m_pStateManager.WorkstationOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Browser operations interface.</para>
        /// </summary>
        public static IBrowserOperations BrowserOperationsX
        {
            get
            {
                return m_pStateManager.BrowserOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Player operations interface.</para>
        /// </summary>
        public static IPlayerOperations PlayerOperationsX
        {
            get
            {
                return m_pStateManager.PlayerOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Streamer operations interface.</para>
        /// </summary>
        public static IStreamerOperations StreamerOperationsX
        {
            get
            {
                return m_pStateManager.StreamerOperationsInterface;
            }
        }

        /// <summary>
        /// <para>Update operations interface.</para>
        /// </summary>
        public static IUpdateOperations UpdateOperationsX
        {
            get
            {
                return m_pStateManager.UpdateOperationsInterface;
            }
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
				m_pStateManager = null;
				GC.SuppressFinalize(this);
			}
		}

		#region IDisposable Members

		/// <summary>
		/// <para>Finalize unmanaged and managed resources.</para>
		/// </summary>
		/// <remarks>
		/// This class must be used like this:
		/// using (StateManager pInterface = new StateManager())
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
