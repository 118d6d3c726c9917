using System;

using CMCCommon;

using STM.Objects;
using STM.OperationInterfaces;
using STM.Enums;
using STM.Events;

namespace STM {

  internal class CommonOperations : ICommonOperations, IDisposable
  {
    private UserPropertyBag m_pUserProperties;

    public CommonOperations() {

      m_pUserProperties = new UserPropertyBag();
      m_pUserProperties.eventPropertyChanged +=
        new STMOwnPropertyChanged( PropertyChanged );
    }

    #region IDisposable
    private void ReleaseResources() {
      m_pUserProperties.eventPropertyChanged -= 
        new STMOwnPropertyChanged( PropertyChanged );

      IDisposable pDisposable = m_pUserProperties as IDisposable;

      if( pDisposable != null )
        pDisposable.Dispose();

      m_pUserProperties = null;
    }

    protected virtual void Dispose( bool a_bDisposing ) {
      if( a_bDisposing && m_pUserProperties != null ) {
        ReleaseResources();
      }
    }

    public void Dispose() {
      Dispose( true );
      GC.SuppressFinalize( this );
    }
    #endregion

    /// <summary>
    /// These are all the event that client receives
    /// </summary>
    public virtual ICommonEvents Events {
      get {
        return Utils.Events;
      }
    }

    /// <summary>
    /// These are all the user properties
    /// </summary>
    public virtual ISTMUserPropertyBag UserPropertyBag {
      get { return m_pUserProperties; }
    }

