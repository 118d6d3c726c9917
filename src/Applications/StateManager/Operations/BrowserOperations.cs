using System;
using STM.Objects;
using STM.OperationInterfaces;
using STM.Events;

namespace STM
{
  /// <summary>
  /// Every method here builds a SERVER packet of type EXT_APP and hands it to the state manager.
  /// The order of the AddData calls forms the payload, so keep it in step with whatever reads these
  /// packets.
  /// </summary>
  class BrowserOperations : IBrowserOperations, IDisposable
  {
    #region IBrowserOperations Members

    public virtual IBrowserEvents Events
    {
      // Every operations class returns the same Utils.Events object, so all event interfaces share
      // one source.
      get { return Utils.Events; }
    }
 
    /// <summary>
    /// Open a Browser for a given user
    /// </summary>
    /// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
    /// <param name="a_pDestination">The item to whom the browser operation should apply.</param>
    /// <param name="a_pBrowserProperties">Parameters needed to open the Browser.</param>
    public virtual bool OpenBrowser(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pBrowserProperties)
    {
      Packet l_Packet = new Packet();
      
      // A null classroom or destination returns false and sends nothing. Otherwise the result is
      // whatever SendToStateManager reports.
      if(a_pClassRoom == null)
      {
        return false;
      }

      if(a_pDestination == null)
      {
        return false;
      }

      l_Packet.Class      = STM.Enums.PacketClass.SERVER;
      l_Packet.Type       = STM.Enums.PacketType.EXT_APP;
      l_Packet.Command    = STM.Enums.PacketCommand.EXTERNAL_APP_START;
      // Open and close use the same class, type and command. Only Operation, SOP_ADD here and
      // SOP_DELETE in CloseBrowser, tells them apart.
      l_Packet.Operation  = STM.Enums.StateOperation.SOP_ADD;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_pDestination.SimpleItem);
      l_Packet.AddData(CMCCommon.etUtilType.etutBrowser);
      // The bag is packed as given and is not checked for null.
      l_Packet.AddData(a_pBrowserProperties);
      // Plain browser commands use the user property set; the master browser uses the global one.
      l_Packet.AddData(STM.Enums.UtilPropertySetType.USER_PROPERTYSET);

      return Utils.Communication.SendToStateManager( l_Packet );
    }


    /// <summary>
    /// Close a Browser for a given user
    /// </summary>
    /// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
    /// <param name="a_pDestination">The item to whom the browser operation should apply.</param>
    public virtual bool CloseBrowser(IClassRoom a_pClassRoom, IItem a_pDestination)
    {
      Packet l_Packet = new Packet();
      
      if(a_pClassRoom == null)
      {
        return false;
      }

      if(a_pDestination == null)
      {
        return false;
      }

      l_Packet.Class      = STM.Enums.PacketClass.SERVER;
      l_Packet.Type       = STM.Enums.PacketType.EXT_APP;
      l_Packet.Command    = STM.Enums.PacketCommand.EXTERNAL_APP_START;
      // Closing reuses EXTERNAL_APP_START; SOP_DELETE is what makes this a close.
      l_Packet.Operation  = STM.Enums.StateOperation.SOP_DELETE;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_pDestination.SimpleItem);
      l_Packet.AddData(CMCCommon.etUtilType.etutBrowser);
      // 0 takes the place of the properties so the payload keeps the same four fields as
      // OpenBrowser.
      l_Packet.AddData(0);
      l_Packet.AddData(STM.Enums.UtilPropertySetType.USER_PROPERTYSET);

