namespace Dorvetec.Trinethra.Util
{
    /// <summary>
    /// Status of a visit's FA timer as the visit keeps it (the values of <see cref="TimerState"/>).
    /// </summary>
    public enum TimerStatus
    {
        Ticking = TimerState.RUNNING,
        Completed = TimerState.STOPPED
    }

    /// <summary>
    /// Device and image stream states the shell hands to the imaging page (UpdateStatus); the codes of Errors.xml.
    /// </summary>
    public enum PLAYER_STATE
    {
        PLAYER_IMAGESTREAM_DISCONNECTED = 100,
        PLAYER_IMAGESTREAM_NOT_STARTED = 113,
        PLAYER_IMAGESTREAM_CONNECTED = 114,
        PLAYER_DEVICE_REMOVED = 115
    }
}