    /// <summary>
    /// Retrieve classroom globals
    /// </summary>
    /// <param name="a_strClassRoom">
    /// Name of the classroom
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool GetClassRoom( string a_strClassRoom ) {

      Packet pPacket = new Packet();

      pPacket.Class     = PacketClass.SERVER;
      pPacket.Type      = PacketType.COMMON;
      pPacket.Command   = PacketCommand.CLASSROOM;
      pPacket.Operation = StateOperation.QUERY;
      pPacket.AddData( a_strClassRoom );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Retrieve list of classrooms and users available
    /// </summary>
    /// <param name="a_pClassRoomFilter">
    /// Filter for classrooms.
    /// </param>
    /// <param name="a_pUserFilter">
    /// Filter for users.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool GetClassRoomList( IPropertyBag a_pClassRoomFilter,
                                         IPropertyBag a_pUserFilter ) {

      Packet pPacket = new Packet();

      pPacket.Class     = PacketClass.SERVER;
      pPacket.Type      = PacketType.COMMON;
      pPacket.Command   = PacketCommand.CLASSROOM_LIST;
      pPacket.Operation = StateOperation.QUERY;
      pPacket.AddData( a_pClassRoomFilter );
      pPacket.AddData( a_pUserFilter      );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Retrieve users withing the session and classroom specified
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom of which users are to be listed.
    /// </param>
    /// <param name="a_pSession">
    /// Session of which users are to be listed.
    /// </param>
    /// <param name="a_pUserFilter">
    /// Filter for users.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool GetSessionUserList( IClassRoom    a_pClassRoom,
                                            ISession      a_pSession,
                                            IPropertyBag  a_pUserFilter ) {

      if( a_pClassRoom == null )
        return false;

      if( a_pSession == null )
        return false;

      Packet pPacket = new Packet();

      pPacket.Class     = PacketClass.SERVER;
      pPacket.Type      = PacketType.COMMON;
      pPacket.Command   = PacketCommand.USER_LIST;
      pPacket.Operation = StateOperation.QUERY;

      pPacket.AddData( a_pClassRoom.Simple );
      pPacket.AddData( a_pUserFilter       );
      pPacket.AddData( a_pSession.Simple   );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Retrieve users withing all sessions of the classroom specified
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom of which users are to be listed.
    /// </param>
    /// <param name="a_pUserFilter">
    /// Filter for users.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool GetClassRoomUserList( IClassRoom a_pClassRoom,
                                              IPropertyBag a_pUserFilter ) {

      if( a_pClassRoom == null )
        return false;

      Packet pPacket = new Packet();

      pPacket.Class     = PacketClass.SERVER;
      pPacket.Type      = PacketType.COMMON;
      pPacket.Command   = PacketCommand.USER_LIST;
      pPacket.Operation = StateOperation.QUERY;

      pPacket.AddData( a_pClassRoom.Simple );
      pPacket.AddData( a_pUserFilter       );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Retrieve session in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom of which to list session from.
    /// </param>
    /// <param name="a_pSession">
    /// Session that is to be returned.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool GetSession( IClassRoom a_pClassRoom,
                                    ISession a_pSession ) {

      if( a_pClassRoom == null )
        return false;

      if( a_pSession == null )
        return false;

      Packet pPacket = new Packet();

      pPacket.Class     = PacketClass.SERVER;
      pPacket.Type      = PacketType.COMMON;
      pPacket.Command   = PacketCommand.CLASSROOM_SESSION;
      pPacket.Operation = StateOperation.QUERY;

      pPacket.AddData( a_pClassRoom.Simple );
      pPacket.AddData( a_pSession.Simple   );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Join to a classroom
    /// </summary>
    /// <param name="a_strClassRoom">
    /// Name of the classroom to join.
    /// </param>
    /// <param name="a_pUserProperties">
    /// Your connection properties.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool JoinClassRoom( string       a_strClassRoom,
                                       IPropertyBag a_pUserProperties ) {

      Packet pPacket = new Packet();

      string strName = null;
      object oValue  = null;


      pPacket.Class     = PacketClass.SERVER;
      pPacket.Type      = PacketType.COMMON;
      pPacket.Command   = PacketCommand.JOIN_CLASSROOM;
      pPacket.Operation = StateOperation.INSERT;

      pPacket.AddData( a_strClassRoom );

      if( a_pUserProperties == null )
        a_pUserProperties = new PropertyBag();

      int nLength = m_pUserProperties.Count;

      for( int i = 0; i < nLength; i++ ) {
        if( m_pUserProperties.Get( i, ref strName, ref oValue ) ) {
          bool bHidden = false;

          if( m_pUserProperties.GetHidden( strName, ref bHidden ) ) {
            if( bHidden == false ) {
              a_pUserProperties.Add( strName, oValue );
            }
          }
        }
      }

      a_pUserProperties.Inherit = true;

      a_pUserProperties.SetProperty( Names.STM.Version._Major, Utils.Version.Major            );
      a_pUserProperties.SetProperty( Names.STM.Version._Minor, Utils.Version.Minor            );
      a_pUserProperties.SetProperty( Names.STM.Version._Build, Utils.Version.Build            );
      a_pUserProperties.SetProperty( Names.STM.Version._dotNetFramework, Environment.Version  );

      pPacket.AddData( Converting.PropertyBagToStateList( a_pUserProperties, StateOperation.INSERT ) );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Leave classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom to leave.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool LeaveClassRoom( IClassRoom a_pClassRoom ) {

      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.COMMON;
      pPacket.Command     = PacketCommand.JOIN_CLASSROOM;
      pPacket.Operation   = StateOperation.REMOVE;

      pPacket.FromClassRoom = a_pClassRoom;

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Delete classroom
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom to delete.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool DeleteClassRoom( IClassRoom a_pClassRoom ) {

      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.COMMON;
      pPacket.Command     = PacketCommand.CLASSROOM;
      pPacket.Operation   = StateOperation.REMOVE;

      pPacket.FromClassRoom = a_pClassRoom;

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Create session in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom to create session in.
    /// </param>
    /// <param name="a_strSession">
    /// Name of the session to create.
    /// </param>
    /// <param name="a_Type">
    /// Type of session.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool CreateSession( IClassRoom  a_pClassRoom,
                                       string      a_strSession,
                                       SessionType a_Type ) {
      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.COMMON;
      pPacket.Command     = PacketCommand.CREATE_SESSION;
      pPacket.Operation   = StateOperation.INSERT;

      pPacket.FromClassRoom = a_pClassRoom;
      pPacket.AddData( a_strSession );
      pPacket.AddData( a_Type );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Delete session from the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom to delete session from.
    /// </param>
    /// <param name="a_pSession">
    /// Session to delete from classroom.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool DeleteSession( IClassRoom a_pClassRoom,
                                       ISession a_pSession ) {

      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      if( a_pSession == null )
        return false;

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.COMMON;
      pPacket.Command     = PacketCommand.CREATE_SESSION;
      pPacket.Operation   = StateOperation.REMOVE;

      pPacket.FromClassRoom = a_pClassRoom;
      pPacket.AddData( a_pSession.Simple );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Add user to the session in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom which includes session.
    /// </param>
    /// <param name="a_pSession">
    /// Session in which to add a user.
    /// </param>
    /// <param name="a_pUser">
    /// User to add to the session.
    /// </param>
    /// <param name="a_bForceInitialInherit">
    /// If true we will force initial inherit even if there is other user in the session.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool AddUserToSession( IClassRoom  a_pClassRoom,
                                          ISession    a_pSession,
                                          IUser       a_pUser,
                                          bool a_bForceInitialInherit ) {

      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      if( a_pSession == null )
        return false;

      if( a_pUser == null )
        return false;

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.COMMON;
      pPacket.Command     = PacketCommand.SESSION_USER;
      pPacket.Operation   = StateOperation.INSERT;

      pPacket.FromClassRoom = a_pClassRoom;

      pPacket.AddData( a_pSession.Simple   );
      pPacket.AddData( a_pUser.Simple      );
      pPacket.AddData( a_bForceInitialInherit );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Add user to session in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom in which the session resides.
    /// </param>
    /// <param name="a_pSession">
    /// Session to add the user to.
    /// </param>
    /// <param name="a_pUser">
    /// User to add to the session.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool AddUserToSession( IClassRoom  a_pClassRoom,
                                          ISession    a_pSession,
                                          IUser       a_pUser ) {

      return this.AddUserToSession( a_pClassRoom, a_pSession, a_pUser, false );
    }

    /// <summary>
    /// Remove user from the session in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom which includes session.
    /// </param>
    /// <param name="a_pSession">
    /// Session from which to remove a user.
    /// </param>
    /// <param name="a_pUser">
    /// User to remove from the session.
    /// </param>
    /// <param name="a_bForcceInherit">
    /// If true we will force inherit.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool RemoveUserFromSession( IClassRoom  a_pClassRoom,
                                               ISession    a_pSession,
                                               IUser       a_pUser,
                                               bool a_bForcceInherit ) {
      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      if( a_pSession == null )
        return false;

      if( a_pUser == null )
        return false;

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.COMMON;
      pPacket.Command     = PacketCommand.SESSION_USER;
      pPacket.Operation   = StateOperation.REMOVE;

      pPacket.FromClassRoom = a_pClassRoom;

      pPacket.AddData( a_pSession.Simple   );
      pPacket.AddData( a_pUser.Simple      );
      pPacket.AddData( a_bForcceInherit    );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Remove user from the session in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Classroom which includes session.
    /// </param>
    /// <param name="a_pSession">
    /// Session from which to remove a user.
    /// </param>
    /// <param name="a_pUser">
    /// User to remove from the session.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool RemoveUserFromSession( IClassRoom  a_pClassRoom,
                                               ISession    a_pSession,
                                               IUser       a_pUser ) {

      return this.RemoveUserFromSession( a_pClassRoom, a_pSession,
                                         a_pUser, false );
    }

    /// <summary>
    /// Remove user from all sessions and classrooms.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Current classroom of the user.
    /// </param>
    /// <param name="a_pDestination">
    /// User to remove.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool RemoveUser( IClassRoom a_pClassRoom,
                                    IItem a_pDestination ) {
      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      if( a_pDestination == null )
        return false;

      pPacket.Class         = PacketClass.SERVER;
      pPacket.Type          = PacketType.COMMON;
      pPacket.Command       = PacketCommand.REMOVE_USER;
      pPacket.Operation     = StateOperation.UNSET;

      pPacket.FromClassRoom = a_pClassRoom;

      pPacket.AddData( a_pDestination.SimpleItem );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Send opaque data in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Current classroom of sender.
    /// </param>
    /// <param name="a_pDestination">
    /// Destination of the message can be a class room or a session.
    /// </param>
    /// <param name="a_pObject">
    /// Object to send.
    /// </param>
    /// <param name="a_Id">
    /// Id of the object.
    /// </param>
    /// <param name="a_bRemoveMeFromDest">
    /// If true we don't receive the object.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool SendObject( IClassRoom  a_pClassRoom,
                                    IItem       a_pDestination,
                                    object      a_pObject,
                                    string      a_Id,
                                    bool a_bRemoveMeFromDest ) {
      Packet pPacket = new Packet();
      byte[] aData = null;
      int    nSize = 0;

      // No class room assigned there for deliver the message to the service
      if( a_pClassRoom == null && a_pDestination == null ) {
        return SendObjectToService( a_pObject, a_Id );
      }

      if( a_pDestination == null )
        return false;

      if( a_pObject == null )
        return false;

      if( a_Id == null )
        return false;

      // To binary first!
      Misc.Serialize( a_pObject, ref aData, ref nSize );

      pPacket.Class         = PacketClass.SERVER;
      pPacket.Type          = PacketType.COMMON;
      pPacket.Command       = PacketCommand.DELIVER_SERVICE_OBJECT;

      pPacket.FromClassRoom = a_pClassRoom;

      pPacket.AddData( a_Id            );
      pPacket.AddData( aData           );
      pPacket.AddData( a_pDestination.SimpleItem );
      pPacket.AddData( a_bRemoveMeFromDest );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Send opaque data in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Current classroom of sender.
    /// </param>
    /// <param name="a_pDestination">
    /// Destination of the message can be a class room or a session.
    /// </param>
    /// <param name="a_pObject">
    /// Object to send.
    /// </param>
    /// <param name="a_Id">
    /// Id of the object.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool SendObject( IClassRoom  a_pClassRoom,
                                    IItem       a_pDestination,
                                    object      a_pObject,
                                    string      a_Id ) {
      return SendObject(a_pClassRoom,a_pDestination,a_pObject,a_Id,true);
    }

