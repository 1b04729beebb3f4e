// Stand-in for the host SDK's setting extensions.
using System.Globalization;
using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Sdk.Extensions
{
    public static class SettingExtensions
    {
        public static int ValueAsInt32(this Setting setting)
        {
            return int.Parse(setting.Value, CultureInfo.InvariantCulture);
        }
    }
}
