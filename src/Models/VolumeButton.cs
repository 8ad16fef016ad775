namespace CalroMex.Models
{
    public enum VolumeButton
    {
        VolumeUp,
        VolumeDown
    }
}
