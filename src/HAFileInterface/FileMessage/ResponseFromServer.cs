/*
 * Server response carrying a result string and a time-based numeric ID.
 */
using System;

namespace HAUtility.HAFileInterface.FileMessage
{
    public class ResponseFromServer
    {
        public ulong ID { get; set; }
        public string Result { get; set; }

        public ResponseFromServer()
        {
            DateTime dt = DateTime.Now;
            // The yyyyMMddHHmmss digits of local time are multiplied by 1000 and the milliseconds
            // added, so at 456 ms the ID ends in 456.
            this.ID = Convert.ToUInt64(dt.ToString("yyyyMMddHHmmss")) * 1000 + Convert.ToUInt64(dt.Millisecond);
        }
    }
}
