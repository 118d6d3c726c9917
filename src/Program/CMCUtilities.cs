using System;
using STM.Enums;
using STM.Objects;

namespace STM
{
    /// <summary>
    /// Applies the local user's screen states: Screen/(peer) transfer and Screen/Thumbnail/(peer)
    /// thumbnail entries, with the transfer's properties, start, stop or change a transfer.
    /// The transfer's address, stored as IP, reaches the device as its connection IP.
    /// </summary>
    internal class CMCScreen : IDisposable
    {
        public CMCScreen(object a_oLogger)
        {
        }

        public bool ProcessCommand(IClassRoom a_pClassRoom, IStateList a_pStateList)
        {
            IStateList pScreen = Utils.Database.GetItem(a_pClassRoom, Utils.Communication.Me).StateListInterface.GetStateListInterface(Names._Screen);
            for (int i = 0; pScreen != null && i < a_pStateList.Count; i++)
            {
                IStateList pEntry = a_pStateList.GetStateListInterface(i);
                IStateList pStored = pScreen.GetStateListInterface(pEntry.Type);
                bool bThumbnails = Names.Screen._Thumbnail.Equals(pEntry.Type);
                if (!bThumbnails)
                    Apply(pEntry, pStored, false);
                for (int j = 0; bThumbnails && j < pEntry.Count; j++)
                    Apply(pEntry.GetStateListInterface(j), pStored.GetStateListInterface(pEntry.GetStateListInterface(j).Type), true);
            }
            return true;
        }

        /// <summary>
        /// Starts, stops or changes the transfer with all the properties that it holds.
        /// </summary>
        private static void Apply(IStateList a_pEntry, IStateList a_pStored, bool a_bThumbnail)
        {
            CMCCommon.CMCPropertyBag pBag = new CMCCommon.CMCPropertyBag();
            for (int k = 0; k < a_pStored.Count; k++)
            {
                IStateList pProperty = a_pStored.GetStateListInterface(k);
                string strName = Names.Screen.Transfer.IP._This.Equals(pProperty.Type) ? CMCCommon.CMCCommonDefs.CMC_SCREEN_CONNECTION_IP : pProperty.Type.ToString();
                pBag.CCMAdd(strName, new CMCCommon.CMCPropertyValue(CMCCommon.etPropValueType.VALUE, Convert.ToString(pProperty.Value)));
            }
            if (a_pEntry.Operation == StateOperation.Set && a_bThumbnail)
                Utils.Camelot.Screen.StartThumbnailTransfer(pBag);
            else if (a_pEntry.Operation == StateOperation.Set)
                Utils.Camelot.Screen.StartScreenTransfer(pBag);
            else if (a_pEntry.Operation == StateOperation.Delete && a_bThumbnail)
                Utils.Camelot.Screen.StopThumbnailTransfer(pBag);
            else if (a_pEntry.Operation == StateOperation.Delete)
                Utils.Camelot.Screen.StopScreenTransfer(pBag);
            else
                Utils.Camelot.Screen.SetScreenTransferProperties(pBag);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Applies the local user's workstation states (locks, programs, documents, handouts) as one
    /// utility property set, each changed state by its path; a removed state is set to false, a
    /// removed program's or document's state to Closed.
    /// </summary>
    internal class CMCWorkstation : IDisposable
    {
        public CMCWorkstation(object a_oLogger)
        {
        }

        public bool ProcessCommand(IClassRoom a_pClassRoom, IStateList a_pStateList)
        {
            PropertyBag pProperties = new PropertyBag();
            AddChanged(a_pStateList, null, pProperties);
            return Utils.Camelot.Workstation.CMCProcessUtilPropertySet(Converting.PropertyBagToCMC(pProperties), 3) == 0;
        }

        private static void AddChanged(IStateList a_pStateList, string a_strPath, PropertyBag a_pProperties)
        {
            for (int i = 0; i < a_pStateList.Count; i++)
            {
                IStateList pState = a_pStateList.GetStateListInterface(i);
                string strPath = a_strPath == null ? pState.Type.ToString() : Names.Concat(a_strPath, pState.Type.ToString());
                if (pState.Count == 0)
                    a_pProperties.SetProperty(strPath, pState.Operation != StateOperation.Delete ? pState.Value : Removed(pState.Type));
                else
                    AddChanged(pState, strPath, a_pProperties);
            }
        }

        /// <summary>
        /// The value a removed state is given: Closed for a program's or a document's state, else false.
        /// </summary>
        private static object Removed(object a_Type)
        {
            if (CMCCommon.CMCCommonDefs.RROBJ_PRGCTRL_PROP_PROGSTATE.Equals(a_Type))
                return CMCCommon.CMCCommonDefs.RROBJ_PRGSTATE_NAME_CLOSED;
            if (CMCCommon.CMCCommonDefs.RROBJ_DOCCTRL_PROP_DOCSTATE.Equals(a_Type))
                return CMCCommon.CMCCommonDefs.RROBJ_DOCSTATE_NAME_CLOSED;
            return false;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Applies the local user's webcam states: Webcam/(utility)/(destination) opens, closes or sets
    /// the properties of the webcam host or client, an external application utility.
    /// </summary>
    internal class CMCWebcam : CMCExtApp
    {
        public CMCWebcam() : base(null)
        {
        }
    }
}
