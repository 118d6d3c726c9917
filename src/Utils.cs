/*
 * Holds the state manager's process-wide static state: the events hub, the multimedia client,
 * communication, database, the CMC interface and a server reference. Initialize creates them in
 * this order: events, multimedia client, communication, database, then the CMC interface. It then
 * hooks the interface's events and passes it the form and utilities. Shutdown disposes them in a
 * different order (database, CMC interface, communication, client, events) and nulls every field.
 * Between those two calls, other classes reach the services through the static getters. A separate
 * counter tracks added and removed resources.
 */
using System;
using System.Threading;
using System.IO;
using STM.Events;
using CMCCommon;
using Logger.LoggerClient;
using STM.Objects;
using CMC;

namespace STM
{
    internal class Utils
    {
        /// <summary>
        /// Every property here dereferences m_pCMC without a null check. Before Initialize or after
        /// Shutdown, any access throws NullReferenceException. MainInterface.ForceReconnect goes
        /// through Connection without the CMCInterface check its other methods make.
        /// </summary>
        public class Camelot
        {
            public static CMCMultimediaClient Interface
            {
                get
                {
                    return Utils.m_pCMC;
                }
            }

            public static ICMCCommon Common
            {
                get 
                { 
                    return Utils.m_pCMC.CommonInterface;
                }
            }

            public static ICMCConnection Connection
            {
                get
                {
                    return Utils.m_pCMC.ConnectionInterface;
                }
            }

            public static ICMCAudio Audio
            {
                get
                {
                    return Utils.m_pCMC.AudioInterface;
                }
            }

            public static ICMCScreen Screen
            {
                get
                {
                    return Utils.m_pCMC.ScreenInterface;
                }
            }

            public static ICMCWorkstation Workstation
            {
                get
                {
                    return Utils.m_pCMC.WorkstationInterface;
                }
            }

            public static ICMCPlayer Player
            {
                get
                {
                    return Utils.m_pCMC.PlayerInterface;
                }
            }

            public static ICMCMixer Mixer
            {
                get
                {
                    return Utils.m_pCMC.MixerInterface;
                }
            }

            public static ICMCMarker Marker
            {
                get
                {
                    return Utils.m_pCMC.MarkerInterface;
                }
            }

            public static ICMCFile File
            {
                get
                {
                    return Utils.m_pCMC.FileInterface;
                }
            }

            public static ICMCStreamer Streamer
            {
                get
                {
                    return Utils.m_pCMC.StreamerInterface;
                }
            }

            public static ICMCWhiteboard Whiteboard
            {
                get
                {
                    return Utils.m_pCMC.WhiteboardInterface;
                }
            }

            public static ICMCExternalApplication ExtApp
            {
                get
                {
                    return Utils.m_pCMC.ExtAppInterface;
                }
            }

            public static ICMCWebcam Webcam
            {
                get
                {
                    return Utils.m_pCMC.WebcamInterface;
                }
            }
        }

        /// <summary>
        /// Created once when the type loads; Initialize and Shutdown neither replace nor dispose
        /// these two instances.
        /// </summary>
        private static VersionInfo m_pVersionInfo = new VersionInfo();

        private static Utilities m_pUtilityIdentifier = new Utilities();
        /// <summary>
        /// Live resource count. After the count falls back to zero it is stored as -1, and
        /// AddResource turns -1 back into 0 before counting. Example: Add gives 1, Add gives 2,
        /// Remove gives 1, Remove gives -1.
        /// </summary>
        private static int m_iResources = 0;

        private static bool m_bDuplicateInstance;

        private static AutoResetEvent m_pCanInit = new AutoResetEvent(false);
        private static Communication m_pCommunication = null;
        private static Database m_pDatabase = null;
        private static AllEvents m_pEvents = null;
        private static CMCInterface m_pCMCInterface = null;
        private static IServer m_pServerInterface = null;

        /// <summary>
        /// Internal rather than private, so MainInterface.CrossroadName calls it directly; Camelot
        /// also reads through it.
        /// </summary>
        internal static CMCMultimediaClient m_pCMC = null;

        #region Functions

