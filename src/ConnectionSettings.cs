/*
 * Holds one named setting: its name, a SettingKind and prefix and suffix strings, each behind
 * get/set method pairs rather than properties. Both constructors fill every field, and
 * GetKindLabel maps the stored kind to a localized label.
 */
using DocumentStrings;

namespace DocumentFormatting
{
    public class ConnectionSettings
    {
        private string _name;
        private SettingKind _kind;
        private string _prefix;
        private string _suffix;

        public string Name() { return _name; }
        public void Name(string value) { _name = value; }

        public SettingKind Kind() { return _kind; }
        public void Kind(SettingKind value) { _kind = value; }

        public string Prefix() { return _prefix; }
        public void Prefix(string value) { _prefix = value; }

        public string Suffix() { return _suffix; }
        public void Suffix(string value) { _suffix = value; }

        /// <summary>
        /// Every text field starts from LocalizedStrings.A(), and the kind starts as SettingKind.A.
        /// </summary>
        public ConnectionSettings()
        {
            Name(LocalizedStrings.A());
            Kind(SettingKind.A);
            Prefix(LocalizedStrings.A());
            Suffix(LocalizedStrings.A());
        }

        /// <summary>
        /// Suffix comes before prefix in the parameter list. Text values are trimmed, and a null
        /// argument falls back to LocalizedStrings.A(), so no field ends up null.
        /// </summary>
        public ConnectionSettings(string name, SettingKind kind, string suffix = "", string prefix = "")
        {
            Name(name?.Trim() ?? LocalizedStrings.A());
            Kind(kind);
            Prefix(prefix?.Trim() ?? LocalizedStrings.A());
            Suffix(suffix?.Trim() ?? LocalizedStrings.A());
        }

        // Trả về tên hiển thị ngắn của LOẠI key
        public string GetKindLabel()
        {
            // Only kinds B and a get their own labels. SettingKind.A and every other value fall
            // through to Sm().
            switch (Kind())
            {
                case SettingKind.B: return LocalizedStrings.Sn();
                case SettingKind.a: return LocalizedStrings.SN();
                default:  return LocalizedStrings.Sm();
            }
        }
    }
}
