namespace CalroMex.Services
{
    public enum LoggerEventName
    {
        StartButtonTouched,
        StopButtonTouched,
        ShareScreenshotUsed,
        ShareLinkUsed,
        SaveStringsUsed,
        CheckMicTestFinished,
        VolumeUsedToStartTimer
    }
}
