/*
 * Turns classroom audio requests into packets for the state manager, and sends a few settings
 * straight to the local audio engine. Most public methods check their inputs and unwrap items or
 * sessions into their simple forms. They then hand off to a private sender that fills a Packet
 * with class SERVER, type AUDIO, a command and CREATE or DELETE, and calls
 * Utils.Communication.SendToStateManager. The only state is a global property bag set through
 * SetGlobalProperties. The start and join senders place it ahead of each call's own properties, so
 * it must be set before the calls it should affect. Shorter overloads pass null properties to the
 * longer ones.
 */
using System;
using System.Windows.Forms;
using CMC;
using NCommon;
using STM.Objects;
using STM.Enums;
using STM.Events;


namespace STM
{
    internal class AudioOperations : STM.OperationInterfaces.IAudioOperations, IDisposable
    {		
		/// <summary>
		/// Bag merged into outgoing start and join packets. It is null until SetGlobalProperties
		/// stores one, and is then held by reference, so later edits to the caller's bag show up in
		/// later packets.
		/// </summary>
		private IPropertyBag m_pGlobalProperties;		

        public AudioOperations()
        {
            m_pGlobalProperties = null;
        }

        /// <summary>
        /// Hands callers the event source held by Utils rather than one created by this instance.
        /// </summary>
        virtual public IAudioEvents Events
        {
            get
            {
                return Utils.Events;
            }
        }


        #region IAudioOperations

        /// <summary>
        /// Write-only: the interval goes straight to the local audio engine as a property, and no
        /// packet is sent to the state manager.
        /// </summary>
        virtual public int AudioLevelInterval
        {
            set
            {
                Utils.Camelot.Audio.SetAudioProperty("", CMCCommon.CMCCommonDefs.CMC_AUDIO_VU_INTERVAL, value);
            }
        }		

		/// <summary>
		/// Applies the output gain locally in decibels and reports true whatever the engine does
		/// with the value.
		/// </summary>
		virtual public bool SetGain(double a_dDecibels)
		{
            Utils.Camelot.Audio.SetAudioProperty("", CMCCommon.CMCCommonDefs.CMC_AUDIO_OUTPUT_GAIN, a_dDecibels);
		    return true;
		}
		
		/// <summary>
		/// A null source or destination makes the call do nothing; otherwise both items are
		/// unwrapped to their SimpleItem forms before the sender merges the global properties into
		/// each non-null bag.
		/// </summary>
		virtual public void Discuss(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_PropertiesSource, IPropertyBag a_PropertiesDestination)
		{
			if (null == a_pSource || null == a_pDestination)
				return ;
				
			SendStartDiscuss(a_pClassRoom, a_pSource.SimpleItem, a_pDestination.SimpleItem, a_PropertiesSource, a_PropertiesDestination);
		}

		/// <summary>
		/// Passing null for the destination bag means the DISCUSS packet carries three data items:
		/// source, destination and the possibly merged properties.
		/// </summary>
		virtual public void Discuss(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_Properties)
		{
			if (null == a_pSource || null == a_pDestination)
				return ;
				
			SendStartDiscuss(a_pClassRoom, a_pSource.SimpleItem, a_pDestination.SimpleItem, a_Properties, null);			
		}

        /// <summary>
        /// With no properties and no globals set, the packet's properties slot holds null.
        /// </summary>
        virtual public void Discuss(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination)
        {
			Discuss(a_pClassRoom, a_pSource, a_pDestination, null);
        }



		/// <summary>
		/// Same path as Discuss, but the sender stamps the packet with the MONITOR command.
		/// </summary>
		virtual public void Monitor(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_PropertiesSource, IPropertyBag a_PropertiesDestination)
		{
			if (null == a_pSource || null == a_pDestination)
				return ;
				
			SendStartMonitor(a_pClassRoom, a_pSource.SimpleItem, a_pDestination.SimpleItem, a_PropertiesSource, a_PropertiesDestination);
		}

		virtual public void Monitor(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_Properties)
		{
			if (null == a_pSource || null == a_pDestination)
				return ;
				
			SendStartMonitor(a_pClassRoom, a_pSource.SimpleItem, a_pDestination.SimpleItem, a_Properties, null);
		}

