namespace CalroMex.Models
{
    /// <summary>
    /// The figures an announcement can report, for the current string or for all strings.
    /// </summary>
    public enum AnnouncementMetric
    {
        CurrentStringTotalRawTime,
        CurrentStringFirstShotTime,
        CurrentStringNumberOfShotBeforePar,
        AllStringsTotalRawTime
    }
}
