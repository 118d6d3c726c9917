/*
 * Overrides all seven flags with the same values DefaultUpdateInfo returns, so this set stays
 * fixed even if the base defaults change.
 */
namespace STM
{
    public class NoUserStates : DefaultUpdateInfo
    {
        // Properties
        public override bool Classrooms { get { return true; } }
        public override bool Inherits { get { return true; } }
        public override bool IsVisible { get { return true; } }
        public override bool OwnStates { get { return true; } }
        public override bool Sessions { get { return true; } }
        public override bool UserList { get { return true; } }
        /// <summary>
        /// UserStates is the single flag left false.
        /// </summary>
        public override bool UserStates { get { return false; } }
    }
}
