using System;

namespace DocumentFormatting
{
    /// <summary>
    /// The kinds of fix to run, combined with |. PickerForm.GetKind gives the kind of each picked
    /// issue; the last group names whole passes of WordDocumentFormatter.
    /// </summary>
    [Flags]
    public enum FixOptions
    {
        None = 0,
        Font = 1 << 0,
        FontSize = 1 << 1,
        Alignment = 1 << 2,
        Indent = 1 << 3,
        Spacing = 1 << 4,
        Paragraphs = 1 << 5,
        PageMargins = 1 << 6,
        PageNumbers = 1 << 7,
        Header = 1 << 8,
        Title = 1 << 9,
        DateLine = 1 << 10,
        DocumentNumber = 1 << 11,
        Recipients = 1 << 12,
        Signature = 1 << 13,
        Tables = 1 << 14,
        KeepFormatting = 1 << 15,
        EmptyParagraphs = 1 << 16,
        HeaderTable = 1 << 17,
        IntroParagraphs = 1 << 18,
        ItalicTerms = 1 << 19,
        SignatureFit = 1 << 20,
        TitleBlock = 1 << 21,

        /// <summary>Every kind an issue can have (what GetKind returns), without the whole passes.</summary>
        DefaultOptions = Font | FontSize | Alignment | Indent | Spacing | Paragraphs | PageMargins | PageNumbers | Header
            | Title | DateLine | DocumentNumber | Recipients | Signature | Tables | KeepFormatting
    }
}
