/*
 * Sends file requests to the state manager as packets and passes share requests straight to
 * Utils.Camelot.File. The file requests are send, get, watch folder and listen folder. Each
 * packet-building method sets class SERVER and type FILE, then a command and an operation. Each
 * add/remove pair uses the same command and payload and differs only in SOP_ADD versus SOP_DELETE.
 * If a required argument is null, the packet methods return without sending anything. Disposing
 * the object closes Camelot's file transfer, so keep the instance alive while transfers are still
 * needed.
 */
using System;
using CMC.FileUtility;
using STM.Events;
using STM.Objects;
using CMCCommon;

namespace STM
{
  class FileOperations : STM.OperationInterfaces.IFileOperations, IDisposable
  {
    #region IFileOperations Members
    /// <summary>
    /// Returns the shared Utils.Events object, the same one every operation class in this group
    /// returns, typed here as its file-event interface.
    /// </summary>
    public virtual IFileEvents Events
    {
      get { return Utils.Events; }
    }


    /// <summary>
    /// Queues an outgoing transfer of a_File to a_RemotePath on a_Dest. The payload goes in this
    /// order: destination SimpleItem, local file, remote path, serialized tag, property bag. The
    /// method returns nothing, so the caller does not learn whether the state manager accepted the
    /// packet.
    /// </summary>
    public virtual void Send( 
      IClassRoom         a_Classroom, 
      IItem              a_Dest, 
      string             a_File, 
      string             a_RemotePath,
      object             a_Tag,
      IPropertyBag       a_Properties )
    {
      Packet l_Packet = new Packet();
      // Misc.Serialize writes the serialized length into this variable by reference; nothing here
      // reads it afterwards.
      int size = 0;

      // a_Tag and a_Properties are not checked, so they may be null and are added to the packet as
      // they are.
      if(a_Classroom == null || a_Dest == null || a_File == null || a_RemotePath == null)
        return;

      l_Packet.Class      = STM.Enums.PacketClass.SERVER;
      l_Packet.Type       = STM.Enums.PacketType.FILE;
      l_Packet.Command    = STM.Enums.PacketCommand.SENDFILE;
      l_Packet.Operation  = STM.Enums.StateOperation.SOP_ADD;

      l_Packet.FromClassRoom = a_Classroom;
      l_Packet.AddData(a_Dest.SimpleItem);
      l_Packet.AddData(a_File);
      l_Packet.AddData(a_RemotePath);
      l_Packet.AddData( Misc.Serialize( a_Tag, ref size ) );
      l_Packet.AddData(a_Properties);

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// Uses the same SENDFILE command as Send but with SOP_UPDATE. The payload carries no property
    /// bag, so the serialized tag is the last data item.
    /// </summary>
    public virtual void Get( 
      IClassRoom a_Classroom, 
      IItem      a_Dest, 
      string     a_File, 
      string     a_RemotePath, 
      object     a_Tag)
    {
      Packet l_Packet = new Packet();
      int size = 0;

      if(a_Classroom == null || a_Dest == null || a_File == null || a_RemotePath == null)
        return;

      l_Packet.Class      = STM.Enums.PacketClass.SERVER;
      l_Packet.Type       = STM.Enums.PacketType.FILE;
      l_Packet.Command    = STM.Enums.PacketCommand.SENDFILE;
      l_Packet.Operation  = STM.Enums.StateOperation.SOP_UPDATE;

      l_Packet.FromClassRoom = a_Classroom;
      l_Packet.AddData(a_Dest.SimpleItem);
      l_Packet.AddData(a_File);
      l_Packet.AddData(a_RemotePath);
      l_Packet.AddData( Misc.Serialize( a_Tag, ref size ));

      Utils.Communication.SendToStateManager( l_Packet );
    }


    /// <summary>
    /// Unlike the packet methods, the share calls do no null checks and pass their arguments
    /// directly to Camelot's file component.
    /// </summary>
    public virtual void Share(
      IClassRoom  a_Classroom, 
      IItem       a_Dest, 
      string      a_Path, 
      string      a_Name, 
      int         a_AccessRights)
    {
      Utils.Camelot.File.Share( a_Classroom, a_Dest, a_Path, a_Name, a_AccessRights );
    }

    public virtual void RemoveShare(
      IClassRoom a_Classroom, 
      IItem      a_Dest, 
      string     a_Name)
    {
      Utils.Camelot.File.RemoveShare( a_Classroom, a_Dest, a_Name );
    }

    public virtual void ListShares(
      IClassRoom a_Classroom, 
      IItem      a_Dest)
    {
      Utils.Camelot.File.ListShares( a_Classroom, a_Dest );
    }

    public virtual void ListShareFiles(
      IClassRoom a_Classroom, 
      IItem      a_Dest, 
      string     a_Name)
    {
      Utils.Camelot.File.ListShareFiles( a_Classroom, a_Dest, a_Name );
    }

    /// <summary>
    /// Copies Path, Name and AccessRights from Camelot's share record into a new IFileShareItem. It
    /// returns null when Camelot finds no share with that name.
    /// </summary>
    public virtual IFileShareItem GetLocalShare(
      IClassRoom a_Classroom, 
      IItem      a_Dest, 
      string     a_Name)
    {
      IFileShareItem l_ShareItem = new IFileShareItem();
      IShareItem l_ShareItemCMC = Utils.Camelot.File.GetLocalShare( a_Classroom, a_Dest, a_Name );

      if(l_ShareItemCMC == null)
        return null;

      l_ShareItem.Path = l_ShareItemCMC.Path;
      l_ShareItem.Name = l_ShareItemCMC.Name;
      l_ShareItem.AccessRights = l_ShareItemCMC.AccessRights;

      return l_ShareItem;
    } 

    /// <summary>
    /// Adds a folder watch for a_Path on the destination. RemoveWatchFolder sends the same payload
    /// with SOP_DELETE, naming the watch by the same path string.
    /// </summary>
    public virtual void WatchFolder(
      IClassRoom a_Classroom, 
      IItem      a_Dest, 
      string a_Path)
    {
      Packet l_Packet = new Packet();

      if(a_Classroom == null || a_Dest == null || a_Path == null)
        return;

      l_Packet.Class      = STM.Enums.PacketClass.SERVER;
      l_Packet.Type       = STM.Enums.PacketType.FILE;
      l_Packet.Command    = STM.Enums.PacketCommand.WATCHFOLDER;
      l_Packet.Operation  = STM.Enums.StateOperation.SOP_ADD;

      l_Packet.FromClassRoom = a_Classroom;
      l_Packet.AddData(a_Dest.SimpleItem);
      l_Packet.AddData(a_Path);

      Utils.Communication.SendToStateManager( l_Packet );
    }


    public virtual void RemoveWatchFolder(
      IClassRoom a_Classroom,   
      IItem      a_Dest,    
      string a_Path)
    {
      Packet l_Packet = new Packet();

      if(a_Classroom == null || a_Dest == null || a_Path == null)
        return;

      l_Packet.Class      = STM.Enums.PacketClass.SERVER;
      l_Packet.Type       = STM.Enums.PacketType.FILE;
      l_Packet.Command    = STM.Enums.PacketCommand.WATCHFOLDER;
      l_Packet.Operation  = STM.Enums.StateOperation.SOP_DELETE;

      l_Packet.FromClassRoom = a_Classroom;
      l_Packet.AddData(a_Dest.SimpleItem);
      l_Packet.AddData(a_Path);

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// Registers a_RemotePath under the LISTENFOLDER command. RemoveListenFolder sends the
    /// identical payload with SOP_DELETE.
    /// </summary>
    public virtual void ListenFolder(
      IClassRoom a_Classroom, 
      IItem      a_Dest,
      string a_RemotePath)
    {
      Packet l_Packet = new Packet();

      if(a_Classroom == null || a_Dest == null || a_RemotePath == null)
        return;

      l_Packet.Class      = STM.Enums.PacketClass.SERVER;
      l_Packet.Type       = STM.Enums.PacketType.FILE;
      l_Packet.Command    = STM.Enums.PacketCommand.LISTENFOLDER;
      l_Packet.Operation  = STM.Enums.StateOperation.SOP_ADD; 

      l_Packet.FromClassRoom = a_Classroom;
      l_Packet.AddData(a_Dest.SimpleItem);
      l_Packet.AddData(a_RemotePath);

      Utils.Communication.SendToStateManager( l_Packet );
    }


    public virtual void RemoveListenFolder(
      IClassRoom a_Classroom, 
      IItem      a_Dest, 
      string a_RemotePath)
    {
      Packet l_Packet = new Packet();

      if(a_Classroom == null || a_Dest == null || a_RemotePath == null)
        return;

      l_Packet.Class      = STM.Enums.PacketClass.SERVER;
      l_Packet.Type       = STM.Enums.PacketType.FILE;
      l_Packet.Command    = STM.Enums.PacketCommand.LISTENFOLDER;
      l_Packet.Operation  = STM.Enums.StateOperation.SOP_DELETE;

      l_Packet.FromClassRoom = a_Classroom;
      l_Packet.AddData(a_Dest.SimpleItem);
      l_Packet.AddData(a_RemotePath);

      Utils.Communication.SendToStateManager( l_Packet );
    }
    #endregion


    #region IDisposable Members

    /// <summary>
    /// Only an explicit dispose (disposing is true) closes the Camelot file transfer; a call with
    /// false does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        Utils.Camelot.File.CloseFileTransfer();
      }
    }

    /// <summary>
    /// Runs the managed cleanup first, then tells the GC to skip finalizing this object.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);

      // Stop the finalization queue from calling the destructor on this object.
      System.GC.SuppressFinalize(this);
    }

    #endregion
  }
}
