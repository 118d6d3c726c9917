namespace STM
{
	using System.Runtime.InteropServices;

    public class NoInvisible : DefaultUpdateInfo
    {
        // Properties
        public override bool Classrooms { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
        public override bool Inherits { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
        public override bool IsVisible { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public override bool OwnStates { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
        public override bool Sessions { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
        public override bool UserList { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
        public override bool UserStates { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
    }
}
