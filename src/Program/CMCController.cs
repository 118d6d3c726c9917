/*
 * Routes user state changes to per-utility handlers. A caller passes a StateList to
 * ProcessUserStateChanged. A root list is split into its child lists, and ProcessCommand sends
 * each list to the one handler whose name matches its Type. ProcessCommand also records that Type
 * in the crash-info string and as the latest utility returned by GetLatestUtility. The handler
 * objects are created once in the constructor and reused on every call, and the controller stays
 * registered with Utils until Dispose removes it.
 */
using System;
using System.Windows.Forms;

namespace STM
{
    /// <summary>
    /// Summary description for CMCController.
    /// </summary>
    internal class CMCController : ICMCController, IDisposable
    {
        private CMCAudio m_pAudio = null;
        private CMCScreen m_pScreen = null;
        private CMCMarker m_pMarker = null;
        private CMCWorkstation m_pWorkstation = null;
        private CMCPlayer m_pPlayer = null;
        private CMCFile m_pFile = null;
        private CMCStreamer m_pStreamer = null;
        private CMCWhiteboard m_pWhiteboard = null;
        private CMCExtApp m_pExtApp = null;
        private CMCWebcam m_pWebcam = null;

        /// <summary>
        /// Holds the Type of the last list dispatched by ProcessCommand, or whatever
        /// SetLatestUtility stored last; either call overwrites it.
        /// </summary>
        private object m_LatestUtility;
        private RawPacket.Packet m_pReceivedPacket = null;
        private STM.Objects.IClassRoom m_pClassroom = null;

        private object m_oLogger = null;

        public CMCController(object a_oLogger)
        {
            // Registers this instance with Utils; Dispose(true) makes the matching RemoveResource
            // call.
            Utils.AddResource(this);

            m_oLogger = a_oLogger;
            m_pAudio = new CMCAudio(a_oLogger);
            m_pScreen = new CMCScreen(a_oLogger);
            m_pMarker = new CMCMarker(a_oLogger);
            m_pWorkstation = new CMCWorkstation(a_oLogger);
            m_pPlayer = new CMCPlayer(a_oLogger);
            m_pFile = new CMCFile(a_oLogger);
            m_pStreamer = new CMCStreamer(a_oLogger);
            m_pWhiteboard = new CMCWhiteboard(a_oLogger);
            m_pExtApp = new CMCExtApp(a_oLogger);
            // The webcam handler, unlike the others, is built without the logger.
            m_pWebcam = new CMCWebcam();
        }
    
        #region ICMCController Members
        /// <summary>
        /// Returns false for a null list. A root list is only a container: each child is dispatched
        /// on its own, and the result is true if any child handler returned true. For example,
        /// children Audio (false), Screen (true) and an unmatched type (false) give true. A
        /// non-root list is dispatched as one command.
        /// </summary>
        public virtual bool ProcessUserStateChanged(STM.Objects.IClassRoom a_pClassRoom, StateList a_pStateList,ref string a_pInfoForCrash)
        {
            int i;
            bool bRet = false;
            Exception e = null;
            Exception e2 = null;
            int count;
            StateList pTmpSub = null;
            string[] parameter;

            if (a_pStateList == null)
                return false;

            try
            {
                if (a_pStateList.Root == true)
                {
                    count = a_pStateList.Count;
                    for (i = 0; i < count; i++)
                    {
                        // Each child has its own try, so an exception in one utility is logged and
                        // the loop goes on with the next child.
                        try
                        {
                            a_pStateList.GetStateList(i, ref pTmpSub);
                            if (ProcessCommand(a_pClassRoom, pTmpSub, ref a_pInfoForCrash) == true)
                                bRet = true;
                        }
                        catch (Exception e3)
                        {
                            e2 = e3;
                            parameter = new string[1];
                            parameter[0] = "CMC utility error: " + e2.ToString();
                            Logger.LoggerClient.Log.LogError("STM", parameter);
                        }
                    }
                    return bRet;
                }
                else
                    return ProcessCommand(a_pClassRoom, a_pStateList, ref a_pInfoForCrash);
            }
            catch (Exception e4)
            {
                // Catches failures outside the per-child try, such as in the non-root dispatch or
                // while reading Root or Count; after logging, bRet is returned as it stood.
                e = e4;
                parameter = new string[1];
                parameter[0] = "CMC utility error: " + e.ToString();
                Logger.LoggerClient.Log.LogError("STM", parameter);
            }
            return bRet;
        }

        public void SetLatestUtility(object a_Type)
        {
            m_LatestUtility = a_Type;
        }

        public virtual object GetLatestUtility()
        {
            return m_LatestUtility;
        }
        #endregion

        /// <summary>
        /// Compares the Type with each Names constant in turn, and only the first match runs; a
        /// Type matching none leaves the result false. The Audio, Player and Streamer handlers get
        /// the list alone, while the others also get the classroom.
        /// </summary>
        private bool ProcessCommand(STM.Objects.IClassRoom a_pClassRoom, StateList a_pStateList, ref string a_pInfoForCrash)
        {
            bool bRet = false;
            // Set before any handler runs, so if a handler throws, the caller's string already
            // names the utility being processed.
            a_pInfoForCrash = "Processing: " + a_pStateList.Type;

            m_LatestUtility = a_pStateList.Type;

            if (a_pStateList.Type.Equals(Names._Audio) == true)
                bRet = m_pAudio.ProcessCommand(a_pStateList);
            else if (a_pStateList.Type.Equals(Names._Screen) == true)
                bRet = m_pScreen.ProcessCommand(a_pClassRoom, a_pStateList);
            else if (a_pStateList.Type.Equals(Names._Workstation) == true)
                bRet = m_pWorkstation.ProcessCommand(a_pClassRoom, a_pStateList);
            else if (a_pStateList.Type.Equals(Names._Marker) == true)
                bRet = m_pMarker.ProcessCommand(a_pClassRoom, a_pStateList);
            else if (a_pStateList.Type.Equals(Names._Player) == true)
                bRet = m_pPlayer.ProcessCommand(a_pStateList);
            else if (a_pStateList.Type.Equals(Names._File) == true)
                bRet = m_pFile.ProcessCommand(a_pClassRoom, a_pStateList);
            else if (a_pStateList.Type.Equals(Names._Streamer) == true)
                bRet = m_pStreamer.ProcessCommand(a_pStateList);
            else if (a_pStateList.Type.Equals(Names._Whiteboard) == true)
                bRet = m_pWhiteboard.ProcessCommand(a_pClassRoom, a_pStateList);
            else if (a_pStateList.Type.Equals(Names._ExternalApp) == true)
                bRet = m_pExtApp.ProcessCommand(a_pClassRoom, a_pStateList);
            else if (a_pStateList.Type.Equals(Names._Webcam) == true)
                bRet = m_pWebcam.ProcessCommand(a_pClassRoom, a_pStateList);
            return bRet;
        }

        /*
         * Dispose functions...
         * */
        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Undoes the constructor's Utils.AddResource; when disposing is false nothing is done.
            Utils.RemoveResource(this);
        }

        public void Dispose()
        {

            this.Dispose(true);
            // An explicit Dispose leaves no finalizer work, so the runtime is told to skip it.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
