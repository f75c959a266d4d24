// Stand-in for Xamarin.Essentials.DeviceInfo (the served package is a reference build that
// throws). The host sets what the device reports.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Manufacturer { get; set; } = "";
        public static string Model { get; set; } = "";
        public static string Name { get; set; } = "";
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;
    }

    public struct DevicePlatform
    {
        readonly string _name;

        DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform Create(string name)
        {
            return new DevicePlatform(name);
        }

        public override string ToString()
        {
            return _name ?? "";
        }
    }
}
