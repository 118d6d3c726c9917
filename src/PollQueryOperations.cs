using Logger;

namespace STM
{
	/// <summary>
	/// Implementation of poll query operation
	/// </summary>
	internal class PollQueryOperations : STM.OperationInterfaces.IPollQueryOperations
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public PollQueryOperations()
		{
		}
	}
}
