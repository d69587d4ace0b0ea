// Stand-in for the configuration-menu plug-in: a menu panel and a boolean toggle.
using System;
using System.IO;

namespace PluginConfig.API
{
    public class ConfigPanel
    {
    }

    public class PluginConfigurator
    {
        public ConfigPanel rootPanel { get; } = new();

        public static PluginConfigurator Create(string displayName, string guid) => new();

        public void SetIconWithURL(string url) => File.ReadAllBytes(new Uri(url).LocalPath);
    }
}

namespace PluginConfig.API.Fields
{
    public class BoolField
    {
        public delegate void BoolValueChangeEventDelegate(bool newValue);

        private bool fieldValue;

        public BoolField(ConfigPanel parentPanel, string displayName, string guid, bool defaultValue) => fieldValue = defaultValue;

        public event BoolValueChangeEventDelegate onValueChange;

        // A click on the toggle: the new value is stored before the listeners hear of it.
        public bool value
        {
            get => fieldValue;
            set
            {
                fieldValue = value;
                onValueChange?.Invoke(value);
            }
        }
    }
}
