namespace CalroMex.Models
{
    public enum VolumeButtonAction
    {
        None,
        StartTimer,
        StopTimer
    }
}