        virtual public void Monitor(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination)
        {
			Monitor(a_pClassRoom, a_pSource, a_pDestination, null);
        }


		/// <summary>
		/// Same path as Discuss, but the sender stamps the packet with the INSTRUCT command.
		/// </summary>
		virtual public void Instruct(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_PropertiesSource, IPropertyBag a_PropertiesDestination)
		{
			if (null == a_pSource || null == a_pDestination)
				return ;
				
			SendStartInstruct(a_pClassRoom, a_pSource.SimpleItem, a_pDestination.SimpleItem, a_PropertiesSource, a_PropertiesDestination);
		}

		virtual public void Instruct(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_Properties)
		{
			if (null == a_pSource || null == a_pDestination)
				return ;
				
			SendStartInstruct(a_pClassRoom, a_pSource.SimpleItem, a_pDestination.SimpleItem, a_Properties, null);
		}

        virtual public void Instruct(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination)
        {
			Instruct(a_pClassRoom, a_pSource, a_pDestination, null);
        }



        /// <summary>
        /// Sends a SIPCALL/CREATE packet whose data are the two unwrapped items followed by the SIP
        /// address string; global properties are not added to this packet.
        /// </summary>
        virtual public void StartSIPCall(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, string a_strSIPAddress)
        {
			if (null == a_pSource || null == a_pDestination)
				return ;
				
            Packet p = new Packet();

            p.Class = PacketClass.SERVER;
            p.Type = PacketType.AUDIO;
            p.Command = PacketCommand.SIPCALL;
            p.Operation = StateOperation.CREATE;

            p.FromClassRoom = a_pClassRoom;

            p.AddData(a_pSource.SimpleItem);
            p.AddData(a_pDestination.SimpleItem);
            p.AddData(a_strSIPAddress);

            Utils.Communication.SendToStateManager(p);
        }



		/// <summary>
		/// Group-wide start: the classroom's own simple form stands in as the group object. This
		/// overload and the session overload differ only in what goes in the first data slot.
		/// </summary>
		virtual public void StartAudio(IClassRoom a_pClassRoom, IPropertyBag a_Properties)
		{
			if (null == a_pClassRoom)
				return ;

			SendStartAudio(a_pClassRoom, a_pClassRoom.Simple, a_Properties);
		}

		virtual public void StartAudio(IClassRoom a_pClassRoom, ISession a_pSession, IPropertyBag a_Properties)
		{
			if (null == a_pClassRoom || null == a_pSession)
				return ;

			SendStartAudio(a_pClassRoom, a_pSession.Simple, a_Properties);			
		}

		virtual public void StartAudio(IClassRoom a_pClassRoom)
		{
			// The cast picks the IPropertyBag overload; a bare null would be ambiguous with the
			// (IClassRoom, ISession) overload.
			StartAudio(a_pClassRoom, (IPropertyBag)null);
		}

		virtual public void StartAudio(IClassRoom a_pClassRoom, ISession a_pSession)
		{
			StartAudio(a_pClassRoom, a_pSession, null);
		}
	

		virtual public void JoinGroupAudio(IClassRoom a_pClassRoom, ISession a_pSession)
		{
			JoinGroupAudio(a_pClassRoom, a_pSession, null);
		}

		/// <summary>
		/// Merge example: a global bag G and a call bag C give a fresh bag filled with G, then C.
		/// If C is null, G itself is sent; if G is null, C is sent unchanged, even when it is null.
		/// Here the ISession is added as is, not its Simple form.
		/// </summary>
		virtual public void JoinGroupAudio(IClassRoom a_pClassRoom, ISession a_pSession, IPropertyBag a_Properties)
		{
			if (null == a_pClassRoom || null == a_pSession)
				return ;

			if(null != m_pGlobalProperties)
			{
				if(null != a_Properties)
				{
					PropertyBag pNewSet = new PropertyBag();

					pNewSet.Add(m_pGlobalProperties);
					pNewSet.Add(a_Properties);

					a_Properties = pNewSet;
				}
				else
				{
					a_Properties = m_pGlobalProperties;
				}
			}

			Packet p = new Packet();

			p.Class = PacketClass.SERVER;
			p.Type = PacketType.AUDIO;
			p.Command = PacketCommand.JOIN;
			p.Operation = StateOperation.CREATE;

			p.FromClassRoom = a_pClassRoom;

			p.AddData(a_pSession);
			p.AddData(a_Properties);

			Utils.Communication.SendToStateManager(p);
		}


