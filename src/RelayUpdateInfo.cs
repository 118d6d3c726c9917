namespace STM
{
	using System.Runtime.InteropServices;

    public class RelayUpdateInfo : DefaultUpdateInfo
    {
        // Properties
        public override bool UserStates { [return: MarshalAs(UnmanagedType.U1)] get { return true; } }
    }
}
