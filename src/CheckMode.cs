namespace DocumentFormatting
{
    /// <summary>
    /// The decree the document is checked against. UserSettings stores the number (1 selects the
    /// compact mode, NĐ 30; anything else the standard one, NĐ 13); the short names (A, a) and the
    /// settings form's names stand for the same two values.
    /// </summary>
    public enum CheckMode
    {
        NĐ13 = 0,
        NĐ30 = 1,

        A = NĐ13,
        a = NĐ30,

        Standard = NĐ13,
        Compact = NĐ30
    }
}