        public static bool Initialize(System.Windows.Forms.Form a_Form, CMCUtilityInfoBag a_pUtilities)
        {
            // Clears any count left from an earlier session, including the -1 marker, so the count
            // starts at zero.
            if (m_iResources != 0)
                m_iResources = 0;

            // MainInterface.Initialize sets DuplicateInstance only after this method returns, so
            // the caller's choice is not overwritten by this reset.
            m_bDuplicateInstance = false;

            Log.LogInformation("STM", "Initializing event");
            m_pEvents = new AllEvents();

            Log.LogInformation("STM", "Initializing CMC");
            m_pCMC = new CMCMultimediaClient();

            Log.LogInformation("STM", "Initializing communication");
            m_pCommunication = new Communication();

            Log.LogInformation("STM", "Initializing database");
            m_pDatabase = new Database();

            Log.LogInformation("STM", "Initializing CMC interface");
            m_pCMCInterface = new CMCInterface();
            // Hooks the interface's events before InitUtilities hands it the form and the
            // utilities bag, which may be null.
            m_pCMCInterface.HookEvents();
            m_pCMCInterface.InitUtilities(a_Form, a_pUtilities);

            return true;
        }

        /// <summary>
        /// Each Dispose is guarded, so calling Shutdown twice or before Initialize only logs.
        /// Fields are nulled after all disposals, so the getters still return the objects while
        /// disposal runs. m_pServerInterface is cleared but not disposed.
        /// </summary>
        public static void Shutdown()
        {
            Log.LogInformation("STM", "Closing database");
            if (m_pDatabase != null)
                m_pDatabase.Dispose();

            Log.LogInformation("STM", "Closing CMC interface");
            if (m_pCMCInterface != null)
                m_pCMCInterface.Dispose();

            Log.LogInformation("STM", "Closing communication");
            if (m_pCommunication != null)
                m_pCommunication.Dispose();

            Log.LogInformation("STM", "Closing CMC");
            if (m_pCMC != null)
                m_pCMC.Dispose();

            Log.LogInformation("STM", "Closing event");
            if (m_pEvents != null)
                m_pEvents.Dispose();

            m_pCMCInterface = null;
            m_pDatabase = null;
            m_pCommunication = null;
            m_pCMC = null;
            m_pEvents = null;
            m_pServerInterface = null;
        }

        /// <summary>
        /// No null check: m_pCMCInterface is null before Initialize or after Shutdown, and this
        /// call would then throw. Otherwise it always returns true.
        /// </summary>
        public static bool ResetUtilities(CMCUtilityInfoBag a_pUtilities)
        {
            m_pCMCInterface.ResetUtilities(a_pUtilities);
            return true;
        }

        public static int AddResource(Object a_pResource)
        {
            if (m_iResources == -1)
                m_iResources = 0;

            // Logs the count before incrementing, so the first add after a reset logs 0 and
            // returns 1.
            Log.LogInformation("STM", string.Format("^^^ Resource added ({0}): {1}", m_iResources, a_pResource));
            return ++m_iResources;
        }

        public static int RemoveResource(Object a_pResource)
        {
            // Decrements before logging. Starting from 1, this logs "0 left", stores -1 and
            // returns -1 rather than 0.
            Log.LogInformation("STM", string.Format("^^^ Resource removed ({0} left): {1}", --m_iResources, a_pResource));

            if (m_iResources == 0)
                m_iResources = -1;

            return m_iResources;
        }
        #endregion

        public static IVersionInfo Version
        {
            get
            {
                return m_pVersionInfo;
            }
        }

        /// <summary>
        /// Plain static flag; MainInterface.Initialize writes it from a_bMultipleInstance.
        /// </summary>
        public static bool DuplicateInstance
        {
            get
            {
                return m_bDuplicateInstance;
            }
            set
            {
                m_bDuplicateInstance = value;
            }
        }

        public static ICommunication Communication
        {
            get
            {
                return m_pCommunication;
            }
        }

        public static IDatabase Database
        {
            get
            {
                return m_pDatabase;
            }
        }

        /// <summary>
        /// Returns the concrete AllEvents object. MainInterface exposes it as IStateManagerEvents
        /// and WebcamOperations exposes it as IWebcamEvents. It is null outside
        /// Initialize..Shutdown.
        /// </summary>
        public static AllEvents Events
        {
            get
            {
                return m_pEvents;
            }
        }

        public static CMCInterface CMCInterface
        {
            get
            {
                return m_pCMCInterface;
            }
        }

        /// <summary>
        /// The only service not created by Initialize: it is assigned elsewhere through this setter
        /// and cleared by Shutdown.
        /// </summary>
        public static IServer ServerInterface
        {
            get
            {
                return m_pServerInterface;
            }
            set
            {
                m_pServerInterface = value;
            }
        }
    }
}