		/// <summary>
		/// Ends membership with the same JOIN command but with DELETE; only the session goes in the
		/// packet, with no properties.
		/// </summary>
		virtual public void LeaveGroupAudio(IClassRoom a_pClassRoom, ISession a_pSession)
		{
			if (null == a_pClassRoom || null == a_pSession)
				return ;


			Packet p = new Packet();

			p.Class = PacketClass.SERVER;
			p.Type = PacketType.AUDIO;
			p.Command = PacketCommand.JOIN;
			p.Operation = StateOperation.DELETE;

			p.FromClassRoom = a_pClassRoom;
			p.AddData(a_pSession);

			Utils.Communication.SendToStateManager(p);
		}


        /// <summary>
        /// Ends group audio with command NONE and DELETE; the classroom's simple form identifies
        /// the group, as StartAudio(IClassRoom) sent it.
        /// </summary>
        virtual public void EndAudio(IClassRoom a_pClassRoom)
		{
			if(null == a_pClassRoom)
				return ;
			
			SendEndAudio(a_pClassRoom, a_pClassRoom.Simple);			
		}

		/// <summary>
		/// Only the session is checked here; the classroom is passed through to the packet even
		/// when it is null.
		/// </summary>
		virtual public void EndAudio(IClassRoom a_pClassRoom, ISession a_pSession)
		{			
			if(null == a_pSession)
				return ;

			SendEndAudio(a_pClassRoom, a_pSession.Simple);			
		}

		/// <summary>
		/// Pairwise end: the two simple items form the packet data in source-then-destination
		/// order, the same order the start packets use.
		/// </summary>
		virtual public void EndAudio(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination)
		{
			SendEndAudio(a_pClassRoom, a_pSource.SimpleItem, a_pDestination.SimpleItem);
		}



		/// <summary>
		/// Returns the state manager's send result, or false when the classroom or the properties
		/// are null. The packet carries the session item, the destination item, then the bag as
		/// given; global properties are not merged in.
		/// </summary>
		virtual public bool SetAudioPropertiesUnderSession(IClassRoom a_pClassRoom, ISession a_pSession, IItem a_pDestination, IPropertyBag a_pProperties)
		{
			if (null == a_pClassRoom)
				return false;

			if (null == a_pProperties)
			    return false;

			STM.Enums.StateOperation eOp = STM.Enums.StateOperation.CREATE;
			Converting.PropertyBagToStateList(a_pProperties, eOp);	
			
		    Packet p = new Packet();
		    
		    p.Class    = STM.Enums.PacketClass.SERVER;
		    p.Type     = STM.Enums.PacketType.AUDIO;
            p.Command = STM.Enums.PacketCommand.PROPERTIES_SESSION;
		    p.Operation  = STM.Enums.StateOperation.CREATE;

		    p.FromClassRoom = a_pClassRoom;

			p.AddData(a_pSession.SimpleItem);
			p.AddData(a_pDestination.SimpleItem);
			p.AddData(a_pProperties);


			return Utils.Communication.SendToStateManager(p);
		}



		/// <summary>
		/// Same shape as the session variant, but with command PROPERTIES, the source item first,
		/// and the set type appended as a fourth data item.
		/// </summary>
		virtual public bool SetProperties(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_pProperties, UtilPropertySetType a_SetType)
		{
			if (null == a_pClassRoom)
				return false;

			if (null == a_pProperties)
			    return false;

			STM.Enums.StateOperation eOp = STM.Enums.StateOperation.CREATE;
			Converting.PropertyBagToStateList(a_pProperties, eOp);	

		    Packet p = new Packet();

		    p.Class    = STM.Enums.PacketClass.SERVER;
		    p.Type     = STM.Enums.PacketType.AUDIO;
            p.Command = STM.Enums.PacketCommand.PROPERTIES;
		    p.Operation  = STM.Enums.StateOperation.CREATE;

		    p.FromClassRoom = a_pClassRoom;

			p.AddData(a_pSource.SimpleItem);
			p.AddData(a_pDestination.SimpleItem);
			p.AddData(a_pProperties);
			p.AddData(a_SetType);


			return Utils.Communication.SendToStateManager(p);
		}


