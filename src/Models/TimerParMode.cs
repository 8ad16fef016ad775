namespace CalroMex.Models
{
    /// <summary>
    /// Par mode: none, by time, by shots, or both combined.
    /// </summary>
    public enum TimerParMode
    {
        NoPar,
        Time,
        Shots,
        TimeAndShots,
        TimeOrShots
    }
}
