namespace STM
{
	using System.Runtime.InteropServices;

    public class ServiceUpdateInfo : DefaultUpdateInfo
    {
        // Properties
        public override bool Inherits { [return: MarshalAs(UnmanagedType.U1)] get { return false; } }
    }
}
