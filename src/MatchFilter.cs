namespace DocumentFormatting
{
    /// <summary>
    /// The issue group PickerForm shows: every issue, or only one category.
    /// </summary>
    public enum MatchFilter
    {
        All,
        Primary,
        Secondary,
        Optional
    }

    /// <summary>
    /// The group PickerForm.GetCategory puts an issue in; Optional issues start unticked.
    /// </summary>
    public enum MatchCategory
    {
        Primary,
        Secondary,
        Optional
    }
}