		/// <summary>
		/// Applies each name/value pair by index straight to the local audio engine, without a
		/// packet. An empty bag does nothing and still returns true; only a null bag returns false.
		/// </summary>
		virtual public bool SetLocalProperties(IPropertyBag a_pProperties)
		{
			string sName = null;
			object pValue = null;

			if (null == a_pProperties)
			    return false;

            for (int i = 0; i < a_pProperties.Count; ++i)
            {
                // Get fills both locals through ref on every pass, so the same two variables are
                // reused for each entry.
                a_pProperties.Get(i, ref sName, ref pValue);
                Utils.Camelot.Audio.SetAudioProperty("", sName, pValue);
            }			

			return true;
		}


		/// <summary>
		/// Accepts null, which turns off merging in the start and join senders; always returns
		/// true.
		/// </summary>
		virtual public bool SetGlobalProperties(IPropertyBag a_pProperties)
		{			
			m_pGlobalProperties = a_pProperties;

			return true;
		}


		/// <summary>
		/// Read from the CMC object in Utils on each access; nothing is cached here.
		/// </summary>
		virtual public bool IsPhoneSystemEnabled
		{
			get { return Utils.m_pCMC.IsPhoneSystemEnabled; }
		}

	
        #endregion



		/// <summary>
		/// Both bags get the globals placed first. A null source bag is replaced by the global bag
		/// itself, but a null destination bag stays null.
		/// </summary>
		private void SendStartDiscuss(IClassRoom a_pClassRoom, object a_pSource1, object a_pSource2, IPropertyBag a_Properties, IPropertyBag a_PropertiesDestination)
		{
			if(null != m_pGlobalProperties)
			{
				if(null != a_Properties)
				{
					PropertyBag pNewSet = new PropertyBag();

					pNewSet.Add(m_pGlobalProperties);
					pNewSet.Add(a_Properties);

					a_Properties = pNewSet;
				}
				else
				{
					a_Properties = m_pGlobalProperties;
				}

				if(null != a_PropertiesDestination)
				{
					PropertyBag pNewSet = new PropertyBag();

					pNewSet.Add(m_pGlobalProperties);
					pNewSet.Add(a_PropertiesDestination);

					a_PropertiesDestination = pNewSet;
				}
			}

			Packet p = new Packet();

			p.Class = PacketClass.SERVER;
			p.Type = PacketType.AUDIO;
			p.Command = PacketCommand.DISCUSS;
			p.Operation = StateOperation.CREATE;

			p.FromClassRoom = a_pClassRoom;

			p.AddData(a_pSource1);
			p.AddData(a_pSource2);
			p.AddData(a_Properties);

			// The destination bag is added only when non-null, so the receiver sees four data
			// items when one was given and three otherwise. For example, Discuss with no
			// destination bag and globals set sends source, destination, globals.
			if(null != a_PropertiesDestination)
			{
				p.AddData(a_PropertiesDestination);
			}

			Utils.Communication.SendToStateManager(p);
		}


		/// <summary>
		/// Mirrors SendStartDiscuss step for step; only the command differs.
		/// </summary>
		private void SendStartMonitor(IClassRoom a_pClassRoom, object a_pSource1, object a_pSource2, IPropertyBag a_Properties, IPropertyBag a_PropertiesDestination)
		{
			if(null != m_pGlobalProperties)
			{
				if(null != a_Properties)
				{
					PropertyBag pNewSet = new PropertyBag();

					pNewSet.Add(m_pGlobalProperties);
					pNewSet.Add(a_Properties);

					a_Properties = pNewSet;
				}
				else
				{
					a_Properties = m_pGlobalProperties;
				}

				if(null != a_PropertiesDestination)
				{
					PropertyBag pNewSet = new PropertyBag();

					pNewSet.Add(m_pGlobalProperties);
					pNewSet.Add(a_PropertiesDestination);

					a_PropertiesDestination = pNewSet;
				}
			}

			Packet p = new Packet();

			p.Class = PacketClass.SERVER;
			p.Type = PacketType.AUDIO;
			p.Command = PacketCommand.MONITOR;
			p.Operation = StateOperation.CREATE;

			p.FromClassRoom = a_pClassRoom;

			p.AddData(a_pSource1);
			p.AddData(a_pSource2);
			p.AddData(a_Properties);

			if(null != a_PropertiesDestination)
			{
				p.AddData(a_PropertiesDestination);
			}

			Utils.Communication.SendToStateManager(p);
		}


