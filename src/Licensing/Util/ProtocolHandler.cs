/*
 * Wraps a connectivity client and its "License" extension to ask a license server for licenses on
 * behalf of client addresses, and turns each server reply into a LicenseReply raised through
 * LicenseEvent together with the address passed as the request tag. Start stores the server
 * address and connects; while started, each disconnect triggers a new connect to that address.
 * Requests go out only after the Connected callback has set mConnected. Stop, also reached through
 * Dispose, ends this cycle and releases the client.
 */
using System;
using System.Collections.Generic;

using Roundabout;
using Pridelio.Licensing;
using CMCCommon;
using STM.Events;

namespace STM
{
    /// <summary>
    /// One license request: the client address it is for, the product id and the command.
    /// </summary>
    class LicenseQuery
    {
        public CMCClientAddress Client;
        public string Id;
        public ServerClientCommon.Command Action;
    }

    class ClientLicenseHandler : IDisposable
    {
        public delegate void LicenseEventHandler(LicenseReply reply, CMCClientAddress client);
        public event LicenseEventHandler LicenseEvent;

        private ConnectivityClient mCommCln;
        private ClientExtension mCln;
        private string mServerAddress;
        private ExtensionInterface mExtInt;

        private List<LicenseQuery> mQueryQueue;

        private bool mConnected;
        private bool mStarted;

        public ClientLicenseHandler()
        {
            
            mQueryQueue = new List<LicenseQuery>();

            // Create communication client
            mCommCln = new ConnectivityClient();

            // Set the name to congest whether we're connecting to an subserver or a license server
            mCommCln.UserCustomInfo = "LicenseServer";

            mCommCln.Disconnected += new ClientEvents.DisconnectedCallback(CommDisconnected);
            mCommCln.Connected += new ClientEvents.ConnectedCallback(CommConnected);

            // Create client extension
            mCln = new ClientExtension( mCommCln.GetExtensionInterface("License") );
            mCln.LicenseResult += new ClientExtension.LicenseResultHandler(LicenseResult);
            mCln.LicenseSWIDs += new ClientExtension.LicenseSWIDsHandler(LicenseSWIDs);
            mCln.LicenseSWIDCount += new ClientExtension.LicenseSWIDCountHandler(LicenseSWIDcount);

            // Manage state
            mStarted = false;
        }

        private void Cleanup()
        {
            Stop();
        }

        public void Start(string serverAddress)
        {
            mServerAddress = serverAddress;
            mStarted = true;

            mCommCln.Connect(serverAddress);
        }

        public void Stop()
        {
            // Cleared before disconnecting so that CommDisconnected, which reconnects only while
            // mStarted is true, does not reconnect the client being stopped.
            mStarted = false;
            mQueryQueue.Clear();

            if (mCommCln != null)
            {
                mCommCln.Disconnect();
            }

            if (mCommCln != null)
            {
                // Unsubscribing with new delegate instances works because delegates compare equal
                // when they wrap the same method on the same object.
                mCommCln.Disconnected -= new ClientEvents.DisconnectedCallback(CommDisconnected);
                mCommCln.Connected -= new ClientEvents.ConnectedCallback(CommConnected);
            }

            if (mCln != null)
            {
                mCln.LicenseResult -= new ClientExtension.LicenseResultHandler(LicenseResult);
                mCln.LicenseSWIDs -= new ClientExtension.LicenseSWIDsHandler(LicenseSWIDs);
                mCln.LicenseSWIDCount -= new ClientExtension.LicenseSWIDCountHandler(LicenseSWIDcount);
            }

            if (mCommCln != null)
            {
                mCommCln.Dispose();
            }

            // Both references are dropped, so a second Stop, as from Dispose after Stop, finds
            // them null and skips each step.
            mCommCln = null;
            mCln = null;

        }

        public void QueryLicense(CMCClientAddress user, string a_ProductId)
        {
            // Requests made while not connected are dropped rather than queued, and the caller
            // gets no reply for them.
            if (mConnected)
            {
                mCln.AquireLicense(a_ProductId, user );
            }
        }

        public void AskLicensesInDB(CMCClientAddress user)
        {
            if ( mConnected )
            {
                mCln.QueryAvailableSWIDs( user );
            }
        }

        public void ReleaseLicense(CMCClientAddress user, string a_ProductId)
        {
            if (mConnected)
            {
                mCln.ReleaseLicense(a_ProductId, user);
            }
        }

        public void QueryLicenseCount(CMCClientAddress user, string a_ProductId)
        {
            mCln.QueryLicenseCount(user, a_ProductId);
        }
        
        private void CommDisconnected()
        {
            mConnected = false;

            if (mCommCln != null && mStarted == true)
                    mCommCln.Connect(mServerAddress);
        }

        /// <summary>
        /// False means a new session rather than a restored one: ReleaseAllLicenses is called and
        /// listeners get LicenseEvent with a null reply and a null address. mConnected is set only
        /// afterwards, so requests made from inside that event handler are still dropped.
        /// </summary>
        private void CommConnected(bool restored)
        {
            if (restored == false)
            {
                mCln.ReleaseAllLicenses();

                if ( LicenseEvent != null )
                    LicenseEvent(null, null);
            }
            mConnected = true;
        }

        /// <summary>
        /// Answers the available-SWID query with Action Free and Result Ok fixed and the list
        /// passed on. The tag is cast to CMCClientAddress, giving null when it is of another type.
        /// </summary>
        private void LicenseSWIDs(System.Collections.Generic.List<Pridelio.Licensing.SwidResult> SWIDs, object tag)
        {
            LicenseReply reply = new LicenseReply();
            reply.License = null;
            reply.Action = ServerClientCommon.Command.Free;
            reply.Result = ServerClientCommon.Result.Ok;
            reply.AvailableSWIDs = SWIDs;

            if (LicenseEvent != null)
                LicenseEvent(reply, tag as CMCClientAddress);
        }

        private void LicenseResult(ServerClientCommon.Command command, string SWID, License license, ServerClientCommon.Result result, object tag)
        {
            LicenseReply reply = new LicenseReply();
            reply.License = license;
            reply.Action = command;
            reply.Result = result;
            reply.AvailableSWIDs = null;

            if (LicenseEvent != null)
                LicenseEvent(reply, tag as CMCClientAddress);
        }

        /// <summary>
        /// Wraps the single count result in a one-item list, so listeners read counts and SWID
        /// lists from the same AvailableSWIDs field.
        /// </summary>
        private void LicenseSWIDcount(SwidResult swidResult, object tag)
        {
            LicenseReply reply = new LicenseReply();
            reply.License = null;
            reply.Action = ServerClientCommon.Command.Count;
            reply.Result = ServerClientCommon.Result.Ok;
            reply.AvailableSWIDs = new List<SwidResult>();
            reply.AvailableSWIDs.Add( swidResult );

            if (LicenseEvent != null)
                LicenseEvent(reply, tag as CMCClientAddress);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Cleanup();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
