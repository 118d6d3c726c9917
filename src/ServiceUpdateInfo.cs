/*
 * Same as DefaultUpdateInfo except Inherits is off; UserStates stays false.
 */
namespace STM
{
    public class ServiceUpdateInfo : DefaultUpdateInfo
    {
        // Properties
        public override bool Inherits { get { return false; } }
    }
}