		/// <summary>
		/// Mirrors SendStartDiscuss step for step; only the command differs.
		/// </summary>
		private void SendStartInstruct(IClassRoom a_pClassRoom, object a_pSource1, object a_pSource2, IPropertyBag a_Properties, IPropertyBag a_PropertiesDestination)
		{
			if(null != m_pGlobalProperties)
			{
				if(null != a_Properties)
				{
					PropertyBag pNewSet = new PropertyBag();

					pNewSet.Add(m_pGlobalProperties);
					pNewSet.Add(a_Properties);

					a_Properties = pNewSet;
				}
				else
				{
					a_Properties = m_pGlobalProperties;
				}

				if(null != a_PropertiesDestination)
				{
					PropertyBag pNewSet = new PropertyBag();

					pNewSet.Add(m_pGlobalProperties);
					pNewSet.Add(a_PropertiesDestination);

					a_PropertiesDestination = pNewSet;
				}
			}

			Packet p = new Packet();

			p.Class = PacketClass.SERVER;
			p.Type = PacketType.AUDIO;
			p.Command = PacketCommand.INSTRUCT;
			p.Operation = StateOperation.CREATE;

			p.FromClassRoom = a_pClassRoom;

			p.AddData(a_pSource1);
			p.AddData(a_pSource2);
			p.AddData(a_Properties);

			if(null != a_PropertiesDestination)
			{
				p.AddData(a_PropertiesDestination);
			}

			Utils.Communication.SendToStateManager(p);
		}

		
		/// <summary>
		/// Applies the same global merge as the join path, then sends one group object and the
		/// properties under the DISCUSS command.
		/// </summary>
		private void SendStartAudio(IClassRoom a_pClassRoom, object a_pGroup, IPropertyBag a_Properties)
		{
			if(null != m_pGlobalProperties)
			{
				if(null != a_Properties)
				{
					PropertyBag pNewSet = new PropertyBag();

					pNewSet.Add(m_pGlobalProperties);
					pNewSet.Add(a_Properties);

					a_Properties = pNewSet;
				}
				else
				{
					a_Properties = m_pGlobalProperties;
				}
			}

			Packet p = new Packet();

            p.Class = PacketClass.SERVER;

            p.Type = PacketType.AUDIO;
			p.Command = PacketCommand.DISCUSS;
            p.Operation = StateOperation.CREATE;

			p.FromClassRoom = a_pClassRoom;

			p.AddData(a_pGroup);
			p.AddData(a_Properties);

			Utils.Communication.SendToStateManager(p);
		}


		/// <summary>
		/// No properties and no merge: ending needs only the group identity.
		/// </summary>
		private void SendEndAudio(IClassRoom a_pClassRoom, object a_pGroup)
		{
			Packet p = new Packet();

            p.Class = PacketClass.SERVER;
            p.Type = PacketType.AUDIO;
			p.Command = PacketCommand.NONE;
            p.Operation = StateOperation.DELETE;

			p.FromClassRoom = a_pClassRoom;

			p.AddData(a_pGroup);

			Utils.Communication.SendToStateManager(p);
		}


		private void SendEndAudio(IClassRoom a_pClassRoom, object a_pSource1, object a_pSource2)
		{
			Packet p = new Packet();

            p.Class = PacketClass.SERVER;
            p.Type = PacketType.AUDIO;
			p.Command = PacketCommand.NONE;
            p.Operation = StateOperation.DELETE;

			p.FromClassRoom = a_pClassRoom;

			p.AddData(a_pSource1);
			p.AddData(a_pSource2);

			Utils.Communication.SendToStateManager(p);
		}
		

		#region Dispose

        /// <summary>
        /// Only managed cleanup exists; when disposing is false, as a finalizer path would pass,
        /// nothing runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The class declares no finalizer, so this call matters only for a subclass that adds
            // one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing is held that needs releasing, so disposing has no effect beyond suppressing
        /// finalization.
        /// </summary>
        private void ReleaseResources()
        {
        }

		#endregion	// Dispose
    }
}
