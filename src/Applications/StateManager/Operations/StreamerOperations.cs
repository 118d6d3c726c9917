/*
 * Starts, joins and stops media streams for classroom items and discovers streaming servers. Start
 * has Camelot's streamer start a stream, then Join reports it to the state manager with the
 * destination, device name, stream id and SDP address. One Stop overload asks the state manager to
 * drop a destination's stream; the other stops the stream on the server and then broadcasts
 * STREAM_REMOVE. Server discovery runs on the thread pool and reports back only through events:
 * StreamerServersReceived on success, or RaiseInternalException. AddServer and RemoveServer change
 * Camelot's server list and then start a fresh discovery.
 */
using System;
using STM.Events;
using STM.Objects;
using System.Collections;
using System.Threading;
using CMCCommon;
using Streamer;
using Streamer.Exceptions;

namespace STM
{
  class StreamerOperations : STM.OperationInterfaces.IStreamerOperations, IDisposable
  {
    /// <summary>
    /// Set to null by the constructor and again when each discovery run ends.
    /// </summary>
    Thread m_GetServersThread;

    public StreamerOperations()
    {
      m_GetServersThread = null;
    }

    /// <summary>
    /// a_StreamInfo must not be null, and it must hold GLOBAL_NAME. a_pServer must hold
    /// DEVICE_NAME, because both values are read through the indexer rather than with TryGet.
    /// </summary>
    public virtual void Join( 
      IClassRoom a_pClassRoom,   
      IItem a_pDestination,      
      Hashtable a_pServer, 
      Hashtable a_StreamInfo)
    {
      Packet l_Packet = new Packet();

      string l_pAddress = null, l_StreamId;
      StreamerProperties StreamProps, ServerProps;

			Hashtable sendToDeviceStreamInfo = null;

      StreamProps = new StreamerProperties(a_StreamInfo);
      ServerProps = new StreamerProperties(a_pServer);

      if (a_StreamInfo == null)
      {
        throw new ArgumentNullException("a_StreamInfo");
      }

      // The SDP path is optional in the stream info; when it is missing, the address is fetched
      // from the server further down.
      l_pAddress = StreamProps.get_TryGetProperty(Streamer.Properties.SDP_PATH);
      l_StreamId = StreamProps[Streamer.Properties.GLOBAL_NAME];
      
			string l_pDeviceName = ServerProps[Streamer.Properties.DEVICE_NAME];

			//If we need a Client Device Stream

			object serverDevice = ServerProps.get_TryGetProperty(Streamer.Properties.JOIN_CLIENT_DEVICE);

			// When the server entry carries JOIN_CLIENT_DEVICE, a stream is started on Camelot's
			// streamer before the join is reported.
			if(serverDevice != null)
			{
				sendToDeviceStreamInfo = new Hashtable();
				
				Utils.Camelot.Streamer.StartStream(a_pServer, a_StreamInfo, ref sendToDeviceStreamInfo);
			}

      // A null or empty SDP path makes Join ask the server for the address by stream id. If it
      // still gets none, it throws NoSuchStreamException and sends no packet.
      if(l_pAddress == null || l_pAddress.Length == 0)
      {
        Utils.Camelot.Streamer.GetSDPAddress( a_pServer, l_StreamId, ref l_pAddress );
        if(l_pAddress == null)
        {
          throw new NoSuchStreamException();
        }
      }

      l_Packet.Class        = Enums.PacketClass.SERVER;
      l_Packet.Type         = Enums.PacketType.STREAMER;
      l_Packet.Command      = Enums.PacketCommand.STREAM;
      l_Packet.Operation    = Enums.StateOperation.SOP_ADD;

      l_Packet.FromClassRoom = a_pClassRoom;

      // Join adds the whole destination item, while the other operation classes add only its
      // SimpleItem.
      l_Packet.AddData(a_pDestination);
      l_Packet.AddData(l_pDeviceName);
      l_Packet.AddData(l_StreamId);
      l_Packet.AddData(l_pAddress);

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// StartStream fills l_StreamInfo, which then becomes the stream info for Join. If StartStream
    /// leaves it null, Join throws ArgumentNullException.
    /// </summary>
    public virtual void Start( 
      IClassRoom a_pClassRoom,   
      IItem a_pDestination,      
      Hashtable a_pServer,
      Hashtable a_StreamInfo) 
    {
      Hashtable l_StreamInfo = null;

      Utils.Camelot.Streamer.StartStream(a_pServer, a_StreamInfo, ref l_StreamInfo);

      Join(a_pClassRoom, a_pDestination, a_pServer, l_StreamInfo);
    }

    /// <summary>
    /// Sends only the destination with STREAM and SOP_DELETE; the server stream itself is not
    /// stopped here.
    /// </summary>
    public virtual void Stop(
      IClassRoom a_pClassRoom,    
      IItem a_pDestination)
    {
      Packet l_Packet = new Packet();

      l_Packet.Class        = Enums.PacketClass.SERVER;
      l_Packet.Type         = Enums.PacketType.STREAMER;
      l_Packet.Command      = Enums.PacketCommand.STREAM;
      l_Packet.Operation    = Enums.StateOperation.SOP_DELETE;

      l_Packet.FromClassRoom = a_pClassRoom;
      l_Packet.AddData(a_pDestination);

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// Stops the stream on the server first. Only if that call returns is STREAM_REMOVE sent,
    /// carrying the server and stream tables and no classroom.
    /// </summary>
    public virtual void Stop(Hashtable a_pServer, Hashtable a_pStream){
      Packet l_Packet = new Packet();

      Utils.Camelot.Streamer.StopStream( a_pServer, a_pStream );

      l_Packet.Class        = Enums.PacketClass.SERVER;
      l_Packet.Type         = Enums.PacketType.STREAMER;
      l_Packet.Command      = Enums.PacketCommand.STREAM_REMOVE;
      l_Packet.Operation    = Enums.StateOperation.SOP_DELETE;

      l_Packet.AddData(a_pServer);
      l_Packet.AddData(a_pStream);

      Utils.Communication.SendToStateManager( l_Packet );
    }

    /// <summary>
    /// Returns at once; the server list arrives later through the StreamerServersReceived event.
    /// </summary>
    public virtual void GetServers()
    {
      ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetServersThread));
    }

