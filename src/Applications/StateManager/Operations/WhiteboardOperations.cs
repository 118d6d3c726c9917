using System;
using STM.Events;
using STM.Objects;

namespace STM
{
  /// <summary>
  /// Start and Stop share the START command, and Join and Leave share JOIN. SOP_ADD versus
  /// SOP_DELETE picks the direction.
  /// </summary>
  class WhiteboardOperations : STM.OperationInterfaces.IWhiteboardOperations, IDisposable
  {
    #region IWhiteboardOperations Members 
 
    /// <summary>
    /// Start a Whiteboard
    /// </summary>
    /// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
    /// <param name="a_pDestination">The item to Whiteboard this command.</param>
    public virtual void Start(IClassRoom a_pClassRoom, IItem a_pDestination)
    {
      // No argument checks: a null destination throws NullReferenceException at SimpleItem.
      Packet l_Packet = new Packet();
      
      l_Packet.Class      = Enums.PacketClass.SERVER;
      l_Packet.Type       = Enums.PacketType.WHITEBOARD;
      l_Packet.Command    = Enums.PacketCommand.START;
      l_Packet.Operation  = Enums.StateOperation.SOP_ADD;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_pDestination.SimpleItem);

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// Stop a Whiteboard
    /// </summary>
    /// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
    /// <param name="a_pDestination">The item to Whiteboard this command.</param>
    public virtual void Stop(IClassRoom a_pClassRoom, IItem a_pDestination)
    {
      Packet l_Packet = new Packet();
      
      l_Packet.Class      = Enums.PacketClass.SERVER;
      l_Packet.Type       = Enums.PacketType.WHITEBOARD;
      l_Packet.Command    = Enums.PacketCommand.START;
      l_Packet.Operation  = Enums.StateOperation.SOP_DELETE;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_pDestination.SimpleItem);

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// Join a Whiteboard
    /// </summary>
    /// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
    /// <param name="a_pDestination">The item to Whiteboard this command.</param>
    public virtual void Join(IClassRoom a_pClassRoom, IItem a_pDestination)
    {
      Packet l_Packet = new Packet();
      
      l_Packet.Class      = Enums.PacketClass.SERVER;
      l_Packet.Type       = Enums.PacketType.WHITEBOARD;
      l_Packet.Command    = Enums.PacketCommand.JOIN;
      l_Packet.Operation  = Enums.StateOperation.SOP_ADD;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_pDestination.SimpleItem);

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// Leave a Whiteboard
    /// </summary>
    /// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
    /// <param name="a_pDestination">The item to Whiteboard this command.</param>
    public virtual void Leave(IClassRoom a_pClassRoom, IItem a_pDestination)
    {
      Packet l_Packet = new Packet();
      
      l_Packet.Class      = Enums.PacketClass.SERVER;
      l_Packet.Type       = Enums.PacketType.WHITEBOARD;
      l_Packet.Command    = Enums.PacketCommand.JOIN;
      l_Packet.Operation  = Enums.StateOperation.SOP_DELETE;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_pDestination.SimpleItem);

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// Local overload. It is not virtual and sends no packet; each entry goes to Camelot with a
    /// null classroom and destination. Entries are read by index from 0 to Count - 1, and a null
    /// bag throws at Count.
    /// </summary>
    public void SetProperty(IPropertyBag a_pProperties)
    {
      string l_Name = null;
      object l_Value = null;
      int i, count;

      count = a_pProperties.Count;

      for(i=0; i < count; i++)
      {
        a_pProperties.Get(i, ref l_Name, ref l_Value);
        Utils.Camelot.Whiteboard.WhiteboardSetProperty(null, null, l_Name, l_Value);
      }
    }


    /// <summary>
    /// Set a Whiteboard property
    /// </summary>
    /// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
    /// <param name="a_pDestination">The item to Whiteboard this command.</param>
    public virtual void SetProperty(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pProperties)
    {
      // Remote overload. The whole bag travels in one PROPERTIES packet instead of entry by entry.
      Packet l_Packet = new Packet();
      
      l_Packet.Class      = Enums.PacketClass.SERVER;
      l_Packet.Type       = Enums.PacketType.WHITEBOARD;
      l_Packet.Command    = Enums.PacketCommand.PROPERTIES;
      l_Packet.Operation  = Enums.StateOperation.SOP_ADD;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_pDestination.SimpleItem);
      l_Packet.AddData(a_pProperties);

      Utils.Communication.SendToStateManager( l_Packet );
    }
    
    public virtual IWhiteboardEvents Events
    {
      get { return Utils.Events; }
    }
    #endregion

#region IDisposable Members

    /// <summary>
    /// Nothing to release; subclasses can override.
    /// </summary>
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
