/*
 * Declares category codes numbered upward from NONE as zero, and a separate status enum.
 */
namespace STM.Enums
{
    public enum PacketType
    {       
        NONE = 0, RESPONSE, DATABASE, COMMON,

        AUDIO, SCREEN,
        WORKSTATION, BROWSER, PLAYER, MIXER, MARKER, FILE, STREAMER, WHITEBOARD, SERVICE, RELAY, EXT_APP, WEBCAM,
        CHAT, RECORDER, STREAMING, QUEUESYSTEM, TRANSCODING, FILETRANSFER
    }

    public enum RawTypes
    {
        /// <summary>
        /// default(RawTypes) is 0, matching no member.
        /// </summary>
        NO_ERROR = 1, ERROR_VERSION = 2,
    }
}
