/*
 * Turns webcam requests into SERVER-class WEBCAM packets and sends them to the state manager
 * through Utils.Communication. Open and close both use the WEBCAM_START command and differ only in
 * OPERATION_ON versus OPERATION_OFF. Host and client differ only in the util-type tag. Each method
 * returns false without sending if the classroom or destination is null; otherwise it returns the
 * result of the send.
 */
using System;
using CMCCommon;
using STM.Enums;
using STM.Objects;
using STM.Events;
using STM.OperationInterfaces;

namespace STM
{
	internal class WebcamOperations : IWebcamOperations
	{
		#region IWebcamOperations Members

        /// <summary>
        /// Data order is destination SimpleItem, util type, then properties. a_pWebcamProperties is
        /// not checked and is added even when null.
        /// </summary>
        public virtual bool OpenWebcamHost(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pWebcamProperties)
        {
            if (a_pClassRoom == null)
                return false;

            if (a_pDestination == null)
                return false;

            Packet pPacket = new Packet();
            pPacket.Class = PacketClass.SERVER;
            pPacket.Type = PacketType.WEBCAM;
            pPacket.Command = PacketCommand.WEBCAM_START;
            pPacket.Operation = StateOperation.OPERATION_ON;
            pPacket.FromClassRoom = a_pClassRoom;
            pPacket.AddData(a_pDestination.SimpleItem);
            pPacket.AddData(etUtilType.eUtilTypeWebcamHost);
            pPacket.AddData(a_pWebcamProperties);

            // Utils.Communication is null before Initialize and after Shutdown, so this line would
            // then throw instead of returning false.
            return Utils.Communication.SendToStateManager(pPacket);
        }

        /// <summary>
        /// Closing reuses WEBCAM_START with OPERATION_OFF and carries only two data items, with no
        /// properties.
        /// </summary>
        public virtual bool CloseWebcamHost(IClassRoom a_pClassRoom, IItem a_pDestination)
        {
            if (a_pClassRoom == null)
                return false;

            if (a_pDestination == null)
                return false;

            Packet pPacket = new Packet();
            pPacket.Class = PacketClass.SERVER;
            pPacket.Type = PacketType.WEBCAM;
            pPacket.Command = PacketCommand.WEBCAM_START;
            pPacket.Operation = StateOperation.OPERATION_OFF;
            pPacket.FromClassRoom = a_pClassRoom;
            pPacket.AddData(a_pDestination.SimpleItem);
            pPacket.AddData(etUtilType.eUtilTypeWebcamHost);

            return Utils.Communication.SendToStateManager(pPacket);
        }

        /// <summary>
        /// Same packet as OpenWebcamHost, except the util type is eUtilTypeWebcamClient.
        /// </summary>
        public virtual bool OpenWebcamClient(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pWebcamProperties)
        {
            if (a_pClassRoom == null)
                return false;

            if (a_pDestination == null)
                return false;

            Packet pPacket = new Packet();
            pPacket.Class = PacketClass.SERVER;
            pPacket.Type = PacketType.WEBCAM;
            pPacket.Command = PacketCommand.WEBCAM_START;
            pPacket.Operation = StateOperation.OPERATION_ON;
            pPacket.FromClassRoom = a_pClassRoom;
            pPacket.AddData(a_pDestination.SimpleItem);
            pPacket.AddData(etUtilType.eUtilTypeWebcamClient);
            pPacket.AddData(a_pWebcamProperties);

            return Utils.Communication.SendToStateManager(pPacket);
        }

        /// <summary>
        /// Mirrors CloseWebcamHost with the client util type: two data items and OPERATION_OFF.
        /// </summary>
        public virtual bool CloseWebcamClient(IClassRoom a_pClassRoom, IItem a_pDestination)
        {
            if (a_pClassRoom == null)
                return false;

            if (a_pDestination == null)
                return false;

            Packet pPacket = new Packet();
            pPacket.Class = PacketClass.SERVER;
            pPacket.Type = PacketType.WEBCAM;
            pPacket.Command = PacketCommand.WEBCAM_START;
            pPacket.Operation = StateOperation.OPERATION_OFF;
            pPacket.FromClassRoom = a_pClassRoom;
            pPacket.AddData(a_pDestination.SimpleItem);
            pPacket.AddData(etUtilType.eUtilTypeWebcamClient);

            return Utils.Communication.SendToStateManager(pPacket);
        }

        /// <summary>
        /// The same AllEvents instance that MainInterface.Events returns; it is null before
        /// Initialize and after Shutdown.
        /// </summary>
        public virtual IWebcamEvents Events
        {
            get
            {
                return Utils.Events;
            }
        }
		#endregion
	}
}
