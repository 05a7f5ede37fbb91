namespace HAUtility.DataDefinition
{
    /// <summary>
    /// Values are stored in the cache, so their numbers must stay the same; FAILURE marks an error
    /// state, not a role.
    /// </summary>
    public enum HAClientState
    {
        NULL = 0,
        DISABLE = 1,
        WAITING = 2,       //Connected to Redis service, but not connected to HA Server (INIT state)
        ACTIVE = 3,        //Connected to Redis service and connected to HA Server as Active
        STANDBY = 4,       //Connected to Redis service and connected to HA Server as Standby
        FAKEACTIVE = 5,    // Disconnected to HA Server as Active And Standby Started
        FAILURE = 6,       // Can't Connected to Redis service (see other redis message) -> kind of error status
    }
}
