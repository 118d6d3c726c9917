/*
 * Gives internal code read and write access to an object's StateList.
 */
namespace STM
{
    internal interface IStateListAccessOwner
    {
        STM.StateList States { get; set; }
    }
}
