/*
 * Keeps every base flag true and also turns on UserStates.
 */
namespace STM
{
    public class RelayUpdateInfo : DefaultUpdateInfo
    {
        // Properties
        public override bool UserStates { get { return true; } }
    }
}
