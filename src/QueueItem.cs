/*
 * Holds one queued request (an item, its classroom, its requester, a flag to send updates, and an
 * attached state list). Two entries count as equal when their items are equal, so a queue sees
 * duplicates by item alone. Disposing has nothing to release.
 */
using System;
using STM.Objects;

namespace STM {
	internal class QueueItem : IDisposable
	{
		public STM.Objects.IItem Item;
		public STM.Objects.IClassRoom ClassRoom;
		public STM.Objects.IUser Requester;		
		public bool	SendUpdate;

		private StateList m_pStateList;
		
		public QueueItem()
		{
			Item=null;
			ClassRoom=null;
			m_pStateList=null;
			SendUpdate = true;
		}
		
		private void DisposeComponents()
		{
		}

		public override bool Equals(object a_pQueueItem)
		{
			
			if (a_pQueueItem==null)
				return false;
				
			// Requires the exact type, so a subclass instance never equals a QueueItem.
			if (!a_pQueueItem.GetType().Equals(typeof(QueueItem)))
				return false;
			
			// Object.Equals copes with null on either side, so two entries whose Item is null are
			// equal.
			return ((Object.Equals((a_pQueueItem as QueueItem).Item, Item)) ? 1 : 0) != 0;
		}

		public override int GetHashCode()
		{
			// Hashes by Item alone, which keeps it consistent with Equals; a null Item gives 0.
			if (Item!=null) return Item.GetHashCode();
			
			return 0;
		}
		
		public StateList StateList
		{
			get { return m_pStateList;}
			set { m_pStateList=value;}			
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
