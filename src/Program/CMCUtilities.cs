using System;
using STM.Enums;
using STM.Objects;

namespace STM
{
    /// <summary>
    /// Applies the local user's screen states: a screen transfer entry that is removed stops the transfer.
    /// </summary>
    internal class CMCScreen : IDisposable
    {
        public CMCScreen(object a_oLogger)
        {
        }

        public bool ProcessCommand(IClassRoom a_pClassRoom, IStateList a_pStateList)
        {
            IStateList pTransfers = a_pStateList.GetStateListInterface((object)Names.Screen._Transfer);
            for (int i = 0; pTransfers != null && i < pTransfers.Count; i++)
            {
                IStateList pEntry = pTransfers.GetStateListInterface(i);
                if (pEntry.Operation != StateOperation.Delete)
                    continue;
                CMCCommon.CMCPropertyBag pBag = new CMCCommon.CMCPropertyBag();
                pBag.CCMAdd(CMCCommon.CMCCommonDefs.CMC_SCREEN_IS_SERVER, new CMCCommon.CMCPropertyValue(CMCCommon.etPropValueType.VALUE, Convert.ToString(pEntry.GetProperty(CMCCommon.CMCCommonDefs.CMC_SCREEN_IS_SERVER))));
                pBag.CCMAdd(CMCCommon.CMCCommonDefs.CMC_SCREEN_CONNECTION_IP, new CMCCommon.CMCPropertyValue(CMCCommon.etPropValueType.VALUE, Convert.ToString(pEntry.GetProperty(Names.Screen.Transfer.IP._This))));
                Utils.Camelot.Screen.StopScreenTransfer(pBag);
            }
            return true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Applies the local user's workstation states (locks and the like) as one utility property set;
    /// a removed state is set to false.
    /// </summary>
    internal class CMCWorkstation : IDisposable
    {
        public CMCWorkstation(object a_oLogger)
        {
        }

        public bool ProcessCommand(IClassRoom a_pClassRoom, IStateList a_pStateList)
        {
            PropertyBag pProperties = new PropertyBag();
            for (int i = 0; i < a_pStateList.Count; i++)
            {
                IStateList pState = a_pStateList.GetStateListInterface(i);
                pProperties.SetProperty(pState.Type.ToString(), pState.Operation == StateOperation.Delete ? false : pState.Value);
            }
            return Utils.Camelot.Workstation.CMCProcessUtilPropertySet(Converting.PropertyBagToCMC(pProperties), 3) == 0;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Applies the local user's webcam states: Webcam/(utility)/(destination) opens or closes
    /// the webcam host or client utility.
    /// </summary>
    internal class CMCWebcam : IDisposable
    {
        public bool ProcessCommand(IClassRoom a_pClassRoom, IStateList a_pStateList)
        {
            for (int i = 0; i < a_pStateList.Count; i++)
            {
                IStateList pUtility = a_pStateList.GetStateListInterface(i);
                for (int j = 0; j < pUtility.Count; j++)
                {
                    IStateList pDestination = pUtility.GetStateListInterface(j);
                    if (pDestination.Operation == StateOperation.Set)
                        Utils.Camelot.ExtApp.ExternalAppStart(Convert.ToInt32(pUtility.Type), a_pClassRoom, pDestination.Type);
                    else if (pDestination.Operation == StateOperation.Delete)
                        Utils.Camelot.ExtApp.ExternalAppStop(Convert.ToInt32(pUtility.Type), a_pClassRoom, pDestination.Type);
                }
            }
            return true;
        }

        public void Dispose()
        {
        }
    }
}
