/*
 * Defines integer command codes, with NONE fixed at zero and every later member numbered
 * implicitly in declaration order, one after the previous.
 */
namespace STM.Enums
{
    public enum PacketCommand
    {
        /// <summary>
        /// NONE is pinned to zero, which is also the value a PacketCommand field holds before
        /// anything is assigned.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// The implicit numbering gives LOGIN 1, LOGOUT 2, WHO_IS_STATE_MANAGER 3, JOIN_CLASSROOM 4
        /// and CREATE_SESSION 5.
        /// </summary>
        LOGIN,
        LOGOUT,
        WHO_IS_STATE_MANAGER,
        JOIN_CLASSROOM,

        CREATE_SESSION,
        CLASSROOM_LIST,
        CLASSROOM,
        CLASSROOM_SESSION,
        CLASSROOM_USER,
        CLASSROOM_STATE,
        SESSION_USER,
        SESSION_STATE,
        USER_LIST,
        USER_STATE,
        REMOVE_USER,
        USER_LOGIN,

        MODIFYSTATE,
        PROPERTIES,
        PROPERTIES_SESSION,

        DISCUSS,
        MONITOR,
        INSTRUCT,

        SIPCALL,
        SCREENTRANSFER,
        SNAPSHOT,
        THUMBNAIL,              //원격접속 시 화면 썸네일 큰화면 빅뷰
        REMOTECONTROL,
        LOCK_SCREEN,
        LOCK_KEYBOARD,
        LOCK_MOUSE,

        PROGRAM,
        DOCUMENT,
        HANDOUT,
        BROWSER,
        BROWSERMASTER,
        BROWSERCMD,
        EVENTCALL,
        MARKER,
        SENDFILE,
        WATCHFOLDER,
        LISTENFOLDER,
        OBJECT,
        STREAM,
        STREAM_REMOVE,
        STREAM_SERVERS,
        STREAM_STREAMS,
        STREAM_FILES,
        STREAM_SERVER_LIST,
        START,
        JOIN,

        MOVE_SERVICE,
        LIST_SERVICES,
        REGISTER_RECEIVER,
        UNREGISTER_RECEIVER,
        CREATE_USER,
        EXTERNAL_APP_START,
        WEBCAM_START,

        ERROR,
        APPLIST,
        DELIVER_OBJECT,
        DELIVER_SERVICE_OBJECT,

        SCREENTRANSFER_CHANGE,

        SHUTDOWNCOMMAND,
        RECORDING,
        PLAYBACK,

        LICENSE,
        LICENSESINDB,
        /// <summary>
        /// Counting on, LICENSECOUNTQUERY ends at 68; inserting or reordering any member shifts the
        /// value of every member after it.
        /// </summary>
        LICENSECOUNTQUERY,
    }
}
