// Stand-in for the host SDK's settings contracts.
using System;

namespace PriraTor.Connectors.Sdk.Client
{
    public enum SettingKind
    {
        Text,
        Password,
        Browse
    }

    public enum ConnectorTextBoxValidations
    {
        None,
        IntegerOnly
    }

    public class Setting
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public SettingKind Kind { get; set; }
        public ConnectorTextBoxValidations Validation { get; set; }
        public string Value { get; set; }
    }

    public interface ISettings
    {
        Setting this[string id] { get; }
        void AddTextSetting(string id, string display_name, string description, ConnectorTextBoxValidations validation = ConnectorTextBoxValidations.None, string default_value = null);
        void AddPasswordSetting(string id, string display_name, string description);
        void AddBrowseSetting(string id, string display_name, string description);
        event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;
    }

    /// <summary>
    /// Raised when the user browses a setting: NewValue is taken unless Cancel is set.
    /// </summary>
    public class SettingBrowsingEventArgs : EventArgs
    {
        public IContext Context { get; set; }
        public Setting CurrentSetting { get; set; }
        public ISettings ConnectionSettings { get; set; }
        public ISettings ActionSettings { get; set; }
        public string NewValue { get; set; }
        public bool Cancel { get; set; }
    }
}