      return Utils.Communication.SendToStateManager( l_Packet );
    }

	/// <summary>
	/// Open a master Browser with awareness to the selected users
	/// </summary>
	/// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
	/// <param name="a_pDestination">The item to whom the browser operation should apply.</param>
	/// <param name="a_pToUser">The item to whom the browser operation should apply.</param>
	public virtual bool OpenMasterBrowser(IClassRoom a_pClassRoom, IItem a_pDestination, IUser a_pToUser)
	{
		Packet l_Packet = new Packet();
      
		if(a_pClassRoom == null)
		{
			return false;
		}

		if(a_pDestination == null)
		{
			return false;
		}

		l_Packet.Class      = STM.Enums.PacketClass.SERVER;
		l_Packet.Type       = STM.Enums.PacketType.EXT_APP;
		l_Packet.Command    = STM.Enums.PacketCommand.EXTERNAL_APP_START;
		l_Packet.Operation  = STM.Enums.StateOperation.SOP_ADD;

		l_Packet.FromClassRoom = a_pClassRoom;

		// The caller passes no properties for a master browser, so the bag is built here.
		IPropertyBag l_pProperties = new PropertyBag();

		object tmp = null;

		// For a session, its state list "label" becomes the session name, and nothing is set if it
		// has none. For a classroom the name is "ALL". Any other item sends an empty bag.
		if (Types.IsSession(a_pDestination))
		{
			((IStateListOwner)(a_pDestination)).StateListInterface.GetProperty("label", ref tmp);
			if (tmp != null)
			{
				l_pProperties.SetProperty(CMCCommon.CMCCommonDefs.CMC_BROWSER_PROP_SESSION_NAME, tmp);
			}
		}
		else if (Types.IsClassroom(a_pDestination))
		{
			l_pProperties.SetProperty(CMCCommon.CMCCommonDefs.CMC_BROWSER_PROP_SESSION_NAME, "ALL");
			}

		l_Packet.AddData(a_pDestination.SimpleItem);
		l_Packet.AddData(CMCCommon.etUtilType.etutBrowserMaster);
		l_Packet.AddData(l_pProperties);
		l_Packet.AddData(STM.Enums.UtilPropertySetType.GLOBAL_PROPERTYSET);

		return Utils.Communication.SendToStateManager( l_Packet );

	}

	/// <summary>
	/// Close the master Browser with awareness to the selected users
	/// </summary>
	/// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
	/// <param name="a_pDestination">The item to whom the browser operation should apply.</param>
	/// <param name="a_pToUser">The item to whom the browser operation should apply.</param>
	public virtual bool CloseMasterBrowser(IClassRoom a_pClassRoom, IItem a_pDestination, IUser a_pToUser)
	{
		Packet l_Packet = new Packet();

		if(a_pClassRoom == null)
		{
			return false;
		}

		if(a_pDestination == null)
		{
			return false;
		}

		l_Packet.Class      = STM.Enums.PacketClass.SERVER;
		l_Packet.Type       = STM.Enums.PacketType.EXT_APP;
		l_Packet.Command    = STM.Enums.PacketCommand.EXTERNAL_APP_START;
		l_Packet.Operation  = STM.Enums.StateOperation.SOP_DELETE;

		l_Packet.FromClassRoom = a_pClassRoom;

		l_Packet.AddData(a_pDestination.SimpleItem);
		l_Packet.AddData(CMCCommon.etUtilType.etutBrowserMaster);
		// 0 fills the properties slot, matching the four-field shape of OpenMasterBrowser.
		l_Packet.AddData(0);
		l_Packet.AddData(STM.Enums.UtilPropertySetType.GLOBAL_PROPERTYSET);


		return Utils.Communication.SendToStateManager( l_Packet );
	}

    /// <summary>
    /// Issues a Browser command to a given user
    /// </summary>
    /// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
    /// <param name="a_pDestination">The item to whom the browser operation should apply.</param>
    /// <param name="a_pBrowserProperties">Parameters needed by the browser to execute the given Browser command.</param>
    public virtual bool BrowserCommand(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pBrowserProperties)
    {
      Packet l_Packet = new Packet();
      
      if(a_pClassRoom == null)
      {
        return false;
      }

      if(a_pDestination == null)
      {
        return false;
      }

      l_Packet.Class      = STM.Enums.PacketClass.SERVER;
      l_Packet.Type       = STM.Enums.PacketType.EXT_APP;
      // Same payload as OpenBrowser, but the PROPERTIES command passes settings to the browser
      // instead of starting it.
      l_Packet.Command    = STM.Enums.PacketCommand.PROPERTIES;
      l_Packet.Operation  = STM.Enums.StateOperation.SOP_ADD;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_pDestination.SimpleItem);
      l_Packet.AddData(CMCCommon.etUtilType.etutBrowser);
      l_Packet.AddData(a_pBrowserProperties);
      l_Packet.AddData(STM.Enums.UtilPropertySetType.USER_PROPERTYSET);

      return Utils.Communication.SendToStateManager( l_Packet );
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
