using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using Strings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
public partial class WordDocumentFormatter
{
        /// <summary>
        /// Applies the picked fixes. picked holds the picked records (null fixes the whole document for
        /// the given kinds) and kinds their combined kinds. Records are taken from the end of the
        /// document back (CompareByStartDescending), so a fix does not shift the spans still to come: a
        /// record whose Comment repeats its Code and whose Description differs carries the
        /// corrected text, which replaces it; a record with a span and a layout kind gets that
        /// layout on its paragraphs. Then each pass that a kind or a picked record's group calls
        /// for runs once. Returns the number of records fixed, or with no records the passes run.
        /// </summary>
        public static int ApplyFixes(Document document, List<RecordInfo> picked, FixOptions kinds)
        {
            if (document == null) { return 0; }
            List<RecordInfo> records = picked != null ? new List<RecordInfo>(picked) : new List<RecordInfo>();
            records.RemoveAll(r => r == null);
            records.Sort(CompareByStartDescending);
            HashSet<string> labels = new HashSet<string>();
            foreach (RecordInfo record in records) { labels.Add(record.Label() ?? Strings.A()); }

            HashSet<RecordInfo> handled = new HashSet<RecordInfo>();
            foreach (RecordInfo record in records)
            {
                try
                {
                    if (ReplaceRecordText(document, record) || FormatRecordSpan(document, record, PickerForm.GetKind(record))) { handled.Add(record); }
                }
                catch
                { }
            }

            int passes = 0;
            if (RunPass(document, records, handled, (kinds & FixOptions.PageMargins) != 0,
                r => MatchesGroupOne(r) || MatchesGroupTwo(r) || MatchesGroupThree(r), ApplyStandardMargins)) { passes++; }
            if (RunPass(document, records, handled, (kinds & (FixOptions.IntroParagraphs | FixOptions.KeepFormatting)) != 0,
                r => IsIntroLabel(r.Label()), d => FixIntroParagraphs(d, labels, picked, kinds))) { passes++; }
            if (RunPass(document, records, handled, (kinds & (FixOptions.Header | FixOptions.HeaderTable | FixOptions.DocumentNumber | FixOptions.DateLine)) != 0,
                MatchesSectionPrefix, d => FormatHeaderTable(d))) { passes++; }
            if (RunPass(document, records, handled, (kinds & (FixOptions.Title | FixOptions.TitleBlock)) != 0,
                MatchesLabelSetOne, d => FormatTitleBlock(d))) { passes++; }
            if (RunPass(document, records, handled, (kinds & (FixOptions.Tables | FixOptions.Signature | FixOptions.Recipients)) != 0,
                r => MatchesLabelTwo(r) || MatchesLabelThree(r) || MatchesLabelSetTwo(r) || MatchesLabelSetThree(r), FormatTables)) { passes++; }
            if (RunPass(document, records, handled, (kinds & (FixOptions.Signature | FixOptions.SignatureFit)) != 0,
                r => MatchesSignatureBlock(r) || MatchesLabelSetThree(r), d => FitSignatureOnPage(d))) { passes++; }
            if (RunPass(document, records, handled, (kinds & FixOptions.ItalicTerms) != 0, MatchesFirstTerm, ItalicizeStoryTerms)) { passes++; }
            if (RunPass(document, records, handled, (kinds & (FixOptions.EmptyParagraphs | FixOptions.Paragraphs)) != 0,
                MatchesStampCategory, d => RemoveEmptyParagraphs(d))) { passes++; }
            // The keyword list's auto-fix switch (UserSettings.KeywordsEnabled) styles the keywords
            // on every fix.
            if (UserSettings.KeywordsEnabled()) { BoldAndItalicizeTerms(document); }

            return picked != null ? handled.Count : passes;
        }

        /// <summary>
        /// Runs pass on the document when wanted, or when a record of group was picked, and then
        /// counts those records as fixed. False when the pass did not run or threw.
        /// </summary>
        private static bool RunPass(Document document, List<RecordInfo> records, HashSet<RecordInfo> handled, bool wanted, Predicate<RecordInfo> group, Action<Document> pass)
        {
            List<RecordInfo> matched = records.FindAll(group);
            if (!wanted && matched.Count == 0) { return false; }
            try
            {
                pass(document);
            }
            catch
            {
                return false;
            }
            foreach (RecordInfo record in matched) { handled.Add(record); }
            return true;
        }

