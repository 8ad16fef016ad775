// Stand-in for Plugin.DeviceInfo: CrossDeviceInfo.Current describes the machine the program runs on. Not the real package.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new MachineDeviceInfo();

        private sealed class MachineDeviceInfo : IDeviceInfo
        {
            public string Model => Environment.MachineName;
            public string Version => Environment.OSVersion.Version.ToString();
            public Idiom Idiom => Idiom.Phone;
        }
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Idiom
    {
        Unknown,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch,
        Car
    }

    public interface IDeviceInfo
    {
        string Model { get; }
        string Version { get; }
        Idiom Idiom { get; }
    }
}
