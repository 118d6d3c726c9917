/*
 * Declares a time-unit enum and a controller interface for user state changes and the latest
 * utility.
 */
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
        bool ProcessUserStateChanged(STM.Objects.IClassRoom a_pClassRoom, StateList a_pStateList, ref string a_pInfoForCrash);
        object GetLatestUtility();
    }
}
