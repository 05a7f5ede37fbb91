/*
 * Defines a callback that receives the kind of file change that occurred.
 */
using System.IO;

namespace HAUtility.DataDefinition
{
    public delegate void ConfigFileChangedEventHandler(WatcherChangeTypes changeType);
}
