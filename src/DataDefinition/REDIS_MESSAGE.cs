/*
 * Defines the message that travels over Redis. The constructor gives each message a new Guid as
 * Id, sets the type to NULL and creates an empty MESSAGE_RESPONSE. Clone copies the Id, so the
 * copy still matches the original's reply.
 */
using System;

namespace HAUtility.DataDefinition
{
    /// <summary>
    /// Message carried over Redis. Every new message gets its own Id, by which the publisher waits
    /// for its reply.
    /// </summary>
    [Serializable]
    public class REDIS_MESSAGE : ICloneable
    {
        public string Id { get; set; }
        public REDIS_MESSAGE_TYPE MessageType { get; set; }
        public string PublisherAddress { get; set; }
        public string ConsumerAddress { get; set; }
        public MESSAGE_RESPONSE MessageResponse { get; set; }

        public REDIS_MESSAGE()
        {
            Id = Guid.NewGuid().ToString();
            MessageType = REDIS_MESSAGE_TYPE.NULL;
            // This keeps MessageResponse non-null after construction, which Clone relies on when
            // it reads its fields.
            MessageResponse = new MESSAGE_RESPONSE();
        }

        public object Clone()
        {
            REDIS_MESSAGE temp = new REDIS_MESSAGE();
            temp.Id = Id;
            temp.MessageType = MessageType;
            temp.PublisherAddress = PublisherAddress;
            temp.ConsumerAddress = ConsumerAddress;
            // The copy gets its own MESSAGE_RESPONSE, but ResponseMessage is the same object
            // reference, not a copy of the payload.
            temp.MessageResponse = new MESSAGE_RESPONSE() { ResponseType = MessageResponse.ResponseType, ResponseMessage = MessageResponse.ResponseMessage };
            return temp;
        }
    }
}
