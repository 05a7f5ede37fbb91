using System;

namespace HAUtility.DataDefinition
{
    /// <summary>
    /// Reply part of a REDIS_MESSAGE: the kind of reply and its payload.
    /// </summary>
    [Serializable]
    public class MESSAGE_RESPONSE
    {
        public RESPONSE_TYPE ResponseType { get; set; }
        public object ResponseMessage { get; set; }
    }
}
