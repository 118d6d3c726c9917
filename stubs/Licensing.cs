// Stand-in for the licence server client (Roundabout / Pridelio.Licensing). There is no licence
// server here: the connection is reported made, and every request that reaches it is refused.
using System;
using System.Collections.Generic;

namespace Pridelio.Licensing
{
    [Serializable]
    public class License
    {
    }

    [Serializable]
    public class SwidResult
    {
    }

    public class ServerClientCommon
    {
        [Serializable]
        public enum Command { Acquire, Release, Free, Count }

        [Serializable]
        public enum Result { Ok, Refused }
    }

    public class ClientExtension
    {
        public delegate void LicenseResultHandler(ServerClientCommon.Command a_Command, string a_strSwid, License a_License, ServerClientCommon.Result a_Result, object a_Tag);
        public delegate void LicenseSWIDsHandler(List<SwidResult> a_Swids, object a_Tag);
        public delegate void LicenseSWIDCountHandler(SwidResult a_Result, object a_Tag);

        public event LicenseResultHandler LicenseResult;
        public event LicenseSWIDsHandler LicenseSWIDs;
        public event LicenseSWIDCountHandler LicenseSWIDCount;

        public ClientExtension(Roundabout.ExtensionInterface a_pInterface)
        {
        }

        public void AquireLicense(string a_strProductId, object a_Tag)
        {
            Refuse(ServerClientCommon.Command.Acquire, a_strProductId, a_Tag);
        }

        public void ReleaseLicense(string a_strProductId, object a_Tag)
        {
            Refuse(ServerClientCommon.Command.Release, a_strProductId, a_Tag);
        }

        public void QueryAvailableSWIDs(object a_Tag)
        {
            Refuse(ServerClientCommon.Command.Free, null, a_Tag);
        }

        public void QueryLicenseCount(object a_Tag, string a_strProductId)
        {
            Refuse(ServerClientCommon.Command.Count, a_strProductId, a_Tag);
        }

        public void ReleaseAllLicenses()
        {
        }

        private void Refuse(ServerClientCommon.Command a_Command, string a_strProductId, object a_Tag)
        {
            if (LicenseResult != null)
                LicenseResult(a_Command, a_strProductId, null, ServerClientCommon.Result.Refused, a_Tag);
        }
    }
}

namespace Roundabout
{
    public class ExtensionInterface
    {
    }

    public class ClientEvents
    {
        public delegate void DisconnectedCallback();
        public delegate void ConnectedCallback(bool a_bRestored);
    }

    public class ConnectivityClient : IDisposable
    {
        public string UserCustomInfo { get; set; }
        public event ClientEvents.DisconnectedCallback Disconnected;
        public event ClientEvents.ConnectedCallback Connected;

        public ExtensionInterface GetExtensionInterface(string a_strName)
        {
            return new ExtensionInterface();
        }

        /// <summary>Stands in for the licence server at the address: reports a fresh connection.</summary>
        public void Connect(string a_strServerAddress)
        {
            if (Connected != null)
                Connected(false);
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
        }
    }
}
