/*
 * Exposes only the shared Utils.Events object, typed as its update-event interface.
 */
using STM.Events;

namespace STM
{
	internal class UpdateOperations : STM.OperationInterfaces.IUpdateOperations
  {
		#region IUpdateOperations events interface

    public virtual IUpdateEvents Events
    {
      get { return Utils.Events; }
    }

    #endregion
	}
}
