/*
 * Base flag set behind IUserUpdates: every flag returns true except UserStates, and each getter is
 * virtual so subclasses override only the flags they change.
 */
namespace STM
{
	using STM.Objects;

	public class DefaultUpdateInfo : IUserUpdates
	{
        // Methods
        public DefaultUpdateInfo()
        {
        }

        // Properties
        public virtual bool Classrooms { get { return true; } }
        public virtual bool Inherits { get { return true; } }
        public virtual bool IsVisible { get { return true; } }
        public virtual bool OwnStates { get { return true; } }
        public virtual bool Sessions { get { return true; } }
        public virtual bool UserList { get { return true; } }
        /// <summary>
        /// The only default that is false; several subclasses turn it on.
        /// </summary>
        public virtual bool UserStates { get { return false; } }
	}
}
