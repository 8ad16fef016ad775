namespace CalroMex.Models
{
    /// <summary>
    /// Members run from 160 to 920 in steps of 40, and each member's numeric value equals the
    /// number in its name.
    /// </summary>
    public enum BluetoothSensitivityLevel
    {
        Sensitivity160 = 160,
        Sensitivity200 = 200,
        Sensitivity240 = 240,
        Sensitivity280 = 280,
        Sensitivity320 = 320,
        Sensitivity360 = 360,
        Sensitivity400 = 400,
        Sensitivity440 = 440,
        Sensitivity480 = 480,
        Sensitivity520 = 520,
        Sensitivity560 = 560,
        Sensitivity600 = 600,
        Sensitivity640 = 640,
        Sensitivity680 = 680,
        Sensitivity720 = 720,
        Sensitivity760 = 760,
        Sensitivity800 = 800,
        Sensitivity840 = 840,
        Sensitivity880 = 880,
        Sensitivity920 = 920
    }
}
