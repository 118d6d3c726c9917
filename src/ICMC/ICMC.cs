using System.Runtime.InteropServices;

namespace STM
{
    public enum TimeFormat
    {
        ms,
        ns,
        s
    }

    interface ICMCController
    {
        [return: MarshalAs(UnmanagedType.U1)]
        bool ProcessUserStateChanged(STM.Objects.IClassRoom a_pClassRoom, StateList a_pStateList, ref string a_pInfoForCrash);
        object GetLatestUtility();
    }
}
