namespace CalroMex.Models
{
    /// <summary>
    /// Marker interface with no members; any type can implement it without adding code.
    /// </summary>
    public interface IScoringSchema
    {
    }
}
