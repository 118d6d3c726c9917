/*
 * Represents a relay, a User of type idRelay that also holds a list of users. Serialization passes
 * only the base User data, so a deserialized relay has no user list until one is assigned.
 */
using System;
using STM.Objects;
using STM.Enums;
using System.Runtime.Serialization;

namespace STM
{
	/// <summary>
	/// 사용자 정보
	/// </summary>
	[Serializable()]
	internal class Relay: User, ISerializable
	{
		[NonSerialized]
		private UserList m_Users;
		
		public Relay(SerializationInfo a_Info, StreamingContext a_Context) : base(a_Info, a_Context)
		{
		}

		public Relay(string a_strDomain, int a_lWsId)
		{
			Init( a_strDomain, a_lWsId, UserType.idRelay, new UserInfo() );		
			
			m_Users = new UserList();
		}
		
		/// <summary>
		/// Unlike the two-argument constructor, this one creates no user list, so Users stays null
		/// until set.
		/// </summary>
		public Relay() : base()
		{			
			this.FromDatabase=false;
		}
		
		public UserList Users
		{
			get { return m_Users; }
			set { m_Users = value; }
		}
		
		public override bool Equals(object a_Compare)
		{

			User compare = a_Compare as User;
			
			if (compare!=null && this!=null)
				return base.Equals(compare);
				
			return false;
		}		
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		public override void GetObjectData(SerializationInfo a_Info, StreamingContext a_Context)
		{
			base.GetObjectData(a_Info, a_Context);
		}
		
		private User ToSimple()
		{
			Relay clone		 = new Relay(Domain, WsId);

			clone.States	 = null;
			clone.m_Users	 = null;
			
			return clone;
		}
		
	}
}
