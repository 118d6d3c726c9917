namespace STM
{
	using System.Runtime.InteropServices;
	using STM.Objects;

	public class DefaultUpdateInfo : IUserUpdates
	{
        // Methods
        public DefaultUpdateInfo()
        {
        }

        // Properties
        public virtual bool Classrooms { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public virtual bool Inherits { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public virtual bool IsVisible { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public virtual bool OwnStates { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public virtual bool Sessions { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public virtual bool UserList { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public virtual bool UserStates { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
	}
}
