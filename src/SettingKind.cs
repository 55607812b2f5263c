namespace DocumentFormatting
{
    /// <summary>
    /// The kind of a glossary rule (ConnectionSettings). The same value goes by three names in the
    /// files that use it: the short form (A, B, a), GlossaryStore's and SettingsForm's. The number
    /// is what the glossary file stores.
    /// </summary>
    public enum SettingKind
    {
        STOP_WORD = 0,
        ABBREVIATION = 1,
        SYNONYM = 2,

        A = STOP_WORD,
        B = ABBREVIATION,
        a = SYNONYM,

        Keyword = STOP_WORD,
        Phrase = ABBREVIATION,
        Alias = SYNONYM
    }
}
