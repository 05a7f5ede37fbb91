/*
 * Pipe message types for recording file recovery, covering start, stop, completion, progress and
 * errors.
 */
namespace HAUtility.DataDefinition
{
    public enum RECFILERECOVERY_PIPE_MESSAGE_TYPE
    { 
        NONE = 0,
        EVENT,
        ERROR,
        RECOVERY_START,
        RECFILES_INFO,
        RECOVERY_STOP,
        RECOVERY_COMPLETE,
        RECFILE_INFO,
        RECFILE_PROGRESS,
        RECFILE_SUCCESS
    }
}
