/*
 * Converts classroom objects into CMC messaging types and back. Address bags are built from a
 * user, a session, a class room or a generic item. The session and class room paths reload the
 * object from Utils.Database and end in UserListToAddressBag. Lookups that fail yield an empty
 * bag, not null. Property bags become either a state list rooted at Names._Root or a CMC bag of
 * string values.
 */
using System;
using System.Collections;

namespace STM
{
	public class Converting
	{
		public static CMCCommon.CMCGroup NumberToGroup( int a_iGroup )
		{
				return new CMCCommon.CMCGroup(a_iGroup);
		}
		
		public static CMCCommon.CMCAddressBag UserToAddressBag( Objects.IUser a_pUser )
		{
			CMCCommon.CMCAddressBag cmcList = new CMCCommon.CMCAddressBag();
			
			if (a_pUser!=null)
			{
				cmcList.CCMAdd( UserToCMCClient(a_pUser) );
				return cmcList;
			} else {
					// A null user gives an empty bag, built through the null-list branch of
					// UserListToAddressBag.
					return UserListToAddressBag(null,false);
			}
		}

		/// <summary>
		/// Users with a Parent are replaced by it, and the parents list adds each parent only once
		/// even when several of its children are present. Users without a parent are added with no
		/// duplicate check. Tutor exclusion tests the child's own Type, before the parent swap.
		/// Example: children A and B of parent P plus standalone C give two addresses, P and C.
		/// </summary>
		public static CMCCommon.CMCAddressBag UserListToAddressBag( Objects.IUserList a_pUserList, bool a_blExcludeTutor )
		{
			CMCCommon.CMCAddressBag cmcList = new CMCCommon.CMCAddressBag();
			ArrayList parents = new ArrayList();
							
			if (a_pUserList==null) return cmcList;
			
			int i;
			
			for ( i=0 ; i<a_pUserList.Count ; i++ )
			{
				Objects.IUser user = a_pUserList.GetUserInterface(i);
				
				if (!a_blExcludeTutor || user.Type!= STM.Enums.UserType.idTutor)
				{
					if (user.Parent!=null)
					{
						if (parents.Contains(user.Parent)) continue;
						
						parents.Add(user.Parent);
						user = user.Parent;
					}
					
					cmcList.CCMAdd( UserToCMCClient(user) );
				}
			}
			
			return cmcList;
		}
		
		public static CMCCommon.CMCAddressBag SessionToAddressBag( Objects.IClassRoom a_pClassRoom, Objects.ISession a_pSession, bool a_blExcludeTutor )
		{
			// Only the class room's Name is used here. Its stored copy is reloaded, and the
			// session is found by SessionId inside that copy, so the members come from the
			// database rather than from the caller's objects.
			Objects.IClassRoom classRoom = Utils.Database.GetClassRoomInterface(a_pClassRoom.Name);
							
			if (classRoom==null) return UserListToAddressBag(null,false);
						
			Objects.ISession session = classRoom.SessionListInterface.GetSessionInterface( a_pSession.SessionId );
			
			if (session==null) return UserListToAddressBag(null,false);
			
			return UserListToAddressBag(session.UserListInterface, a_blExcludeTutor);
		}

		public static CMCCommon.CMCAddressBag ClassRoomToAddressBag( Objects.IClassRoom a_pClassRoom, bool a_blExcludeTutor )
		{
			Objects.IClassRoom classRoom = Utils.Database.GetClassRoomInterface(a_pClassRoom.Name);
							
			if (classRoom==null) return UserListToAddressBag(null,false);
			
			return UserListToAddressBag(classRoom.UserListInterface, a_blExcludeTutor);
		}
		
		public static CMCCommon.CMCAddressBag ItemToAddressBag( Objects.IClassRoom a_pClassRoom, Objects.IItem a_pDestination, bool a_blExcludeTutor )
		{
			// If the database has no matching item, the destination as passed in is used.
			// ItemToUserList returns null in that case instead.
			Objects.IItem item = Utils.Database.GetItem(a_pClassRoom, a_pDestination);
			
			if (item!=null) a_pDestination = item;
						
			if (STM.Types.IsUser(a_pDestination)) {
				return UserToAddressBag( a_pDestination as User );
			} else if (STM.Types.IsSession(a_pDestination)) {
				Objects.ISession session = a_pDestination as Session;
				return SessionToAddressBag( a_pClassRoom, session, a_blExcludeTutor );
			} else if (STM.Types.IsClassroom(a_pDestination)) {	
				return ClassRoomToAddressBag( a_pDestination as ClassRoom, a_blExcludeTutor );
			}
			
			// A destination that is neither a user, a session nor a class room gives an empty bag.
			return UserListToAddressBag(null,false);
		}
		
