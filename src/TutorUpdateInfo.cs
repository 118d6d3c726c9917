/*
 * Like DefaultUpdateInfo, but with Inherits off and UserStates on.
 */
namespace STM
{
    public class TutorUpdateInfo : DefaultUpdateInfo
    {
        // Properties
        public override bool Inherits { get { return false; } }
        public override bool UserStates { get { return true; } }
    }
}
