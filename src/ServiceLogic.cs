/*
 * Walks the state entries of a command for a classroom and user. For each entry of the reserved
 * service-active type with a delete operation, it removes the user from the classroom through the
 * database helper. The stored logger is kept but never read here.
 */
using System;
using CMC;

namespace STM
{
	internal class ServiceLogic : IDisposable
	{
		private Object m_oLogger;
		
		public ServiceLogic(Object a_oLogger)
		{
			m_oLogger = a_oLogger;
		}
		
		public bool ProcessCommand( Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, STM.Objects.IStateList a_pStateList )
		{
			// A null classroom or state list ends the call before any database change.
			if (a_pClassRoom==null || a_pStateList==null) return false;
			
			for ( int i=0 ; i<a_pStateList.Count ; i++ )
			{
				STM.Objects.IStateList list = a_pStateList.GetStateListInterface(i);
				
				if (list.Type.Equals(Names.Reserved._ServiceActive) && list.Operation==STM.Enums.StateOperation.delete)
				{
					// Runs once for each matching entry, so duplicate entries repeat the deletion.
					Utils.Database.ModifyClassRoomUser(a_pClassRoom, a_pUser, Enums.StateOperation.delete );
				}
			}
			// Returns false even after a deletion, so the result cannot show whether anything
			// changed.
			return false;
		}
		/////////////////////////////////////////////////////////////////
		// IDispose 멤버 구현
		//
		private void DisposeComponents()
		{
		}
		
		protected virtual void Dispose(bool a_blDisposing)
		{
		  if (a_blDisposing)
		  {
		    DisposeComponents();
		  }
		}
		public void Dispose()
		{
		  Dispose(true);
		  GC.SuppressFinalize(this);
		}
	}
}
