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
    }
}
