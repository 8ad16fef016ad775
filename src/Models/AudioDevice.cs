namespace CalroMex.Models
{
    /// <summary>
    /// Which outputs play audio: speaker and headphones, or headphones only.
    /// </summary>
    public enum AudioDevice
    {
        SpeakerAndHeadphones,
        JustHeadphones
    }
}
