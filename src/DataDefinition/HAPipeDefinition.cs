/*
 * Names the pipes used between the client and server services, their user interfaces, the
 * record-file recovery tool and the tray icons, and defines two serializable messages that pair a
 * type code with an optional payload. A sender and receiver must use the same name string for a
 * pipe to meet. Serializing a message also serializes its Data, so the payload's own type must be
 * serializable too.
 */
using System;

namespace HAUtility.DataDefinition
{
    public class PIPE_NAME
    {
        public static readonly string HA_SERVICE_PIPE = "HAClientService";
        public static readonly string HA_SERVER_SERVICE_PIPE = "HAServerService";

        public static readonly string HA_UI_PIPE = "HAClientUserInterface";
        public static readonly string HA_SERVER_UI_PIPE = "HAServerUserInterface";

        /// <summary>
        /// The recovery pipes come as a pair, one for each direction, so the UI and the service
        /// each write on one name and read on the other.
        /// </summary>
        public static readonly string HA_REC_FILE_RECOVERY_UI_TO_SERVICE_PIPE = "HARecFileRecoveryUIToService";
        public static readonly string HA_REC_FILE_RECOVERY_SERVICE_TO_UI_PIPE = "HARecFileRecoveryServiceToUI";

        public static readonly string HA_CLIENT_TRAYICON_PIPE = "HAClientTrayIconInterface";
        public static readonly string HA_SERVER_TRAYICON_PIPE = "HAServerTrayIconInterface";
    }

    [Serializable()]
    public class PIPE_CLIENT_MESSAGE
    {
        public PIPE_CLIENT_MESSAGE_TYPE Type;
        public object Data;

        /// <summary>
        /// Data stays null with this constructor, so the receiver must handle a message with no
        /// payload.
        /// </summary>
        public PIPE_CLIENT_MESSAGE(PIPE_CLIENT_MESSAGE_TYPE type)
        {
            Type = type;
        }

        public PIPE_CLIENT_MESSAGE(PIPE_CLIENT_MESSAGE_TYPE type, Object data)
        {
            Type = type;
            Data = data;
        }
    }

    [Serializable()]
    public class PIPE_SERVER_MESSAGE
    {
        public PIPE_SERVER_MESSAGE_TYPE Type;
        public object Data;

        public PIPE_SERVER_MESSAGE(PIPE_SERVER_MESSAGE_TYPE type)
        {
            Type = type;
        }

        public PIPE_SERVER_MESSAGE(PIPE_SERVER_MESSAGE_TYPE type, Object data)
        {
            Type = type;
            Data = data;
        }
    }
}
