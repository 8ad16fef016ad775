namespace CalroMex.Models
{
    /// <summary>
    /// Position values used in messages to a target.
    /// </summary>
    public enum TargetMessage
    {
        ShowLeft,
        ShowCenter,
        ShowRight
    }
}
