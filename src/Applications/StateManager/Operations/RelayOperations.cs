/*
 * Asks the state manager to create or remove relay users by sending RELAY packets. Both requests
 * use the CREATE_USER command and differ only in SOP_ADD versus SOP_DELETE. Marking the start and
 * end of a relay user's operation is delegated to Utils.Communication. Unlike most operation
 * classes, these packets set no source classroom.
 */
using System;
using STM.Events;
using STM.Objects;

namespace STM
{
  public class RelayOperations : STM.OperationInterfaces.IRelayOperations, IDisposable
  {

    public virtual STM.Events.IRelayEvents Events
    {
      get { return Utils.Events; }
    }

    /// <summary>
    /// The payload is the user type followed by the domain postfix, and the postfix may be null.
    /// </summary>
    public virtual void CreateUser(STM.Enums.UserType a_Type, string a_DomainPostfix)
    {
      Packet l_Packet = new Packet();
      
      l_Packet.Class     = Enums.PacketClass.SERVER;
      l_Packet.Type      = Enums.PacketType.RELAY;
      l_Packet.Command   = Enums.PacketCommand.CREATE_USER;
      l_Packet.Operation = Enums.StateOperation.SOP_ADD;

      l_Packet.AddData(a_Type); 
      l_Packet.AddData(a_DomainPostfix); 

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// Same as the two-argument overload, with a null domain postfix.
    /// </summary>
    public virtual void CreateUser(STM.Enums.UserType a_Type)
    {
      this.CreateUser(a_Type, null);
    }

    /// <summary>
    /// The payload is the whole IUser object, not a SimpleItem, and it is not null-checked.
    /// </summary>
    public virtual void RemoveUser(IUser a_User)
    {
      Packet l_Packet = new Packet();
      
      l_Packet.Class     = Enums.PacketClass.SERVER;
      l_Packet.Type      = Enums.PacketType.RELAY;
      l_Packet.Command   = Enums.PacketCommand.CREATE_USER;
      l_Packet.Operation = Enums.StateOperation.SOP_DELETE;

      l_Packet.AddData(a_User); 
      Utils.Communication.SendToStateManager( l_Packet );
    }
    
    /// <summary>
    /// Start and end calls are passed straight to Communication; this class keeps no state between
    /// them.
    /// </summary>
    public virtual void StartUserOperation(IUser a_RelayUser)
    {
      Utils.Communication.StartRelayUserOperation( a_RelayUser );
    }

    public virtual void EndUserOperation(IUser a_RelayUser)
    {
      Utils.Communication.EndRelayUserOperation( a_RelayUser );
    }

    #region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      this.Dispose(true);

      // Stop the finalization queue from calling the destructor on this object.
      System.GC.SuppressFinalize(this);
    }

    #endregion
  }
}
