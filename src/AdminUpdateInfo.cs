namespace STM
{
    using System.Runtime.InteropServices;

    public class AdminUpdateInfo : DefaultUpdateInfo
    {
        // Properties
        public override bool Inherits { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
        public override bool IsVisible { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
        public override bool UserStates { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
    }
}