		/// <summary>
		/// Members are copied as they are into a new UserList, with no parent swap and no tutor
		/// exclusion.
		/// </summary>
		public static Objects.IUserList ItemToUserList( Objects.IClassRoom a_pClassRoom, Objects.IItem a_pDestination )
		{
			a_pDestination = Utils.Database.GetItem(a_pClassRoom, a_pDestination);
			
			if (a_pDestination==null) return null;
						
			if (STM.Types.IsUser(a_pDestination)) {
				User user = a_pDestination as User;
				
				UserList list = new UserList();
				
				list.AddUser(user);
				
				return list;
			} else if (STM.Types.IsSession(a_pDestination)) {
				
				STM.Objects.IUserListOwner owner = a_pDestination as Session;
				
				UserList newlist = new UserList();				
				UserList list = owner.UserListInterface as UserList;
				
				User user = null;
								
				for (int i=0 ; i<list.Count ; i++ )
				{
					list.GetUser( i, ref user );						
					newlist.AddUser(user);
				}
								
				return newlist;
				
			} else if (STM.Types.IsClassroom(a_pDestination)) {	
				
				STM.Objects.IUserListOwner owner = a_pDestination as ClassRoom;
				
				UserList newlist = new UserList();				
				UserList list = owner.UserListInterface as UserList;
				
				User user = null;
								
				for (int i=0 ; i<list.Count ; i++ )
				{
					list.GetUser( i, ref user );						
					newlist.AddUser(user);
				}
								
				return newlist;

			}
			
			return null;
		}

		public static Objects.IStateList PropertyBagToStateList( Objects.IPropertyBag bag )
		{
			StateList list = new StateList(Names._Root);
			
			list.AddPropertyBag(bag);
			
			return list;
		}
		
		public static Objects.IStateList PropertyBagToStateList( Objects.IPropertyBag bag, STM.Enums.StateOperation a_Operation )
		{
			StateList list = new StateList(Names._Root);
			
			list.AddPropertyBag(bag);
			
			STM.Enums.StateOperation op = a_Operation;
			
			// The last argument is true exactly when CreateParent is false, because the byte cast
			// maps true to 0 and false to 1.
			StateModify.SetOperation(list, op, ((byte)(bag.CreateParent ? 0 : 1))!=0 );
			
			return list;
		}
		
		internal static CMCCommon.CMCPropertyBag PropertyBagToCMC( STM.Objects.IPropertyBag a_pProperties )
		{
			CMCCommon.CMCPropertyBag r_pBag;
			int iPropsCount;
			object pValue;
			string cstrName = null;
			
			pValue=null;
			r_pBag = new CMCCommon.CMCPropertyBag();

			if (a_pProperties==null) return r_pBag;

			iPropsCount = a_pProperties.Count;
			
			// Every non-null value is stored as a string via ToString, whatever its type. Null
			// values are dropped, so the result can hold fewer entries than Count.
			for(int i=0;i<iPropsCount;i++)
			{
				a_pProperties.Get( i, ref cstrName, ref pValue );
				
				if (pValue!=null)
				{
					r_pBag.CCMAdd( cstrName, new CMCCommon.CMCPropertyValue( CMCCommon.etPropValueType.idtString,pValue.ToString()) );
				}
			}

			return r_pBag;
		}

		internal static User CMCClientToUser( CMCCommon.CMCClientAddress a_pAddress )
		{
			User user = new User( a_pAddress.m_cstrDomain, a_pAddress.m_lWsId, null);
			user.Info = new UserInfo(a_pAddress.m_pInfo, user);			
			
			return user;
		}
		
		internal static CMCCommon.CMCClientAddress UserToCMCClient( Objects.IUser a_pUser )
		{
			// A child user is addressed through its parent's Domain, WsId and info.
			if (a_pUser.Parent!=null)
			{
				a_pUser = a_pUser.Parent;
			}
			
			CMCCommon.CMCClientAddress address = new CMCCommon.CMCClientAddress( a_pUser.Domain, a_pUser.WsId );
			address.m_pInfo = a_pUser.Info.CMCInfo;			
			
			return address;
		}
		
		public Converting()
		{
		}
	}
}
