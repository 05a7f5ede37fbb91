namespace HAUtility.DataDefinition
{
    /// <summary>
    /// State of the HA server side; values must not be renumbered.
    /// </summary>
    public enum HAServerState
    {
        NULL = 0,
        DISABLE = 1,
        WAITING = 2,       //Can't Connected to Redis service, but Published others HA Server IP-addr. (INIT state)
        ENABLE = 3,        //Can't Connected to Redis service, but Published this HA Server IP-addr.
    }
}
