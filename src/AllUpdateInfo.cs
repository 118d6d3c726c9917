namespace STM
{
	using System.Runtime.InteropServices;

    public class AllUpdateInfo : DefaultUpdateInfo
    {
        // Properties
        public override bool Classrooms { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public override bool Inherits { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public override bool IsVisible { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public override bool OwnStates { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public override bool Sessions { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public override bool UserList { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
        public override bool UserStates { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
    }
}
