using System;
using System.Threading;
using System.Collections;
using System.Threading;
using Logger;
using RawPacket;
using CMCCommon;
using CMC;
using STM;
using STM.Objects;

namespace STM
{
  /// <summary>
  /// Implementation of communication.
  /// </summary>
  internal partial class Communication : ICommunication, System.IDisposable
  {
    private const string MODULE_NAME = "STM";

    // Constructor
    public Communication()
    {
      Utils.AddResource(this);
      m_pStateManager = null;
      m_pMe = null;
      m_pRelayUser = null;
      m_bConnected = false;
      m_LoginStatus = STM.Enums.LoginStatus.Logged_Out;
      m_pDataBuffer = new ArrayList();
      m_pAddressTable = new Hashtable();
      m_iCurrentId = -1;
    }
 
    private void ReleaseResources()
    {
      Utils.RemoveResource(this);
    }

    #region Public properties
    // Public
    /// <summary>
    /// Communication interface for my own user.
    /// </summary>
    public virtual User Me
    {
      get
      {
        return m_pMe;
      }
      set
      {
        m_pMe = value;
      }
    }
    /// <summary>
    /// Communication interface for my own user.
    /// </summary>
    public virtual Relay MeAsRelay
    {
      get
      {
        return (this.Me as Relay);
      }
    }
    /// <summary>
    /// Tells whether this user is a server
    /// </summary>
    public virtual bool IAmServer
    {
      get
      {
        return ((this.Me != null) && (this.Me.Type == STM.Enums.UserType.SERVER));
      }
    }
    /// <summary>
    /// CommunicationInterface to the state manager
    /// </summary>
    public virtual User StateManager
    {
      get
      {
        return m_pStateManager;
      }
      set
      {
        m_pStateManager = value;
      }
    }
    /// <summary>
    /// The state of the connection
    /// </summary>
    public virtual bool Connected
    {
      get
      {
        return m_bConnected;
      }
      set
      {
        m_bConnected = value;
      }
    }
    /// <summary>
    /// Login status
    /// </summary>
    public virtual STM.Enums.LoginStatus LoginStatus
    {
      get
      {
        return m_LoginStatus;
      }
      set
      {
        Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Set login status to"+value);

        try
        {
          if (value != m_LoginStatus)
          {
            m_LoginStatus = value;
            STM.Utils.Events.RaiseLoginStatusChanged(value);
          }
        }
        catch (Exception pErr)
        {
          Logger.LoggerClient.Log.LogError(MODULE_NAME, "Login status error: " + pErr.ToString());
        }
      }
    }
    #endregion