    public virtual void ConfigureLocalStreamer(int a_iStreamerId)
    {
      Utils.Camelot.Streamer.ConfigureLocalStreamer( a_iStreamerId );
    }

    public virtual void SetLocalStreamerConfigFilePath(string a_Path)
    {
      Utils.Camelot.Streamer.SetLocalStreamerConfigFilePath( a_Path );
    }

    /// <summary>
    /// The refresh runs after the change, so the next servers-received event already includes the
    /// added server.
    /// </summary>
    public virtual void AddServer(Hashtable a_Server)
    {
      Utils.Camelot.Streamer.AddServer(a_Server);

      GetServers();
    }

    public virtual void RemoveServer(string a_Server)
    {
      Utils.Camelot.Streamer.RemoveServer(a_Server);
      
      GetServers();
    }

    public virtual IStreamerEvents Events
    {
      get { return Utils.Events; }
    }

    /// <summary>
    /// Runs on a thread-pool thread. Any exception not handled below reaches the outer catch and is
    /// reported as an internal exception, including a null server list from Camelot.
    /// </summary>
    private void GetServersThread(object state)
    {
      try
      {
        ArrayList al_pArrServers = null; // array of Hashtables, each server is represented in one Hashtable
        Utils.Camelot.Streamer.GetServers(ref al_pArrServers);

        int l_cServers = al_pArrServers.Count;
        string l_pAddress = null;

        CMCCommon.StreamerServer[] l_Servers = new CMCCommon.StreamerServer[l_cServers];

        for (int i = 0; i < l_cServers; i++)
        {
          l_Servers[i] = new CMCCommon.StreamerServer();
          l_Servers[i].Server = al_pArrServers[i] as Hashtable;
          // Both capability flags start as true and are only lowered by the login or network
          // failures caught below.
          l_Servers[i].Server[Streamer.Properties.SERVER_CAN_PUSH] = true;
          l_Servers[i].Server[Streamer.Properties.SERVER_CAN_JOIN] = true;
          ArrayList al_pArrStreams = null;
          {
            try
            {
              // A StreamNotComplete or NoSuchStream error here ends the whole run. The error is
              // reported and no servers-received event is raised for any server, but the finally
              // block still runs.
              Utils.Camelot.Streamer.GetStreams(l_Servers[i].Server, ref al_pArrStreams);
            }
            catch (StreamNotCompleteException l_Ex)
            {
              Utils.Events.RaiseInternalException(l_Ex);
              return;
            }
            catch (NoSuchStreamException l_Ex)
            {
              Utils.Events.RaiseInternalException(l_Ex);
              return;
            }
            catch (Streamer.Exceptions.LoginException)
            {
              // A login failure marks the server as unable to push but still joinable. The stream
              // list stays null, so the server gets empty stream and file arrays.
              l_Servers[i].Server[Streamer.Properties.SERVER_CAN_PUSH] = false;
            }
            catch (System.Net.WebException)
            {
              // A network error marks the server as unable to push and unable to join.
              l_Servers[i].Server[Streamer.Properties.SERVER_CAN_PUSH] = false;
              l_Servers[i].Server[Streamer.Properties.SERVER_CAN_JOIN] = false;
            }
          }

          //set sources
          l_Servers[i].Sources = new string[] { Streamer.HttpTexts.Values.Source.Live, Streamer.HttpTexts.Values.Source.File };

          // Streams and files are only fetched when the stream query returned a list. Otherwise
          // both are set to empty arrays.
          if (al_pArrStreams != null)
          {
            for (int j = 0; j < al_pArrStreams.Count; j++)
            {
              string l_name = (al_pArrStreams[j] as Hashtable)[Streamer.Properties.GLOBAL_NAME] as string;
              // Each stream gets up to 10 tries to fetch its SDP address. An incomplete stream
              // waits 500 ms between tries, so the worst case per stream is 9 waits, 4.5 s. On the
              // tenth failure (iRetries 9) the stream is dropped.
              for (int iRetries = 0; iRetries < 10; iRetries++)
              {
                try
                {
                  Utils.Camelot.Streamer.GetSDPAddress(l_Servers[i].Server, l_name, ref l_pAddress);
                  (al_pArrStreams[j] as Hashtable)[Streamer.Properties.SDP_PATH] = l_pAddress;
                  break;
                }
                catch (NoSuchStreamException)
                {
                  // Removing the entry shifts the later streams down one place. The j-- makes the
                  // loop's j++ revisit the same index. Example: dropping index 2 of 5 sets j to 1,
                  // and the next pass reads index 2, which now holds the former index 3.
                  al_pArrStreams.RemoveAt(j);
                  j--;
                  break;
                }
                catch (StreamNotCompleteException)
                {
                  if (iRetries == 9)
                  {
                    al_pArrStreams.RemoveAt(j);
                    j--;
                    break;
                  }
                  //wait for sdp to be downloadable
                  Thread.Sleep(500);
                }
              }
            }

            // The array holds only the streams that kept an SDP address after the retry loop.
            l_Servers[i].Streams = new Hashtable[al_pArrStreams.Count];
            al_pArrStreams.CopyTo(l_Servers[i].Streams, 0);

            ArrayList al_pArrFiles = null;

            // get Files
            try
            {
              // A network error while listing files leaves the server with an empty file array.
              // Any other exception aborts the whole run through the outer catch.
              Utils.Camelot.Streamer.GetFiles(l_Servers[i].Server, ref al_pArrFiles);

              l_Servers[i].Files = new Hashtable[al_pArrFiles.Count];
              al_pArrFiles.CopyTo(l_Servers[i].Files, 0);
            }
            catch (System.Net.WebException)
            {
              l_Servers[i].Files = new Hashtable[0];
            }
          }
          else
          {
            l_Servers[i].Streams = new Hashtable[0];
            l_Servers[i].Files = new Hashtable[0];
          }
        }
        
        // Raised once, with every server's streams, files and flags collected.
        Utils.Events.RaiseStreamerServersReceived(l_Servers);
      }
      catch (Exception l_Ex)
      {
        Utils.Events.RaiseInternalException(l_Ex);
      }
      finally
      {
        // Runs on both success and failure, so the field is cleared at the end of every run.
        m_GetServersThread = null;
      }
    }

    #region IDisposable Members

    /// <summary>
    /// Discovery work already queued on the thread pool is not affected by disposing.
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
