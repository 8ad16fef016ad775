namespace CalroMex.Models
{
    /// <summary>
    /// None is 0, so an unset field reads as None. Reordering changes stored values.
    /// </summary>
    public enum ScoringType
    {
        None,
        TimePlusPenalties,
        PointsWithHitFactor
    }
}
