using System.Configuration;

namespace GoBD_Importer.Properties
{
    // The program's settings: a user changes them in GoBD_Importer.exe.config (from app.config);
    // where no config file is read, the defaults below hold.
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting, DefaultSettingValue("TAB")]
        public string Delim
        {
            get { return (string)this["Delim"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("CR+LF")]
        public string EOL
        {
            get { return (string)this["EOL"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("DQUOTE")]
        public string Textqual
        {
            get { return (string)this["Textqual"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue(".csv")]
        public string FileExt
        {
            get { return (string)this["FileExt"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("dd.MM.yyyy")]
        public string Dateformat
        {
            get { return (string)this["Dateformat"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue(".")]
        public string Decmark
        {
            get { return (string)this["Decmark"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("UTF-8")]
        public string Encoding
        {
            get { return (string)this["Encoding"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool ShowTableName
        {
            get { return (bool)this["ShowTableName"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool ShowFieldDescription
        {
            get { return (bool)this["ShowFieldDescription"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("Error")]
        public string ShowCellError
        {
            get { return (string)this["ShowCellError"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string RegCode
        {
            get { return (string)this["RegCode"]; }
        }
    }
}
