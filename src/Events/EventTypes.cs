using System;
using System.Collections.Generic;
using STM.Enums;
using STM.Objects;

namespace STM.Events
{
    public delegate void STMLoginStatusChanged(LoginStatus a_Status);
    public delegate void STMItemPropertyChanged(IClassRoom a_pClassRoom, IItem a_pItem, string a_strPath, IStateList a_pStateList, StateOperation a_Operation);
    public delegate void STMOwnPropertyChanged(string a_strName, object a_Value, bool a_bHidden, bool a_bRemoved);
    public delegate void STMScreenTransferStart(IUser a_pUser, ref ScreenTransfer.ScreenView a_pView);
    public delegate void STMThumbnailReceiveStart(IUser a_pUser, ref int a_iWindow);
    public delegate void STMLockWindowCreating(ref object a_MainWindowControl);

    public interface IVersionInfo
    {
        int Major { get; }
        int Minor { get; }
        int Build { get; }
    }

    /// <summary>
    /// Answer of the licence server to a licence request.
    /// </summary>
    [Serializable]
    public class LicenseReply
    {
        public Pridelio.Licensing.License License;
        public Pridelio.Licensing.ServerClientCommon.Command Action;
        public Pridelio.Licensing.ServerClientCommon.Result Result;
        public List<Pridelio.Licensing.SwidResult> AvailableSWIDs;
    }

    public class IFileShareItem
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public int AccessRights { get; set; }
    }

    public class FileListReceivedEventArgs : EventArgs
    {
        public FileListReceivedEventArgs(IClassRoom a_pClassRoom, IUser a_pUser, string a_strPath, System.IO.FileInfo[] a_Files, bool a_bIsShare)
        {
            ClassRoom = a_pClassRoom;
            User = a_pUser;
            Path = a_strPath;
            Files = a_Files;
            IsShare = a_bIsShare;
        }

        public IClassRoom ClassRoom { get; private set; }
        public IUser User { get; private set; }
        public string Path { get; private set; }
        public System.IO.FileInfo[] Files { get; private set; }
        public bool IsShare { get; private set; }
    }

    public class ShareListReceivedEventArgs : EventArgs
    {
        public ShareListReceivedEventArgs(IClassRoom a_pClassRoom, IUser a_pUser, IFileShareItem[] a_Shares)
        {
            ClassRoom = a_pClassRoom;
            User = a_pUser;
            Shares = a_Shares;
        }

        public IClassRoom ClassRoom { get; private set; }
        public IUser User { get; private set; }
        public IFileShareItem[] Shares { get; private set; }
    }

    public class StartTransferEventArgs : EventArgs
    {
        public StartTransferEventArgs(CMC.FileUtility.IFileTransfer a_pTransfer)
        {
            Transfer = a_pTransfer;
        }

        public CMC.FileUtility.IFileTransfer Transfer { get; private set; }
    }

    public class FileStartEventArgs : EventArgs
    {
        public FileStartEventArgs(IClassRoom a_pClassRoom, IItem a_pDestination, StartTransferEventArgs a_pTransfer)
        {
            ClassRoom = a_pClassRoom;
            Destination = a_pDestination;
            Transfer = a_pTransfer;
        }

        public IClassRoom ClassRoom { get; private set; }
        public IItem Destination { get; private set; }
        public StartTransferEventArgs Transfer { get; private set; }
    }

    public class FolderUpdatedEventArgs : EventArgs
    {
        public FolderUpdatedEventArgs(IClassRoom a_pClassRoom, IUser a_pUser, string a_strPath, bool a_bIsShare)
        {
            ClassRoom = a_pClassRoom;
            User = a_pUser;
            Path = a_strPath;
            IsShare = a_bIsShare;
        }

        public IClassRoom ClassRoom { get; private set; }
        public IUser User { get; private set; }
        public string Path { get; private set; }
        public bool IsShare { get; private set; }
    }
}