        /// <summary>
        /// The labels whose checks FixIntroParagraphs runs when they are picked.
        /// </summary>
        private static bool IsIntroLabel(string label)
        {
            return label == Strings.jD() || label == Strings.jj() || label == Strings.jl() || label == Strings.jh() || label == Strings.jG() ||
                label == Strings.je() || label == Strings.jP() || label == Strings.jn() || label == Strings.rg() || label == Strings.jt();
        }

        /// <summary>
        /// Writes a record's corrected text (its Description) over the text found (its Code, which
        /// its Comment repeats). With a span the first hit inside it is replaced; without one every
        /// case-sensitive hit in the main text. True when something was replaced.
        /// </summary>
        private static bool ReplaceRecordText(Document document, RecordInfo record)
        {
            string found = record.Code();
            string corrected = record.Description();
            if (string.IsNullOrEmpty(found) || string.IsNullOrEmpty(corrected) || found != record.Comment() || found == corrected) { return false; }
            if (record.Start() >= 0 && record.End() > record.Start() && record.End() <= document.Content.End)
            {
                Range span = document.Range(record.Start(), record.End());
                span.Find.ClearFormatting();
                span.Find.Text = found;
                span.Find.MatchCase = true;
                span.Find.Forward = true;
                span.Find.Wrap = WdFindWrap.wdFindStop;
                if (span.Find.Execute() && span.Start >= record.Start() && span.End <= record.End())
                {
                    span.Text = corrected;
                    return true;
                }
            }
            return TryReplaceText(document, found, corrected, true) > 0;
        }

        /// <summary>
        /// Gives the paragraphs of a record's span the layout its kind names: the body layout for
        /// KeepFormatting (font Strings.iy() at 14 pt, first line indented 1 cm, lines exactly 18
        /// pt, 6 pt after), or the font, indent or spacing part of it for Font, Indent and Spacing.
        /// Centred paragraphs keep no indent. False when the record has no span or no such kind.
        /// </summary>
        private static bool FormatRecordSpan(Document document, RecordInfo record, FixOptions kind)
        {
            bool body = (kind & FixOptions.KeepFormatting) != 0;
            bool font = body || (kind & FixOptions.Font) != 0;
            bool indent = body || (kind & FixOptions.Indent) != 0;
            bool spacing = body || (kind & FixOptions.Spacing) != 0;
            if (!(font || indent || spacing)) { return false; }
            if (record.Start() < 0 || record.End() <= record.Start() || record.End() > document.Content.End) { return false; }
            foreach (Paragraph paragraph in document.Range(record.Start(), record.End()).Paragraphs)
            {
                if (font) { paragraph.Range.Font.Name = Strings.iy(); }
                if (body) { paragraph.Range.Font.Size = 14f; }
                if (indent && paragraph.Alignment != WdParagraphAlignment.wdAlignParagraphCenter) { paragraph.FirstLineIndent = PointsPerCentimetre; }
                if (spacing)
                {
                    paragraph.LineSpacingRule = WdLineSpacing.wdLineSpaceExactly;
                    paragraph.LineSpacing = 18f;
                    paragraph.SpaceAfter = 6f;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets every section to A4 with the standard margins, the values
        /// DocumentFormatter.ApplyPageMargins uses, without its message.
        /// </summary>
        private static void ApplyStandardMargins(Document document)
        {
            bool compact = UserSettings.IsCompactMode();
            foreach (Section section in document.Sections)
            {
                PageSetup setup = section.PageSetup;
                setup.PaperSize = WdPaperSize.wdPaperA4;
                setup.TopMargin = (compact ? 20f : UserSettings.TopMarginTenths()) * UserSettings.PointsPerMillimetre;
                setup.BottomMargin = (compact ? 20f : UserSettings.BottomMarginTenths()) * UserSettings.PointsPerMillimetre;
                setup.LeftMargin = (compact ? 30f : UserSettings.LeftMarginTenths()) * UserSettings.PointsPerMillimetre;
                setup.RightMargin = (compact ? 15f : UserSettings.RightMarginTenths()) * UserSettings.PointsPerMillimetre;
            }
        }
}
}
