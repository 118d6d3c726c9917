namespace STM {
    namespace Enums {
        /// <summary>
        /// Enumerates the (logical) audio modes
        /// </summary>
        enum AudioMode
        {
            /// <summary>
            /// We are using the multicasting method
            /// </summary>
            Multicast,
            /// <summary>
            /// We are using the unicasting method
            /// </summary>
            Unicast,
            /// <summary>
            /// We are using the SIP protocol
            /// </summary>
            SIP
        }

        /// <summary>
        /// This enumeration can be used to decide to what class should be a given class
        /// connected
        /// </summary>
        public enum PacketClass
        {
            SERVER,
            CLIENT,
            GUI
        }

        /// <summary>
        /// Operation of a state or of a packet. The names of the several naming generations that mean
        /// the same thing share one value.
        /// </summary>
        public enum StateOperation
        {
            None = 0, soNone = None, Apply = None,
            Set = 1, Add = Set, _Set = Set, soAdd = Set, Start = Set, INSERT = Set, CREATE = Set, SET = Set,
            PUT = Set, ADD = Set, SOP_ADD = Set, OPERATION_ON = Set,
            Delete = 2, Remove = Delete, _Remove = Delete, _Stop = Delete, soRemove = Delete, delete = Delete,
            End = Delete, REMOVE = Delete, DELETE = Delete, DEL = Delete, SOP_DELETE = Delete, CLEAR = Delete,
            OPERATION_OFF = Delete, UNSET = Delete,
            GET = 3, QUERY = GET,
            SOP_UPDATE = 4
        }

        public enum UserType
        {
            None = 0,
            Controller, SERVER = Controller, STATE_MANAGER = Controller,
            SubController, RELAY_CLIENT = SubController, idRelay = SubController,
            idTutor, idStudent,
            Operator, Admin, Supervisor, Commissioner, Engineer, ChangeManag
        }

        public enum LoginStatus
        {
            Logged_Out = 0, DISCONNECTED = Logged_Out,
            Login_to_Server, LOGGED_OUT = Login_to_Server,
            CONNECTED, Logging_in, Logging_out, Login_Failed, Timeout, VERSIONS_NOT_COMPATIBLE
        }

        public enum SessionType
        {
            Local
        }

        public enum UtilPropertySetType
        {
            USER_PROPERTYSET, GLOBAL_PROPERTYSET
        }

        public enum FileOpenType
        {
            DOCUMENT, PROGRAM, MEDIA, STREAM
        }
    }
}
