/*
 * Builds a reply whose ID is the local time as yyyyMMddHHmmss times 1000 plus milliseconds, a
 * 17-digit number.
 */
using System;

namespace HAUtility.HAFileInterface.FileMessage
{
    public class ResponseFromClient
    {
        public ulong ID { get; set; }
        public string Result { get; set; }

        public ResponseFromClient()
        {
            var curTime = DateTime.Now;
            ID = Convert.ToUInt64(curTime.ToString("yyyyMMddHHmmss")) * 1000 + Convert.ToUInt64(curTime.Millisecond);            
        }
    }
}