    /// <summary>
    /// Start relay user operation mode
    /// </summary>
    /// <param name="a_User">The user the packet is for</param>
    public virtual void StartRelayUserOperation(STM.Objects.IUser a_User)
    {
      System.Threading.Monitor.Enter(a_User);
      User pUser = (a_User as User);
      m_pRelayUser = pUser;

      if (pUser == null || pUser.Parent == null)
      {
        m_pRelayUser = null;
        System.Threading.Monitor.Exit(a_User);
        throw new System.Exception("Not a relay user");
      }
    }
    /// <summary>
    /// End relay user operation mode
    /// </summary>
    /// <param name="a_User">The user the packet is for</param>
    public virtual void EndRelayUserOperation(STM.Objects.IUser a_User)
    {
      System.Threading.Monitor.Enter(a_User);

      try
      {
        if (!m_pRelayUser.Equals((a_User as User)))
        {
          throw new System.Exception("Not the same user");
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(a_User);
      }
      m_pRelayUser = null;

      System.Threading.Monitor.Exit(a_User);
    }
    #region Sending data
    // Sending data

    /// <summary>
    /// Sends data to the relay server
    /// </summary>
    /// <param name="a_pPacket">The packet to send</param>
    public virtual bool SendToStateManager(Packet a_pPacket)
    {
      if (STM.Utils.Communication.IAmServer == true)
      {
        // send to myself
        a_pPacket.PacketId = 0;
        a_pPacket.Sender = STM.Utils.Communication.Me;
        STM.Utils.ServerInterface.ProcessPacket(a_pPacket);
        return true;
      }

      if (m_pStateManager == null)
      {
        return false;
      }
      int iId = this.GetNextId();
      a_pPacket.PacketId = iId;
      User pRelayUser = m_pRelayUser;

      if (pRelayUser != null)
      {
        // set the from relay user
        a_pPacket.FromRelayUser = pRelayUser;
      }

      Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Sending packet to state manager" + a_pPacket);

      PerformanceTimer pApplicationTimer = PerformanceTimer.StartSend();
      STM.Utils.Camelot.Connection.SendDataTo(Converting.UserToAddressBag(m_pStateManager), a_pPacket.Data, (int) a_pPacket.DataLen);
      PerformanceTimer.SendEnded(this, pApplicationTimer);
      return true;
    }
    /// <summary>
    /// Sends packet to classroom
    /// </summary>
    /// <param name="a_pClassRoom">The classroom</param>
    /// <param name="a_pPacket">The packet to send</param>
    public virtual bool SendToClassRoom(STM.Objects.IClassRoom a_pClassRoom, Packet a_pPacket)
    {
      int iId = this.GetNextId();
      a_pPacket.PacketId = iId;

      Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Sending packet to classroom"
        + a_pClassRoom + a_pPacket);

      PerformanceTimer pApplicationTimer = PerformanceTimer.StartSend();
      STM.Utils.Camelot.Connection.SendDataTo(Converting.ClassRoomToAddressBag(a_pClassRoom, false), a_pPacket.Data, (int) a_pPacket.DataLen);
      PerformanceTimer.SendEnded(this, pApplicationTimer);
      return true;
    }
    /// <summary>
    /// Sends packet to session
    /// </summary>
    /// <param name="a_pClassRoom">The classroom</param>
    /// <param name="a_pSession">The session</param>
    /// <param name="a_pPacket">The packet which the data is added to</param>
    public virtual bool SendToSession(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, Packet a_pPacket)
    {
      int iId = this.GetNextId();
      a_pPacket.PacketId = iId;

      Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Sending packet to session"
        + a_pClassRoom + a_pSession + a_pPacket);

      PerformanceTimer pApplicationTimer = PerformanceTimer.StartSend();
      STM.Utils.Camelot.Connection.SendDataTo(Converting.SessionToAddressBag(a_pClassRoom, a_pSession, false), a_pPacket.Data, (int) a_pPacket.DataLen);
      PerformanceTimer.SendEnded(this, pApplicationTimer);
      return true;
    }
    /// <summary>
    /// Sends packet to single user
    /// </summary>
    /// <param name="a_pUser">The user to sent it to</param>
    /// <param name="a_pRawPacket">The packet to send</param>
    public virtual bool SendToUser(STM.Objects.IUser a_pUser, RawPacketSTM a_pRawPacket)
    {
      int iId = this.GetNextId();
      a_pRawPacket.PacketId = iId;

      string strInfo = "";
      for (int iProp = 0; iProp < a_pRawPacket.Count; ++iProp)
      {
        Property prop = a_pRawPacket.GetAt(iProp);
        strInfo += Convert.ToString(prop.Type) 
          + "=" + Convert.ToString(prop.Value) + " ";
      }
      Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Sending raw packet to user"
        + a_pUser + a_pRawPacket.PacketId + strInfo);

