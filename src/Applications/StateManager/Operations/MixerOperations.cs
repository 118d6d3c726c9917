/*
 * Passes local mixer requests straight through to Utils.Camelot.Mixer with no argument checks.
 * These cover device selection, volume, sidetone, device associations and unmute. One
 * SelectMixerDevice overload instead builds a CLIENT MIXER packet and sends it to another item.
 * Each method reads or writes Camelot's state directly, and this class keeps no state of its own.
 */
using System;
using STM.Events;
using STM.Objects;

namespace STM
{
  internal class MixerOperations : STM.OperationInterfaces.IMixerOperations, IDisposable
  {
    #region IMixerOperations Members

    public virtual IMixerEvents Events
    {
      get { return Utils.Events; }
    }

    /// <summary>
    /// Selects the device on the local mixer; the three-argument overload sends the request to
    /// another item instead.
    /// </summary>
    public virtual void SelectMixerDevice(int a_Device)
    {
      Utils.Camelot.Mixer.CMCSelectMixerDevice( a_Device );
    }

    /// <summary>
    /// Select the recording mixer device of a given item
    /// </summary>
    /// <param name="a_pClassRoom">The Classroom in which to issue the command.</param>
    /// <param name="a_pDestination">The item to whom the mixer operation should apply.</param>
    /// <param name="a_Device">The mixer device to select.</param>
    public virtual void SelectMixerDevice(IClassRoom a_pClassRoom, IItem a_pDestination, int a_Device)
    {
      // The packet has class CLIENT, not SERVER, and carries only the device number. It is sent
      // with Utils.Communication.Send to the given classroom and destination rather than through
      // the state manager. Neither argument is null-checked.
      Packet l_Packet = new Packet();

      l_Packet.Class      = Enums.PacketClass.CLIENT;
      l_Packet.Type       = Enums.PacketType.MIXER;
      l_Packet.Command    = Enums.PacketCommand.RECORDING;
      l_Packet.Operation  = Enums.StateOperation.SOP_ADD;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_Device);

      Utils.Communication.Send( a_pClassRoom, a_pDestination, l_Packet );
    }

    /// <summary>
    /// Camelot writes into a local float that starts at 0, and that value is then copied into
    /// a_Volume.
    /// </summary>
    public virtual void GetMixerDeviceVolume(int a_Device, ref float a_Volume)
    {
      float l_Volume = 0;

      Utils.Camelot.Mixer.CMCGetMixerDeviceVolume( a_Device, ref l_Volume );

      a_Volume = l_Volume;
    }

    public virtual void SetMixerDeviceVolume(int a_Device, float a_Volume)
    {
      Utils.Camelot.Mixer.CMCSetMixerDeviceVolume( a_Device, a_Volume );
    }

    public virtual void SetApplicationType(string appType)
    {
      Utils.Camelot.Mixer.CMCSetApplicationType( appType );
    }

    public virtual void GetSelectedMixerDevice(ref int a_Device)
    {
      ValueType l_Device = 0;

      Utils.Camelot.Mixer.CMCGetSelectedMixerDevice( l_Device );

      a_Device = (int)l_Device;
    }

    /// <summary>
    /// The name string is handed to Camelot by reference, so Camelot can overwrite a_Name directly.
    /// </summary>
    public virtual void GetDeviceName(int a_Device, ref string a_Name)
    {
      Utils.Camelot.Mixer.CMCGetMixerDeviceName( a_Device, ref a_Name );
    }

    public virtual bool IsSidetoneSupported
    {
      get { return Utils.Camelot.Mixer.CMCIsSidetoneSupported; }
    }

    public virtual void SetSidetoneMute(bool mute)
    {
      Utils.Camelot.Mixer.CMCSetSidetoneMute( mute );
    }

    public virtual bool GetSidetoneMute()
    {
      return Utils.Camelot.Mixer.CMCGetSidetoneMute();
    }

    public virtual void SetSidetoneVolume(float volume)
    {
      Utils.Camelot.Mixer.CMCSetSidetoneVolume( volume );
    }

    public virtual float GetSidetoneVolume()
    {
      return Utils.Camelot.Mixer.CMCGetSidetoneVolume();
    }

    /// <summary>
    /// Returns Camelot's string form of the device associations; ImportDeviceAssociations hands
    /// such a string back to Camelot.
    /// </summary>
    public virtual string ExportDeviceAssociations()
    {
      return Utils.Camelot.Mixer.CMCExportDeviceAssociations();
    }

    public virtual void ImportDeviceAssociations(string a_Associations)
    {
      Utils.Camelot.Mixer.CMCImportDeviceAssociations( a_Associations );
    }

    public virtual void UnMute()
    {
      Utils.Camelot.Mixer.CMCMixerUnMute();
    }
    #endregion

    #region IDisposable Members

    /// <summary>
    /// This class holds no resources, so disposing does nothing; the method stays virtual so
    /// subclasses can extend it.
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
