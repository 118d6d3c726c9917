namespace STM
{
    /// <summary>
    /// Names of the states and of the paths in the state trees.
    /// </summary>
    internal static class Names
    {
        public const string _Root = "_Root";
        public const string _Separator = "/";
        public const string _Events = "_Events";
        public const string _Audio = "Audio";
        public const string _Screen = "Screen";
        public const string _Workstation = "Workstation";
        public const string _Marker = "Marker";
        public const string _Player = "Player";
        public const string _File = "File";
        public const string _Streamer = "Streamer";
        public const string _Whiteboard = "Whiteboard";
        public const string _ExternalApp = "ExternalApp";
        public const string _Webcam = "Webcam";

        /// <summary>
        /// Appends one segment to a state path.
        /// </summary>
        public static string Concat(string a_strPath, string a_strSegment)
        {
            return a_strPath + _Separator + a_strSegment;
        }

        public static class Events
        {
            public const string _This = Names._Events;
            public const string _OnJoin = "_OnJoin";
            public const string _OnLeave = "_OnLeave";
            public const string _OnDelete = "_OnDelete";
            public const string _User = "_EventUser";
            public const string _Session = "_EventSession";
            public const string _Classroom = "_EventClassroom";
        }

        public static class ExternalApp
        {
            public const string _StartTime = "_StartTime";
        }

        public static class File
        {
            public const string _Type = "Type";
            public const string _TypeSend = "Send";
            public const string _TypeGet = "Get";
            public const string _Destination = "Destination";
            public const string _ConnectionType = "ConnectionType";
            public const string _Share = "Share";
            public const string _Filename = "Filename";
            public const string _IP = "IP";
            public const string _Tag = "Tag";

            public static class Listeners
            {
                public const string _This = "Listeners";
            }

            public static class Folders
            {
                public const string _This = "Folders";
            }
        }

        public static class Player
        {
            public const string _EventCall = "EventCall";
        }

        public static class Reserved
        {
            public const string _ServiceActive = "_ServiceActive";
        }

        public static class STM
        {
            public const string _PhoneSystem = "PhoneSystem";
            public const string _Postfix = "Postfix";

            public static class Version
            {
                public const string _Major = "STMVersionMajor";
                public const string _Minor = "STMVersionMinor";
                public const string _Build = "STMVersionBuild";
                public const string _dotNetFramework = "DotNetFramework";
            }
        }

        public static class Screen
        {
            /// <summary>The transfers are the entries of the screen state itself.</summary>
            public const string _Transfer = Names._Screen;
            public const string _Thumbnail = "Thumbnail";

            public static class Transfer
            {
                public static class IP
                {
                    public const string _This = "IP";
                }
            }
        }

        public static class Streamer
        {
            public static class SDPAddress
            {
                public const string _This = "SDPAddress";
            }

            public static class ServerAddress
            {
                public const string _This = "ServerAddress";
            }
        }

        public static class Workstation
        {
            public const string _Applications = "Applications";
            public const string _Documents = "Documents";
        }
    }
}