      PerformanceTimer pApplicationTimer = PerformanceTimer.StartSend();
      STM.Utils.Camelot.Connection.SendDataTo(Converting.UserToAddressBag(a_pUser), a_pRawPacket.Data, (int) a_pRawPacket.DataLen);
      PerformanceTimer.SendEnded(this, pApplicationTimer);
      return true;
    }
    /// <summary>
    /// Sends packet to single user
    /// </summary>
    /// <param name="a_pUser">The user to sent it to</param>
    /// <param name="a_pPacket">The packet to send</param>
    public virtual bool SendToUser(STM.Objects.IUser a_pUser, Packet a_pPacket)
    {
      int iId = this.GetNextId();
      a_pPacket.PacketId = iId;

      Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Sending packet to user"
        + a_pUser + a_pPacket);

      PerformanceTimer pApplicationTimer = PerformanceTimer.StartSend();
      STM.Utils.Camelot.Connection.SendDataTo(Converting.UserToAddressBag(a_pUser), a_pPacket.Data, (int) a_pPacket.DataLen);
      PerformanceTimer.SendEnded(this, pApplicationTimer);
      return true;
    }
    /// <summary>
    /// Sends packet to all
    /// </summary>
    /// <param name="a_pPacket">The packet to send</param>
    public virtual bool SendToAll(Packet a_pPacket)
    {
      PerformanceTimer pApplicationTimer;
      CMCCommon.CMCAddressBag pAddress = new CMCCommon.CMCAddressBag();
      pAddress.CCMAddGroup(string.Format("{0}", CMCCommon.CMCCommonDefs.CMC_GROUP_ALL));

      int iId = this.GetNextId();
      a_pPacket.PacketId = iId;
      Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Sending packet to everyone" + a_pPacket);

      pApplicationTimer = PerformanceTimer.StartSend();
      STM.Utils.Camelot.Connection.SendDataTo(pAddress, a_pPacket.Data, (int) a_pPacket.DataLen);
      PerformanceTimer.SendEnded(this, pApplicationTimer);
      return true;
    }
    /// <summary>
    /// Sends raw packet to all
    /// </summary>
    /// <param name="a_pRawPacket">The RAW packet to send</param>
    public bool SendToAll(RawPacketSTM a_pRawPacket)
    {
      PerformanceTimer pApplicationTimer;
      CMCCommon.CMCAddressBag pAddress = new CMCCommon.CMCAddressBag();
    
      pAddress.CCMAddGroup(string.Format("{0}", CMCCommon.CMCCommonDefs.CMC_GROUP_ALL));

      int iId = this.GetNextId();
      a_pRawPacket.PacketId = iId;
      Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Sending raw packet to all");

      pApplicationTimer = PerformanceTimer.StartSend();
      STM.Utils.Camelot.Connection.SendDataTo(pAddress, a_pRawPacket.Data, (int) a_pRawPacket.DataLen);
      PerformanceTimer.SendEnded(this, pApplicationTimer);
      return true;
    }
    /// <summary>
    /// Sends data to item
    /// </summary>
    /// <param name="a_pClassRoom">The classroom this item should be searched for</param>
    /// <param name="a_pDestination">The state list object (classroom/session/user)</param>
    /// <param name="a_pPacket">The data to send</param>
    public virtual bool Send(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IItem a_pDestination, Packet a_pPacket)
    {
      int iId = this.GetNextId();
      a_pPacket.PacketId = iId;

      Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Sending packet to multiple destination"
        + a_pClassRoom + a_pPacket);

      PerformanceTimer pApplicationTimer = PerformanceTimer.StartSend();
      STM.Utils.Camelot.Connection.SendDataTo(Converting.ItemToAddressBag(a_pClassRoom, a_pDestination, false), a_pPacket.Data, (int) a_pPacket.DataLen);
      PerformanceTimer.SendEnded(this, pApplicationTimer);
      return true;
    }	
    /// <summary>
    /// Sends data to list of users
    /// </summary>
    /// <param name="a_pUsers">List of users</param>
    /// <param name="a_pPacket">The data to send</param>
    public virtual bool SendToList(STM.Objects.IUserList a_pUsers, Packet a_pPacket)
    {
      int iId = this.GetNextId();
      a_pPacket.PacketId = iId;

      Logger.LoggerClient.Log.LogInformation(MODULE_NAME, "Sending packet to multiple destination"
        + a_pUsers + a_pPacket);

      PerformanceTimer pApplicationTimer = PerformanceTimer.StartSend();
      STM.Utils.Camelot.Connection.SendDataTo(Converting.UserListToAddressBag(a_pUsers, false), a_pPacket.Data, (int) a_pPacket.DataLen);
      PerformanceTimer.SendEnded(this, pApplicationTimer);
      return true;
    }	
    /// <summary>
    /// Sends classroom update to all users in the classroom
    /// </summary>
    /// <param name="a_pClassRoom">The classroom that is updated</param>
    /// <param name="a_StateOperation">Create/update/delete</param>
    /// <returns>Success/failure</returns>
    public virtual bool SendClassRoomUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Enums.StateOperation a_StateOperation)
    {
      if (this.Me.Type != STM.Enums.UserType.SERVER)
      {
        // only the server updates classrooms
        return false;
      }
      Packet pPacket = new Packet();
      // set the packet header information
      pPacket.Class = STM.Enums.PacketClass.CLIENT;
      pPacket.Type = STM.Enums.PacketType.DATABASE;
      pPacket.Command = STM.Enums.PacketCommand.CLASSROOM;
      pPacket.Operation = a_StateOperation;

      // create the packet with minimal user information
      pPacket.AddData(a_pClassRoom.Simple);

      // send to all user in the classroom
      return this.SendToClassRoom(a_pClassRoom, pPacket);
    }

    /// <summary>
    /// Send classroom session state update
    /// </summary>
    /// <param name="a_pClassRoom">The classroom the session belongs to</param>
    /// <param name="a_pSession">The session that is updated</param>
    /// <param name="a_StateOperation">Create/update/delete</param>
    /// <returns>Success/failure</returns>
    public virtual bool SendClassRoomSessionUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Enums.StateOperation a_StateOperation)
    {
      if (this.Me.Type != STM.Enums.UserType.SERVER)
      {
        // only the server updates classrooms
        return false;
      }
      Packet pPacket = new Packet();
      // set the packet header information
      pPacket.Class = STM.Enums.PacketClass.CLIENT;
      pPacket.Type = STM.Enums.PacketType.DATABASE;
      pPacket.Command = STM.Enums.PacketCommand.CLASSROOM_SESSION;
      pPacket.Operation = a_StateOperation;
      // create the packet with minimal user information
      pPacket.AddData(a_pClassRoom.Simple);
      pPacket.AddData(a_pSession.Simple);

      // send to all user in the classroom
      return this.SendToClassRoom(a_pClassRoom, pPacket);
    }

    /// <summary>
    /// Sends classroom user update to the users in the classroom
    /// </summary>
    /// <param name="a_pClassRoom">The classroom the user belongs to</param>
    /// <param name="a_pUser">The user that is updated</param>
    /// <param name="a_StateOperation">Create/update/delete</param>
    /// <returns>Success/failure</returns>
    public virtual bool SendClassRoomUserUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, STM.Enums.StateOperation a_StateOperation)
    {
      bool bVisibilityChanged = false;

      if (this.Me.Type != STM.Enums.UserType.SERVER)
      {
        // only the server updates classrooms
        return false;
      }

      if (a_pUser.UpdateInfo.IsVisible == false)
      {
        // Create/delete or visibility has changed
        bVisibilityChanged = true;
      }

      IClassRoom pOrigClassRoom = STM.Utils.Database.GetItem(a_pClassRoom, a_pClassRoom) as IClassRoom;

      if (pOrigClassRoom != null)
      {
        IUserList pAllUsers = null;
        IUserList pRemoveList = null;
        IUserUpdates pNoStates = new NoUserStates();

        if (!bVisibilityChanged)
        {
          pAllUsers = pOrigClassRoom.UserListInterface;
          // only send to those who are visible regardless of states
          pRemoveList = pAllUsers.GetVisibleList(pNoStates);

          if (pRemoveList.Count != 0)
          {
            Packet pVisiblePacket = new Packet();
            // set the packet header information
            pVisiblePacket.Class = STM.Enums.PacketClass.CLIENT;
            pVisiblePacket.Type = STM.Enums.PacketType.DATABASE;
            pVisiblePacket.Command = STM.Enums.PacketCommand.CLASSROOM_USER;
            pVisiblePacket.Operation = a_StateOperation;
            pVisiblePacket.AddData(a_pClassRoom.Simple);
            pVisiblePacket.AddData(a_pUser.UpdateInfo.FilterStates(pNoStates));
            //give the update to all remaining from the target classroom
            pRemoveList = pRemoveList.Subtract(a_pUser);

            // send to all user in the classroom
            this.SendToList(pRemoveList, pVisiblePacket);
          }
        }

        Packet pPacket = new Packet();
        // set the packet header information
        pPacket.Class = STM.Enums.PacketClass.CLIENT;
        pPacket.Type = STM.Enums.PacketType.DATABASE;
        pPacket.Command = STM.Enums.PacketCommand.CLASSROOM_USER;
        pPacket.Operation = a_StateOperation;
        // create the packet with minimal user information
        pPacket.AddData(a_pClassRoom.Simple);
        pPacket.AddData(a_pUser);

        if (!bVisibilityChanged)
        {
          // the rest of the classroom gets all the information
          pAllUsers = pAllUsers.Subtract(pRemoveList);

          return this.SendToList(pAllUsers, pPacket);
        }
        else
        {
          // send to the user only
          return this.SendToUser(a_pUser, pPacket);
        }
      }
      return false;
    }
    /// <summary>
    /// Sends classroom state update to all users in the classroom
    /// </summary>
    /// <param name="a_pClassRoom">The classroom that is updated</param>
    /// <param name="a_pStateList">The states</param>
    /// <param name="a_pRequester">The requester</param>
    /// <returns>Success/failure</returns>
    public virtual bool SendClassRoomStateUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IStateList a_pStateList, STM.Objects.IItem a_pRequester)
    {
      if (this.Me.Type != STM.Enums.UserType.SERVER)
      {
        // only the server updates classrooms
        return false;
      }
      Packet pPacket = new Packet();
      // set the packet header information
      pPacket.Class = STM.Enums.PacketClass.CLIENT;
      pPacket.Type = STM.Enums.PacketType.DATABASE;
      pPacket.Command = STM.Enums.PacketCommand.CLASSROOM_STATE;
      pPacket.AddData(a_pClassRoom.Simple);
      pPacket.AddData(a_pStateList);

      if (a_pRequester != null)
      {
        pPacket.AddData(a_pRequester.SimpleItem);
      }

      return this.SendToClassRoom(a_pClassRoom, pPacket);
    }
    /// <summary>
    /// Sends session user update
    /// </summary>
    /// <param name="a_pClassRoom">The classroom that is updated</param>
    /// <param name="a_StateOperation">Create/update/delete</param>
    /// <returns>Success/failure</returns>
    public virtual bool SendSessionUserUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IUser a_pUser, STM.Enums.StateOperation a_StateOperation)
    {
      bool bVisibilityChanged = false;

      if (this.Me.Type != STM.Enums.UserType.SERVER)
      {
        // only the server updates classrooms
        return false;
      }
      if (a_pUser.UpdateInfo.IsVisible == false)
      {
        // Create/delete or visibility has changed
        bVisibilityChanged = true;
      }

      Packet pPacket = new Packet();
      // set the packet header information
      pPacket.Class = STM.Enums.PacketClass.CLIENT;
      pPacket.Type = STM.Enums.PacketType.DATABASE;
      pPacket.Command = STM.Enums.PacketCommand.SESSION_USER;
      pPacket.Operation = a_StateOperation;
      // create the packet with minumal user information
      pPacket.AddData(a_pClassRoom.Simple);
      pPacket.AddData(a_pSession.Simple);
      pPacket.AddData(a_pUser.Simple);

      if (!bVisibilityChanged)
      {
        // give all the information to the whole session
        return this.SendToSession(a_pClassRoom, a_pSession, pPacket);
      }
      else
      {
        // send to the target only
        return this.SendToUser(a_pUser, pPacket);
      }
    }

    /// <summary>
    /// Sends session state update to all users in the session
    /// </summary>
    /// <param name="a_pClassRoom">The classroom the session belongs to</param>
    /// <param name="a_pSession">The session that is updated</param>
    /// <param name="a_pStateList">The states</param>
    /// <param name="a_pRequester">The requester</param>
    /// <returns>Success/failure</returns>
    public virtual bool SendSessionStateUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession,  STM.Objects.IStateList a_pStateList, STM.Objects.IItem a_pRequester)
    {
      if (this.Me.Type != STM.Enums.UserType.SERVER)
      {
        // only the server updates classrooms
        return false;
      }
      Packet pPacket = new Packet();
      // set the packet header information
      pPacket.Class = STM.Enums.PacketClass.CLIENT;
      pPacket.Type = STM.Enums.PacketType.DATABASE;
      pPacket.Command = STM.Enums.PacketCommand.SESSION_STATE;
      pPacket.AddData(a_pClassRoom.Simple);
      pPacket.AddData(a_pSession.Simple);
      pPacket.AddData(a_pStateList);

      if (a_pRequester != null)
      {
        pPacket.AddData(a_pRequester.SimpleItem);
      }

      return this.SendToSession(a_pClassRoom, a_pSession, pPacket);
    }
    
    /// <summary>
    /// Send user state update to the users in the classroom
    /// </summary>
    /// <param name="a_pClassRoom">The classroom the user belongs to</param>
    /// <param name="a_pUser">The user that is updated</param>
    /// <param name="a_pStateList">The states</param>
    /// <param name="a_pRequester">The requester</param>
    /// <returns>Success/failure</returns>
    public virtual bool SendUserStateUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, STM.Objects.IStateList a_pStateList, STM.Objects.IItem a_pRequester)
    {
      if (this.Me.Type != STM.Enums.UserType.SERVER)
      {
        // only the server updates classrooms
        return false;
      }
      Packet pPacket = new Packet();
      // set the packet header information
      pPacket.Class = STM.Enums.PacketClass.CLIENT;
      pPacket.Type = STM.Enums.PacketType.DATABASE;
      pPacket.Command = STM.Enums.PacketCommand.USER_STATE;
      pPacket.AddData(a_pClassRoom.Simple);
      pPacket.AddData(a_pUser.Simple);
      pPacket.AddData(a_pStateList);
        
      if (a_pRequester != null)
      {
        pPacket.AddData(a_pRequester.SimpleItem);
      }

      UserList pInformAll;
      int iID = this.GetNextId();

      pPacket.PacketId = iID;

      Logger.LoggerClient.Log.LogInformation(MODULE_NAME,
        "Sending full state update to those who are allowed"
        + a_pClassRoom + pPacket);

      pInformAll = new UserList();

      // give all the information to those which can see it
      if (a_pUser.UpdateInfo.IsVisible == true)
      {
        int iCount = a_pClassRoom.UserListInterface.Count;

        for (int iUser = 0; iUser < iCount; iUser++)
        {
          IUser pUser = a_pClassRoom.UserListInterface.GetUserInterface(iUser);
          
          if (pUser.Parent != null)
          {
            // informer has state information for everyone
            pInformAll.AddUser(pUser as User);
          }
          else if (pUser.UpdateInfo.UserStates)
          {
            // informee has state information for everyone
            pInformAll.AddUser(pUser as User);
          }
        }
      }
      if (a_pUser.UpdateInfo.OwnStates)
      {
        // user has own state update for itself
        pInformAll.AddUser(a_pUser as User);
      }
      this.SendToList(pInformAll, pPacket);

      // and only visible parts of the state eg. username for rest of the people
      // if the user himself/herself is visible
      if (a_pUser.UpdateInfo.IsVisible == true)
      {
        pPacket = new Packet();
        // set the packet header information
        pPacket.Class = STM.Enums.PacketClass.CLIENT;
        pPacket.Type = STM.Enums.PacketType.DATABASE;
        pPacket.Command = STM.Enums.PacketCommand.USER_STATE;

        StateList pVisibleList = StateModify.GetOnlyVisible(a_pStateList);

        if (pVisibleList.Count == 0)
        {
          // no visible states
          return true;
        }

        pPacket.AddData(a_pClassRoom.Simple);
        pPacket.AddData(a_pUser.Simple);
        pPacket.AddData(pVisibleList);
      
        if (a_pRequester != null)
        {
          pPacket.AddData(a_pRequester.SimpleItem);
        }

        iID = this.GetNextId();
        pPacket.PacketId = iID;
      
        IUserList pInformRest = a_pClassRoom.UserListInterface.Subtract(pInformAll);

        if (pInformRest.Count == 0)
        {
          return true;
        }

        Logger.LoggerClient.Log.LogInformation(MODULE_NAME,
          "Sending partial state update to rest"
          + a_pClassRoom + pPacket);

        this.SendToList(pInformRest, pPacket);
      }	
      return true;
    }
    /// <summary>
    /// Send classroom to user
    /// </summary>
    /// <param name="a_pClassRoom">The classroom the user belongs to</param>
    /// <param name="a_pUser">The user that is updated</param>
    /// <param name="a_StateOperation">Create/update/delete</param>
    /// <returns>Success/failure</returns>
    public virtual bool SendClassRoomUpdateToUser(STM.Objects.IClassRoom a_pClassRoom, 
      STM.Objects.IUser a_pUser, STM.Enums.StateOperation a_StateOperation)
    {
      if (this.Me.Type != STM.Enums.UserType.SERVER)
      {
        // only the server updates classrooms
        return false;
      }

      if (a_StateOperation != STM.Enums.StateOperation.DELETE)
      {
        string [] strParameters = { "SendClassRoomUpdateToUser is not intended to be for anything but DELETE" };
        Logger.LoggerClient.Log.LogError(MODULE_NAME, strParameters);
        return false;
      }

      Packet pPacket = new Packet();
      // set the packet header information
      pPacket.Type = STM.Enums.PacketType.DATABASE;
      pPacket.Command = STM.Enums.PacketCommand.CLASSROOM;
      pPacket.Class = STM.Enums.PacketClass.CLIENT;
      pPacket.Operation = STM.Enums.StateOperation.DELETE;
      pPacket.AddData(a_pClassRoom.Simple);

      // send to one user in the classroom
      return this.SendToUser(a_pUser, pPacket);
    }
    /// <summary>
    /// Send classroom session update to user
    /// </summary>
    /// <param name="a_pClassRoom">The classroom the user belongs to</param>
    /// <param name="a_pSession">The session that is sent</param>
    /// <param name="a_pUser">The user that the update is sent to </param>
    /// <param name="a_StateOperation">Create/update/delete</param>
    /// <returns>Success/failure</returns>
    public virtual bool SendClassRoomSessionUpdateToUser(STM.Objects.IClassRoom a_pClassRoom,
      STM.Objects.ISession a_pSession, STM.Objects.IUser a_pUser, STM.Enums.StateOperation a_StateOperation)
    {
      bool bIncludeAll = true;
      if (this.Me.Type != STM.Enums.UserType.SERVER)
      {
        // only the server updates classrooms
        return false;
      }

      Packet pPacket = new Packet();
      // set the packet header information
      pPacket.Type = STM.Enums.PacketType.DATABASE;
      pPacket.Command = STM.Enums.PacketCommand.CLASSROOM_SESSION;
      pPacket.Class = STM.Enums.PacketClass.CLIENT;
      pPacket.Operation = a_StateOperation;
      pPacket.AddData(a_pClassRoom.Simple);
      if (a_StateOperation == STM.Enums.StateOperation.CREATE)
      {
        // since we are creating the whole thing, send all by ourself
        Session pOrigSession = (a_pSession as Session);

        // create with id and the list in it
        Session pMySession = new Session(pOrigSession.SessionId, pOrigSession.SessionType);
        pMySession.States = StateModify.GetCopyAll(pOrigSession.States);

        // copy the list
        UserList pOrigList = pOrigSession.m_pUserList;
        User pUser = null;

        int iCount = pOrigList.Count;

        for (int iUser = 0; iUser < iCount; ++iUser)
        {
          pOrigList.GetUser(iUser, ref pUser);

          if ((pUser.Equals(a_pUser) == false)
            && (pUser.UpdateInfo.IsVisible == bIncludeAll))
          {
            // simple added, it is enough for create
            pMySession.m_pUserList.AddUser(pUser.ToSimple());
          }
        }
        // the copy has double locking, but we have basically a fresh one
        pPacket.AddData(pMySession.ToUpdate(a_pUser.UpdateInfo, null));
      }
      else
      {
        pPacket.AddData(a_pSession.Simple);
      }
      // send to one user in the classroom
      return this.SendToUser(a_pUser, pPacket);
    }

    #endregion
    /// <summary>
    /// Modifies the address table
    /// </summary>
    /// <param name="a_Address">The address modified</param>
    /// <param name="a_Value">The modification to reference counting</param>
    private void ModifyAddressTable(CMCCommon.CMCClientAddress a_Address, int a_Value)
    {
      CMCCommon.CMCAddressBag pAddressBag = new CMCCommon.CMCAddressBag();
      pAddressBag.CCMAdd(a_Address);
      this.ModifyAddressTable(pAddressBag, a_Value);
    }
    /// <summary>
    /// Modifies the reference counts of the addresses in the bag
    /// </summary>
    /// <param name="a_Addresses">The addresses modified</param>
    /// <param name="a_Value">The modification to reference counting</param>
    private void ModifyAddressTable(CMCCommon.CMCAddressBag a_Addresses, int a_Value)
    {
      foreach (CMCCommon.CMCClientAddress pAddress in a_Addresses.Addresses)
      {
        object pHashKey = pAddress.GetHashCode();
        int iCount = (m_pAddressTable.ContainsKey(pHashKey) ? (int)m_pAddressTable[pHashKey] : 0) + a_Value;
        if (iCount > 0)
          m_pAddressTable[pHashKey] = iCount;
        else
          m_pAddressTable.Remove(pHashKey);
      }
    }
    /// <summary>
    /// Checks whether the address table contains this address
    /// </summary>
    /// <param name="a_Address">The address</param>
    /// <returns>Success/failure</returns>
    private bool AddressTableContains(CMCCommon.CMCClientAddress a_Address)
    {
      object pHashKey = a_Address.GetHashCode();
      return m_pAddressTable.ContainsKey(pHashKey);
    }
    /// <summary>
    /// Returns next packet id
    /// </summary>
    /// <returns>The id</returns>
    private int GetNextId()
    {
      return ++m_iCurrentId;
    }
    /// <summary>
    /// Releases the resources
    /// </summary>
    protected virtual void Dispose(bool a_bDisposing)
    {
      if (a_bDisposing)
      {
        this.ReleaseResources();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      System.GC.SuppressFinalize(this);
    }
      
    // Member variables
    private User m_pStateManager;
    private User m_pMe;
    private User m_pRelayUser;
    private bool m_bConnected;
    private STM.Enums.LoginStatus m_LoginStatus;
    private int m_iCurrentId;
    private System.Collections.ArrayList m_pDataBuffer;
    private System.Collections.Hashtable m_pAddressTable;
  }
}