    /// <summary>
    /// Send opaque data in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Current classroom of sender.
    /// </param>
    /// <param name="a_pDestination">
    /// Destination of the message can be a class room or a session.
    /// </param>
    /// <param name="a_pObject">
    /// Object to send.
    /// </param>
    /// <param name="a_bRemoveMeFromDest">
    /// If true we don't receive the object.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool SendObject( IClassRoom  a_pClassRoom,
                                    IItem       a_pDestination,
                                    object      a_pObject,
                                    bool a_bRemoveMeFromDest ) {
      Packet pPacket = new Packet();
      byte[] aData = null;
      int    nSize = 0;

      if( a_pClassRoom == null )
        return false;

      if( a_pDestination == null )
        return false;

      if( a_pObject == null )
        return false;

      // To binary first!
      Misc.Serialize( a_pObject, ref aData, ref nSize );

      pPacket.Class         = PacketClass.SERVER;
      pPacket.Type          = PacketType.COMMON;
      pPacket.Command       = PacketCommand.DELIVER_OBJECT;

      pPacket.FromClassRoom = a_pClassRoom;

      pPacket.AddData( a_pDestination.SimpleItem );
      pPacket.AddData( aData           );
      pPacket.AddData( a_bRemoveMeFromDest );

      return Utils.Communication.SendToStateManager( pPacket );
    }


