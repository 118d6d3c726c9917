/*
 * Turns every flag off except IsVisible; all seven are overridden, so changes to DefaultUpdateInfo
 * do not affect this set.
 */
namespace STM
{
    public class NoInvisible : DefaultUpdateInfo
    {
        // Properties
        public override bool Classrooms { get { return false; } }
        public override bool Inherits { get { return false; } }
        /// <summary>
        /// Matches the base value and is the only flag left true.
        /// </summary>
        public override bool IsVisible { get { return true; } }
        public override bool OwnStates { get { return false; } }
        public override bool Sessions { get { return false; } }
        public override bool UserList { get { return false; } }
        public override bool UserStates { get { return false; } }
    }
}
