namespace CalroMex.Models
{
    /// <summary>
    /// Values follow declaration order: Points is 0 and the default. Reordering changes stored
    /// values.
    /// </summary>
    public enum ScoreApplication
    {
        Points,
        Seconds
    }
}