    /// <summary>
    /// Send opaque data in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Current classroom of sender.
    /// </param>
    /// <param name="a_pDestination">
    /// Destination of the message can be a class room or a session.
    /// </param>
    /// <param name="a_pObject">
    /// Object to send.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool SendObject( IClassRoom  a_pClassRoom,
                                    IItem       a_pDestination,
                                    object      a_pObject ) {
      return SendObject(a_pClassRoom,a_pDestination,a_pObject,true);
    }

    /// <summary>
    /// Send an object into the service.
    /// </summary>
    /// <param name="a_Object">
    /// Object to send.
    /// </param>
    /// <param name="a_Id">
    /// Id of the object.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    /// <remarks>It is important that object that is sent gets always serialized.</remarks>
    public virtual bool SendObjectToService( object a_Object, string a_Id ) {

      Packet pPacket = new Packet();
      byte[] aData = null;
      int    nSize = 0;

      if( a_Object == null )
        return false;

      if( a_Id == null )
        return false;

      // To binary first!
      Misc.Serialize( a_Object, ref aData, ref nSize );

      pPacket.Class         = PacketClass.SERVER;
      pPacket.Type          = PacketType.SERVICE;
      pPacket.Command       = PacketCommand.OBJECT;
       
      pPacket.FromClassRoom = Utils.Database.ClassRoomListInterface.GetClassRoomInterface( 0 );

      pPacket.AddData( a_Id            );
      pPacket.AddData( aData           );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Register as a service receiver.
    /// </summary>
    /// <param name="a_Id">
    /// Id of receiver.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool RegisterService( string a_Id ) {

      Packet pPacket = new Packet();

      if( a_Id == null )
        return false;

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.SERVICE;
      pPacket.Command     = PacketCommand.REGISTER_RECEIVER;
      pPacket.Operation   = StateOperation.INSERT;

      pPacket.AddData( a_Id         );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Unregister as a service receiver.
    /// </summary>
    /// <param name="a_Id">
    /// Id of receiver.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool UnRegisterService( string a_Id ) {

      Packet pPacket = new Packet();

      if( a_Id == null )
        return false;

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.SERVICE;
      pPacket.Command     = PacketCommand.REGISTER_RECEIVER;
      pPacket.Operation   = StateOperation.REMOVE;

      pPacket.AddData( a_Id         );

      return Utils.Communication.SendToStateManager( pPacket );
    }
      
    /// <summary>
    /// Set state to session object in the classroom.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Current classroom of the user.
    /// </param>
    /// <param name="a_pDestination">
    /// Destination for the state properties.
    /// </param>
    /// <param name="a_pProperties">
    /// Property bag containing information.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool SetState( IClassRoom a_pClassRoom,
                                  IItem a_pDestination,
                                  IPropertyBag a_pProperties ) {

      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      if( a_pDestination == null )
        return false;

      if( a_pProperties == null )
        return false;

      IStateList pStateList =
        Converting.PropertyBagToStateList( a_pProperties, StateOperation.INSERT );

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.COMMON;
      pPacket.Command     = PacketCommand.MODIFYSTATE;
      pPacket.Operation   = StateOperation.INSERT;

      pPacket.FromClassRoom = a_pClassRoom;

      pPacket.AddData( a_pDestination.SimpleItem );
      pPacket.AddData( pStateList       );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Remove state from object in the session.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Current classroom of user.
    /// </param>
    /// <param name="a_pDestination">
    /// Destination of the states.
    /// </param>
    /// <param name="a_pStateList">
    /// States to remove.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool RemoveState( IClassRoom  a_pClassRoom,
                                     IItem       a_pDestination,
                                     IStateList  a_pStateList ) {
      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      if( a_pDestination == null )
        return false;

      if( a_pStateList == null )
        return false;

      StateList pStateList = null;

      // First check is this statelist and if we need to make copy
      if( a_pStateList.GetType().Equals( typeof( STM.StateList ) ) ) {
        pStateList = (StateList)a_pStateList;
      }
      else {
        pStateList = StateModify.GetCopyAll( a_pStateList );
      }

      StateModify.SetOperation( pStateList, STM.Enums.StateOperation.REMOVE, true );

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.COMMON;
      pPacket.Command     = PacketCommand.MODIFYSTATE;
      pPacket.Operation   = StateOperation.REMOVE;

      pPacket.FromClassRoom = a_pClassRoom;

      pPacket.AddData( a_pDestination.SimpleItem );
      pPacket.AddData( pStateList       );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Remove state from object in the session.
    /// </summary>
    /// <param name="a_pClassRoom">
    /// Current classroom of user.
    /// </param>
    /// <param name="a_pDestination">
    /// Destination of the states to remove.
    /// </param>
    /// <param name="a_pProperties">
    /// Property bag containing information.
    /// </param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool RemoveState( IClassRoom  a_pClassRoom,
                                     IItem       a_pDestination,
                                     IPropertyBag  a_pProperties ) {
      Packet pPacket = new Packet();

      if( a_pClassRoom == null )
        return false;

      if( a_pDestination == null )
        return false;

      if( a_pProperties == null )
        return false;

      IStateList pStateList =
        Converting.PropertyBagToStateList( a_pProperties, StateOperation.REMOVE );

      pPacket.Class       = PacketClass.SERVER;
      pPacket.Type        = PacketType.COMMON;
      pPacket.Command     = PacketCommand.MODIFYSTATE;
      pPacket.Operation   = StateOperation.REMOVE;

      pPacket.FromClassRoom = a_pClassRoom;

      pPacket.AddData( a_pDestination.SimpleItem );
      pPacket.AddData( pStateList       );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Move service to a classroom & session.
    /// </summary>
    /// <param name="a_Service"></param>
    /// <param name="a_ToClassRoom"></param>
    /// <param name="a_ToSession"></param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool MoveService( IUser a_Service, IClassRoom a_ToClassRoom,
                                     ISession a_ToSession ) {

      Packet pPacket = new Packet();

      pPacket.Class = PacketClass.SERVER;
      pPacket.Type  =  PacketType.SERVICE;
      pPacket.Command = PacketCommand.MOVE_SERVICE;
      pPacket.Operation = StateOperation.INSERT;

      pPacket.FromClassRoom = null;

      pPacket.AddData( a_Service.Simple );
      pPacket.AddData( a_ToClassRoom.Simple );
      pPacket.AddData( a_ToSession.Simple );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Move service to a classroom & session.
    /// </summary>
    /// <param name="a_Service"></param>
    /// <param name="a_ToClassRoom"></param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool MoveService( IUser a_Service, IClassRoom a_ToClassRoom ) {

      Packet pPacket = new Packet();

      pPacket.Class = PacketClass.SERVER;
      pPacket.Type  =  PacketType.SERVICE;
      pPacket.Command = PacketCommand.MOVE_SERVICE;
      pPacket.Operation = StateOperation.INSERT;

      pPacket.FromClassRoom = null;

      pPacket.AddData( a_Service.Simple );
      pPacket.AddData( a_ToClassRoom.Simple );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Remove service from a classroom & session.
    /// </summary>
    /// <param name="a_Service"></param>
    /// <param name="a_ToClassRoom"></param>
    /// <param name="a_ToSession"></param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool RemoveService( IUser a_Service, IClassRoom a_ToClassRoom,
                                     ISession a_ToSession ) {

      Packet pPacket = new Packet();

      pPacket.Class = PacketClass.SERVER;
      pPacket.Type  =  PacketType.SERVICE;
      pPacket.Command = PacketCommand.MOVE_SERVICE;
      pPacket.Operation = StateOperation.REMOVE;

      pPacket.FromClassRoom = null;

      pPacket.AddData( a_Service.Simple );
      pPacket.AddData( a_ToClassRoom.Simple );
      pPacket.AddData( a_ToSession.Simple );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Remove service from a classroom & session.
    /// </summary>
    /// <param name="a_Service"></param>
    /// <param name="a_ToClassRoom"></param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool RemoveService( IUser a_Service, IClassRoom a_ToClassRoom ) {

      Packet pPacket = new Packet();

      pPacket.Class = PacketClass.SERVER;
      pPacket.Type  =  PacketType.SERVICE;
      pPacket.Command = PacketCommand.MOVE_SERVICE;
      pPacket.Operation = StateOperation.REMOVE;

      pPacket.FromClassRoom = null;

      pPacket.AddData( a_Service.Simple );
      pPacket.AddData( a_ToClassRoom.Simple );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Request list of services from the server.
    /// </summary>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool ListServices() {

      Packet pPacket = new Packet();

      pPacket.Class = PacketClass.SERVER;
      pPacket.Type  =  PacketType.SERVICE;
      pPacket.Command = PacketCommand.LIST_SERVICES;
      pPacket.Operation = StateOperation.UNSET;

      pPacket.FromClassRoom = null;

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Command to get a license.
    /// </summary>
    /// <param name="a_ProductId"></param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool GetLicense( string a_ProductId ) {
      if( a_ProductId == null )
        return false;

      Packet pPacket = new Packet();

      pPacket.Class = PacketClass.SERVER;
      pPacket.Type  =  PacketType.COMMON;
      pPacket.Command = PacketCommand.LICENSE;
      pPacket.Operation = StateOperation.QUERY;

      pPacket.FromClassRoom = null;

      pPacket.AddData( a_ProductId );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Command to release a license.
    /// </summary>
    /// <param name="a_ProductId"></param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool ReleaseLicense( string a_ProductId ) {
      if( a_ProductId == null )
        return false;

      Packet pPacket = new Packet();

      pPacket.Class = PacketClass.SERVER;
      pPacket.Type  =  PacketType.COMMON;
      pPacket.Command = PacketCommand.LICENSE;
      pPacket.Operation = StateOperation.REMOVE;

      pPacket.FromClassRoom = null;

      pPacket.AddData( a_ProductId );

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Query that are there licenses in the database.
    /// </summary>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool LicensesInDB() {

      Packet pPacket = new Packet();

      pPacket.Class = PacketClass.SERVER;
      pPacket.Type  =  PacketType.COMMON;
      pPacket.Command = PacketCommand.LICENSESINDB;
      pPacket.Operation = StateOperation.QUERY;

      pPacket.FromClassRoom = null;

      return Utils.Communication.SendToStateManager( pPacket );
    }

    /// <summary>
    /// Query current license count.
    /// </summary>
    /// <param name="a_ProductId"></param>
    /// <returns>
    /// Success or failure in the form bool.
    /// </returns>
    public virtual bool QueryLicenseCount( string a_ProductId ) {
      Packet pPacket = new Packet();

      pPacket.Class = PacketClass.SERVER;
      pPacket.Type  =  PacketType.COMMON;
      pPacket.Command = PacketCommand.LICENSECOUNTQUERY;
      pPacket.Operation = StateOperation.QUERY;

      pPacket.FromClassRoom = null;

      pPacket.AddData( a_ProductId );

      return Utils.Communication.SendToStateManager( pPacket );
    }


    #region Private Methods
    private void PropertyChanged( string a_strName, object a_oValue, bool a_bHidden,
                                  bool a_bRemoved ) {

      IPropertyBag pPropretyBag = new PropertyBag();
      bool bTrue                = true;

      pPropretyBag.Add( a_strName, a_oValue );
      pPropretyBag.Inherit      = true;

      int nCount                = Utils.Database.ClassRoomListInterface.Count;

      for( int i = 0; i < nCount; i++ ) {
        if( a_bHidden != bTrue && a_bRemoved != bTrue ) {
          this.SetState( Utils.Database.ClassRoomListInterface.GetClassRoomInterface( i ),
                         Utils.Communication.Me, pPropretyBag );
        }
        else {
          this.RemoveState( Utils.Database.ClassRoomListInterface.GetClassRoomInterface( i ),
                            Utils.Communication.Me, pPropretyBag );          
        }
      }
    }
    #endregion // Private Methods
  }
}
