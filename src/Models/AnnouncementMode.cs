namespace CalroMex.Models
{
    /// <summary>
    /// When announcements are made: never, when the timer stops, or after par.
    /// </summary>
    public enum AnnouncementMode
    {
        Never,
        OnTimerStop,
        AfterPar
    }
}
