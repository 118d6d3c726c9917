/*
 * Flag set with Inherits and IsVisible off and UserStates on; Classrooms, OwnStates, Sessions and
 * UserList stay true from DefaultUpdateInfo.
 */
namespace STM
{
    public class AdminUpdateInfo : DefaultUpdateInfo
    {
        // Properties
        public override bool Inherits { get { return false; } }
        public override bool IsVisible { get { return false; } }
        public override bool UserStates { get { return true; } }
    }
}
