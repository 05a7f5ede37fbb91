/*
 * Defines a callback that gets a received buffer and its valid length.
 */
using System;

namespace HAUtility.DataDefinition
{
    public delegate void deleOnReceived(byte[] Buffer, int nReceivedLen);
}
