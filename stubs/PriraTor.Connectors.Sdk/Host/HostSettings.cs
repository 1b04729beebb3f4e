// Stand-in for the host's settings store: keeps each definition by id, its default as the first value.
using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Sdk.Host
{
    public class HostSettings : ISettings
    {
        readonly Dictionary<string, Setting> _settings = new Dictionary<string, Setting>();

        public Setting this[string id] => _settings[id];

        public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        public void AddTextSetting(string id, string display_name, string description, ConnectorTextBoxValidations validation = ConnectorTextBoxValidations.None, string default_value = null)
        {
            Add(id, display_name, description, SettingKind.Text, validation, default_value);
        }

        public void AddPasswordSetting(string id, string display_name, string description)
        {
            Add(id, display_name, description, SettingKind.Password, ConnectorTextBoxValidations.None, null);
        }

        public void AddBrowseSetting(string id, string display_name, string description)
        {
            Add(id, display_name, description, SettingKind.Browse, ConnectorTextBoxValidations.None, null);
        }

        void Add(string id, string display_name, string description, SettingKind kind, ConnectorTextBoxValidations validation, string value)
        {
            _settings[id] = new Setting { Id = id, DisplayName = display_name, Description = description, Kind = kind, Validation = validation, Value = value };
        }
    }
}
