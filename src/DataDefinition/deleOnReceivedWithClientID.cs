/*
 * Same as deleOnReceived, but also passes the sending client's ID.
 */
using System;

namespace HAUtility.DataDefinition
{
    public delegate void deleOnReceivedWithClientID(string strClientID, byte[] Buffer, int nReceivedLen);
}
