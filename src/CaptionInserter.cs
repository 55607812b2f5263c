using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;

namespace DocumentFormatting
{
    public static partial class CaptionInserter
    {
        /// <summary>
        /// Returns the full path of the first template file that exists, or null. The file name
        /// comes from templateKind (1, 3, or anything else) and the alternate flag. The probe order
        /// is fixed: the assembly's directory (primary name, then fallback name), then its parent
        /// directory (same two names), then the apu() install directory and two of its
        /// subdirectories (primary name only). Example: templateKind 7 is treated exactly like the
        /// default 2.
        /// </summary>
        public static string FindTemplateFile(bool alternate = false, int templateKind = 2)
        {
            // Any exception from path building or file probing lands in the empty catch below and
            // ends the search, so the caller sees null both for a missing file and for a failed
            // lookup.
            try
            {
                string fileName;
                // Only kinds 1 and 3 have their own names; every other value, including the
                // default 2 and out-of-range numbers, falls to the apt()/apT() pair.
                if (templateKind == 1)
                {
                    fileName = alternate ? DocumentStrings.LocalizedStrings.apr() : DocumentStrings.LocalizedStrings.apR();
                }
                else if (templateKind == 3)
                {
                    fileName = alternate ? DocumentStrings.LocalizedStrings.aps() : DocumentStrings.LocalizedStrings.apS();
                }
                else
                {
                    fileName = alternate ? DocumentStrings.LocalizedStrings.apt() : DocumentStrings.LocalizedStrings.apT();
                }
                // The fallback name depends only on alternate, not on templateKind. When alternate
                // is true it is the same apt() name that kind 2 uses as its primary, so for that
                // combination the fallback probe checks the same path a second time.
                string fallbackName = alternate ? DocumentStrings.LocalizedStrings.apt() : DocumentStrings.LocalizedStrings.apU();
                // Location is the full path of the loaded assembly file; GetDirectoryName strips
                // the file name, leaving the folder every relative probe starts from.
                string baseDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // The first probe, next to the assembly, wins over all others, so a copy placed
                // there shadows any installed template.
                string localPath = Path.Combine(baseDirectory, fileName);
                if (File.Exists(localPath))
                {
                    return localPath;
                }

                // The fallback name is tried in the same folder before moving up a level, so a
                // local fallback beats a primary file in the parent folder.
                string localFallbackPath = Path.Combine(baseDirectory, fallbackName);
                if (File.Exists(localFallbackPath))
                {
                    return localFallbackPath;
                }

                // GetDirectoryName returns null for a root directory, which the check below
                // guards, so an assembly sitting at a drive root skips straight to the install
                // directory.
                string parentDirectory = Path.GetDirectoryName(baseDirectory);
                if (!string.IsNullOrEmpty(parentDirectory))
                {
                    string parentPath = Path.Combine(parentDirectory, fileName);
                    if (File.Exists(parentPath))
                    {
                        return parentPath;
                    }

                    string parentFallbackPath = Path.Combine(parentDirectory, fallbackName);
                    if (File.Exists(parentFallbackPath))
                    {
                        return parentFallbackPath;
                    }
                }

                // The install-directory probes use only the primary fileName; the fallback name is
                // never looked for there.
                string installDirectory = DocumentStrings.LocalizedStrings.apu();
                string installPath = Path.Combine(installDirectory, fileName);
                if (File.Exists(installPath)) return installPath;

                // Path.Combine with three parts builds installDirectory\apV()\fileName; the apv()
                // subdirectory is tried next, and whichever exists first is returned.
                string firstSubPath = Path.Combine(installDirectory, DocumentStrings.LocalizedStrings.apV(), fileName);
                if (File.Exists(firstSubPath)) return firstSubPath;

                string secondSubPath = Path.Combine(installDirectory, DocumentStrings.LocalizedStrings.apv(), fileName);
                if (File.Exists(secondSubPath)) return secondSubPath;
            }
            catch { }
            // Reached when no probe found a file or when an exception was swallowed above.
            return null;
        }

        /// <summary>
        /// Clears bold on a range at three levels: the whole range, then every character, then
        /// every word, each assigned separately. A null range is ignored. If the first whole-range
        /// assignment throws, the outer catch skips both passes; otherwise each pass and each
        /// element has its own catch, so one failing character or word never stops the rest.
        /// </summary>
        public static void ResetRangeBold(Range range)
        {
            if (range == null) return;

            try
            {
                range.Font.Bold = 0;

                try
                {
                    // One COM assignment per character, so on a long range this pass is the
                    // slowest part of the method; an exception from the enumeration itself ends
                    // only this pass, and the word pass below still runs.
                    foreach (Range character in range.Characters)
                    {
                        try { character.Font.Bold = 0; } catch { }
                    }
                }
                catch { }

                try
                {
                    // The word pass repeats the same setting over Words ranges, which span the
                    // characters already cleared, so its outcome matches the character pass
                    // wherever both succeed.
                    foreach (Range word in range.Words)
                    {
                        try { word.Font.Bold = 0; } catch { }
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Restyles the agency cell of an existing header table (FormatTwoColumnTable passes cell
        /// 1,1). It zeroes padding and paragraph spacing, may replace apw() text, then collects the
        /// leading non-blank paragraphs until a separator line or a line matching the number-style
        /// tests, sizes and bolds those, and restyles the separator. A null cell is ignored and any
        /// failure inside leaves the cell partly formatted.
        /// </summary>
        public static void ResetCellFormatting(Cell cell)
        {
            if (cell == null) return;

            try
            {
                cell.TopPadding = 0;
                cell.BottomPadding = 0;
                cell.LeftPadding = 0;
                cell.RightPadding = 0;

                // These whole-cell settings are the baseline; the per-paragraph loop further down
                // repeats them for header paragraphs and adds font settings, while paragraphs
                // after the stop point keep only this baseline.
                cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                cell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                cell.Range.ParagraphFormat.SpaceBefore = 0;
                cell.Range.ParagraphFormat.SpaceAfter = 0;
                cell.Range.ParagraphFormat.LeftIndent = 0;
                cell.Range.ParagraphFormat.RightIndent = 0;
                cell.Range.ParagraphFormat.FirstLineIndent = 0;

                // Own try so a failing bold reset does not skip the text replacement and paragraph
                // work that follow.
                try { cell.Range.Font.Bold = 0; } catch { }

                try
                {
                    // A null cell text is replaced by the A() string so the Contains tests below
                    // cannot throw on null.
                    string cellText = cell.Range.Text ?? DocumentStrings.LocalizedStrings.A();

                    // The replacement runs when the text contains apW() or apw(), or contains bH()
                    // without a(); although apW() can trigger it, only apw() occurrences are
                    // replaced.
                    if (cellText.Contains(DocumentStrings.LocalizedStrings.apW()) || 
                        cellText.Contains(DocumentStrings.LocalizedStrings.apw()) || 
                        (cellText.Contains(DocumentStrings.LocalizedStrings.bH()) && !cellText.Contains(DocumentStrings.LocalizedStrings.a())))
                    {
                        // A Find taken from the cell's range searches only inside this cell, and
                        // wdReplaceAll replaces every occurrence there in one call, with
                        // formatting cleared on both sides so matches are by text alone.
                        Find find = cell.Range.Find;
                        find.ClearFormatting();
                        find.Text = DocumentStrings.LocalizedStrings.apw();
                        find.Replacement.ClearFormatting();
                        find.Replacement.Text = DocumentStrings.LocalizedStrings.apX();
                        find.Execute(Replace: WdReplace.wdReplaceAll);
                    }
                }
                catch { }

                // headerParagraphs collects, in document order, the non-blank paragraphs that
                // appear before the first separator or number-style line; only these get the
                // header font and bold rules.
                List<Paragraph> headerParagraphs = new List<Paragraph>();
                bool hasSeparator = false;
                Paragraph separatorParagraph = null;

                // Each paragraph's text is compared after a(), b(), apW() and bH() are replaced by
                // A() and the result trimmed; blank paragraphs are skipped but do not end the
                // scan.
                foreach (Paragraph paragraph in cell.Range.Paragraphs)
                {
                    string text = paragraph.Range.Text != null ? 
                        paragraph.Range.Text.Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.apW(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.A()).Trim() : 
                        DocumentStrings.LocalizedStrings.A();

                    if (!string.IsNullOrEmpty(text))
                    {
                        // An exact match with dR(), apx() or ds() marks the separator: it is
                        // remembered for its own styling and the scan stops, so no paragraph after
                        // it is ever added to headerParagraphs.
                        if (text == DocumentStrings.LocalizedStrings.dR() || text == DocumentStrings.LocalizedStrings.apx() || text == DocumentStrings.LocalizedStrings.ds())
                        {
                            hasSeparator = true;
                            separatorParagraph = paragraph;
                            break;
                        }

                        // These prefix and substring tests end the scan without recording the
                        // paragraph, so that line and everything after it keep only the baseline
                        // set above. Dc() and DD() are compared ignoring case, Q() and dr()
                        // against the lower-cased text, q() against the upper-cased text, and dS()
                        // and dT() exactly.
                        if (text.StartsWith(DocumentStrings.LocalizedStrings.Dc(), StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.DD(), StringComparison.OrdinalIgnoreCase) ||
                            text.ToLower().StartsWith(DocumentStrings.LocalizedStrings.Q()) || text.ToLower().StartsWith(DocumentStrings.LocalizedStrings.dr()) ||
                            text.ToUpper().Contains(DocumentStrings.LocalizedStrings.q()) || text.Contains(DocumentStrings.LocalizedStrings.dS()) || text.Contains(DocumentStrings.LocalizedStrings.dT()))
                        {
                            break;
                        }

                        headerParagraphs.Add(paragraph);
                    }
                }

                // With no header paragraphs the method returns here, so a separator that is the
                // first non-blank line is found but never restyled.
                if (headerParagraphs.Count == 0) return;

                // Compact mode changes only the size of header paragraphs: 14 points instead of
                // 12.
                bool compact = UserSettings.IsCompactMode();
                float fontSize = compact ? 14f : 12f;

                HashSet<int> boldIndexes = new HashSet<int>();
                // FindContentStart decides where bold starts; every index from it to the end is
                // bolded. Example: three header paragraphs and a start of 1 bold indexes 1 and 2
                // and leave 0 plain; a start of 3 or more bolds none, and any start of 0 or below
                // bolds all.
                int contentStart = DocumentChecker.FindContentStart(headerParagraphs, compact);
                for (int index = contentStart; index < headerParagraphs.Count; index++)
                {
                    boldIndexes.Add(index);
                }

                for (int index = 0; index < headerParagraphs.Count; index++)
                {
                    Paragraph paragraph = headerParagraphs[index];
                    paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                    paragraph.Range.Font.Italic = 0;
                    paragraph.Range.Font.Size = fontSize;
                    paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                    paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                    paragraph.Range.ParagraphFormat.LeftIndent = 0;
                    paragraph.Range.ParagraphFormat.RightIndent = 0;
                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0;

                    // Bold paragraphs also get 3 points after; the others are unbolded both
                    // directly and through ResetRangeBold and get no space after.
                    if (boldIndexes.Contains(index))
                    {
                        paragraph.Range.Font.Bold = 1;
                        paragraph.Range.ParagraphFormat.SpaceAfter = 3;
                    }
                    else
                    {
                        paragraph.Range.Font.Bold = 0;
                        ResetRangeBold(paragraph.Range);
                        paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                    }
                }

                // The separator is always 14 points and not bold, whatever the compact setting,
                // and keeps its text unchanged.
                if (hasSeparator && separatorParagraph != null)
                {
                    separatorParagraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                    separatorParagraph.Range.Font.Size = 14;
                    separatorParagraph.Range.Font.Bold = 0;
                    separatorParagraph.Range.Font.Italic = 0;
                    ResetRangeBold(separatorParagraph.Range);
                    separatorParagraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    separatorParagraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    separatorParagraph.Range.ParagraphFormat.SpaceBefore = 0;
                    separatorParagraph.Range.ParagraphFormat.SpaceAfter = 0;
                }
            }
            catch { }
        }

        /// <summary>
        /// Restyles the number cell (FormatTwoColumnTable passes cell 2,1): zero padding, centred
        /// paragraphs at multiple spacing 13.8, no bold, then a size per paragraph position and, in
        /// compact mode, italics for lines that match the dr(), Q() or gT() tests. A null cell is
        /// ignored.
        /// </summary>
        public static void FormatCellParagraphs(Cell cell)
        {
            if (cell == null) return;

            try
            {
                cell.TopPadding = 0;
                cell.BottomPadding = 0;
                cell.LeftPadding = 0;
                cell.RightPadding = 0;

                cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                // With wdLineSpaceMultiple the LineSpacing value that follows is read as a
                // multiple, and 13.8 is the value this file uses for every multiple-spaced block.
                cell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                cell.Range.ParagraphFormat.LineSpacing = 13.8f;
                cell.Range.ParagraphFormat.SpaceBefore = 0;
                cell.Range.ParagraphFormat.SpaceAfter = 0;
                cell.Range.ParagraphFormat.LeftIndent = 0;
                cell.Range.ParagraphFormat.RightIndent = 0;
                cell.Range.ParagraphFormat.FirstLineIndent = 0;

                try { cell.Range.Font.Bold = 0; } catch { }

                // position counts every paragraph, blank or not, so "first" below means the first
                // paragraph of the cell even when it is empty.
                int position = 0;
                foreach (Paragraph paragraph in cell.Range.Paragraphs)
                {
                    // The counter advances before the blank check; if paragraph 1 is blank it is
                    // skipped and paragraph 2 already receives the secondary size and 2-point
                    // spacing.
                    position++;
                    string text = paragraph.Range.Text != null ? paragraph.Range.Text.Trim() : DocumentStrings.LocalizedStrings.A();
                    if (string.IsNullOrEmpty(text)) continue;

                    // Only non-blank paragraphs get the font name and the bold reset; blank ones
                    // keep the whole-cell settings.
                    paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                    paragraph.Range.Font.Bold = 0;
                    ResetRangeBold(paragraph.Range);

                    // Paragraphs after the first use FontSizeLabel (compact) or FontSizeHeading5
                    // with 2 points before; the first uses FontSizeSidebar or FontSizeHeading3
                    // with 6 points before.
                    if (position > 1)
                    {
                        paragraph.Range.Font.Size = UserSettings.IsCompactMode() ? UserSettings.FontSizeLabel() : UserSettings.FontSizeHeading5();
                        paragraph.Range.ParagraphFormat.SpaceBefore = 2;
                    }
                    else
                    {
                        paragraph.Range.Font.Size = UserSettings.IsCompactMode() ? UserSettings.FontSizeSidebar() : UserSettings.FontSizeHeading3();
                        paragraph.Range.ParagraphFormat.SpaceBefore = 6;
                    }

                    // IsCompactMode() is read again for each paragraph. Italic is set only in
                    // compact mode for text starting with dr() or Q() (ignoring case) or
                    // containing gT(); in every other case italic is cleared explicitly, removing
                    // any italic the cell had.
                    if (UserSettings.IsCompactMode() &&
                        (text.StartsWith(DocumentStrings.LocalizedStrings.dr(), StringComparison.OrdinalIgnoreCase) ||
                         text.StartsWith(DocumentStrings.LocalizedStrings.Q(), StringComparison.OrdinalIgnoreCase) ||
                         text.Contains(DocumentStrings.LocalizedStrings.gT())))
                    {
                        paragraph.Range.Font.Italic = 1;
                    }
                    else
                    {
                        paragraph.Range.Font.Italic = 0;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Restyles the motto cell (FormatTwoColumnTable passes cell 1,2; InsertLabeledHeader calls
        /// it too) along one of two paths. If the cell contains cc(), those paragraphs become
        /// 15-point bold and underline is removed everywhere, then it returns. Otherwise apw() is
        /// replaced by B(), the whole cell may be overwritten with apy(), and paragraphs matching
        /// Ep()/EQ() or both O() and o() get bold sizes.
        /// </summary>
        public static void FormatCellHeadingAndBody(Cell cell, bool landscape)
        {
            if (cell == null) return;

            try
            {
                cell.TopPadding = 0;
                cell.BottomPadding = 0;
                cell.LeftPadding = 0;
                cell.RightPadding = 0;

                cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                cell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                cell.Range.ParagraphFormat.LineSpacing = 13.8f;
                cell.Range.ParagraphFormat.SpaceBefore = 0;
                cell.Range.ParagraphFormat.SpaceAfter = 0;
                cell.Range.ParagraphFormat.LeftIndent = 0;
                cell.Range.ParagraphFormat.RightIndent = 0;
                cell.Range.ParagraphFormat.FirstLineIndent = 0;

                string cellText = cell.Range.Text ?? DocumentStrings.LocalizedStrings.A();

                // The cc() path returns early, so none of the replacement, overwrite or size rules
                // below ever run for such a cell.
                if (cellText.Contains(DocumentStrings.LocalizedStrings.cc()))
                {
                    foreach (Paragraph paragraph in cell.Range.Paragraphs)
                    {
                        string text = paragraph.Range.Text != null ? paragraph.Range.Text.Trim() : DocumentStrings.LocalizedStrings.A();
                        // Only paragraphs containing cc() get font name, size and bold; the rest
                        // only lose their underline and otherwise keep their formatting.
                        if (text.Contains(DocumentStrings.LocalizedStrings.cc()))
                        {
                            paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                            paragraph.Range.Font.Size = 15;
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Underline = WdUnderline.wdUnderlineNone;
                            paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                            paragraph.Range.ParagraphFormat.LeftIndent = 0;
                            paragraph.Range.ParagraphFormat.RightIndent = 0;
                            paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                        }
                        else
                        {
                            paragraph.Range.Font.Underline = WdUnderline.wdUnderlineNone;
                        }
                    }
                    return;
                }

                try
                {
                    // The replacement runs before the overwrite checks, so the paragraph texts
                    // examined below are the already-replaced ones; its own try means a failed
                    // Find still lets the checks run.
                    Find find = cell.Range.Find;
                    find.ClearFormatting();
                    find.Text = DocumentStrings.LocalizedStrings.apw();
                    find.Replacement.ClearFormatting();
                    find.Replacement.Text = DocumentStrings.LocalizedStrings.B();
                    find.Execute(Replace: WdReplace.wdReplaceAll);
                }
                catch { }

                bool replaceWithMotto = false;
                // At least two paragraphs are required, so a single-paragraph cell is never
                // overwritten.
                if (cell.Range.Paragraphs.Count >= 2)
                {
                    // Paragraphs[1] is the first paragraph, since Word collections start at 1; its
                    // text is passed through DocumentChecker.CleanText before testing.
                    string firstText = DocumentChecker.CleanText(cell.Range.Paragraphs[1].Range.Text ?? DocumentStrings.LocalizedStrings.A());
                    // First rule: the first paragraph contains cz() and does not contain R(), both
                    // compared ignoring case.
                    if (firstText.IndexOf(DocumentStrings.LocalizedStrings.cz(), StringComparison.OrdinalIgnoreCase) >= 0 && firstText.IndexOf(DocumentStrings.LocalizedStrings.R(), StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        replaceWithMotto = true;
                    }
                    else
                    {
                        // Second rule, used only when the first fails: at least two paragraphs
                        // contain apY(). Example: three paragraphs with two matches trigger the
                        // overwrite; one match does not.
                        int matchCount = 0;
                        foreach (Paragraph paragraph in cell.Range.Paragraphs)
                        {
                            string text = DocumentChecker.CleanText(paragraph.Range.Text ?? DocumentStrings.LocalizedStrings.A());
                            if (text.IndexOf(DocumentStrings.LocalizedStrings.apY(), StringComparison.OrdinalIgnoreCase) >= 0) matchCount++;
                        }
                        if (matchCount >= 2) replaceWithMotto = true;
                    }
                }

                if (replaceWithMotto)
                {
                    // Assigning Range.Text replaces the entire cell content with apy(), discarding
                    // the old paragraphs; the loop below then walks the new ones.
                    cell.Range.Text = DocumentStrings.LocalizedStrings.apy();
                }

                foreach (Paragraph paragraph in cell.Range.Paragraphs)
                {
                    // The cleaned copy is used only for matching: a(), apW(), bH() and b() become
                    // B() and the result is trimmed, while the text in the document stays as it
                    // is.
                    string text = DocumentChecker.CleanText(paragraph.Range.Text ?? DocumentStrings.LocalizedStrings.A()).
                        Replace(DocumentStrings.LocalizedStrings.apW(), DocumentStrings.LocalizedStrings.B()).
                        Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.B()).
                        Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.B()).
                        Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.B()).Trim();

                    // Blank paragraphs get no formatting at all; every non-blank one is reset to
                    // centred, single-spaced, no spacing and no indents before its font is chosen.
                    if (!string.IsNullOrEmpty(text))
                    {
                        paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                        paragraph.Range.ParagraphFormat.LeftIndent = 0;
                        paragraph.Range.ParagraphFormat.RightIndent = 0;
                        paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                        paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                        paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                        paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;

                        // Ep() or EQ() anywhere in the text, ignoring case, gives 12-point bold
                        // upright; this test comes first, so a paragraph that also matches the
                        // next test still gets 12 points.
                        if (text.IndexOf(DocumentStrings.LocalizedStrings.Ep(), StringComparison.OrdinalIgnoreCase) >= 0 || 
                            text.IndexOf(DocumentStrings.LocalizedStrings.EQ(), StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                            paragraph.Range.Font.Size = 12;
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Italic = 0;
                        }
                        else if (text.IndexOf(DocumentStrings.LocalizedStrings.O(), StringComparison.OrdinalIgnoreCase) >= 0 && text.IndexOf(DocumentStrings.LocalizedStrings.o(), StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Only when both O() and o() occur, ignoring case, is the paragraph
                            // set to 13-point bold with 6 points after; paragraphs matching
                            // neither rule keep their existing font.
                            paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                            paragraph.Range.Font.Size = 13;
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Italic = 0;
                            paragraph.Range.ParagraphFormat.SpaceAfter = 6;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Restyles the place-and-date cell (FormatTwoColumnTable passes cell 2,2): zero padding,
        /// centred multiple-spaced paragraphs with 6 points before, and every paragraph italic, not
        /// bold, 14 points in compact mode and 13 otherwise. A null cell is ignored.
        /// </summary>
        public static void FormatCellItalicText(Cell cell)
        {
            if (cell == null) return;

            try
            {
                cell.TopPadding = 0;
                cell.BottomPadding = 0;
                cell.LeftPadding = 0;
                cell.RightPadding = 0;

                cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                cell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                cell.Range.ParagraphFormat.LineSpacing = 13.8f;
                // The 6 points before are set once at cell level; the loop below changes only
                // fonts, so every paragraph keeps this spacing.
                cell.Range.ParagraphFormat.SpaceBefore = 6;
                cell.Range.ParagraphFormat.SpaceAfter = 0;
                cell.Range.ParagraphFormat.LeftIndent = 0;
                cell.Range.ParagraphFormat.RightIndent = 0;
                cell.Range.ParagraphFormat.FirstLineIndent = 0;

                try { cell.Range.Font.Bold = 0; } catch { }

                foreach (Paragraph paragraph in cell.Range.Paragraphs)
                {
                    paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                    paragraph.Range.Font.Size = UserSettings.IsCompactMode() ? 14 : 13;
                    paragraph.Range.Font.Italic = 1;
                    paragraph.Range.Font.Bold = 0;
                    // ResetRangeBold follows the direct Bold = 0 so characters and words carrying
                    // their own bold are cleared as well.
                    ResetRangeBold(paragraph.Range);
                }
            }
            catch { }
        }

        /// <summary>
        /// Restyles an existing header table of at least two rows and two columns. It resolves
        /// orientation, computes column widths or keeps the current ones when they already fit,
        /// removes borders and padding, sends each of the four top-left cells to its cell
        /// formatter, and finally runs WordDocumentFormatter.FinalizeHeaderTable. Tables smaller
        /// than 2×2 are left untouched, and only the first two rows get per-cell widths.
        /// </summary>
        public static void FormatTwoColumnTable(Table table, bool forceLandscape)
        {
            if (table == null || table.Rows.Count < 2 || table.Columns.Count < 2) return;

            try
            {
                // Bold is cleared table-wide first; the cell formatters below then set bold only
                // where their rules call for it.
                try { table.Range.Font.Bold = 0; } catch { }

                // Sections[1] of the table's range is the section holding the start of the table,
                // whose page setup gives the width.
                Section section = table.Range.Sections[1];
                // Landscape is taken either from the orientation flag or from a page wider than it
                // is tall; forceLandscape true overrides it, while false leaves detection in
                // charge rather than forcing portrait.
                bool sectionLandscape = section.PageSetup.Orientation == WdOrientation.wdOrientLandscape || section.PageSetup.PageWidth > section.PageSetup.PageHeight;
                bool landscape = forceLandscape ? true : sectionLandscape;

                // Usable width is page width minus left and right margins; anything under 300
                // points is replaced by 700.16 (landscape) or 453.54 (portrait).
                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                if (usableWidth < 300f)
                {
                    usableWidth = landscape ? 700.16f : 453.54f;
                }

                float rightWidth, leftWidth;

                // Landscape keeps the right column at 388.34705 and gives the rest to the left, at
                // least 200: with 700.16 usable the left is 311.81. Portrait keeps the left at
                // 198.2 and gives the rest to the right, at least 255.15: with 453.54 usable the
                // right is 255.34. The minimums can make the total exceed the usable width, e.g.
                // portrait usable 400 gives 198.2 + 255.15 = 453.35.
                if (landscape)
                {
                    rightWidth = 388.34705f;
                    leftWidth = usableWidth - rightWidth;
                    if (leftWidth < 200f) leftWidth = 200f;
                }
                else
                {
                    leftWidth = 198.2f;
                    rightWidth = usableWidth - leftWidth;
                    if (rightWidth < 255.15f) rightWidth = 255.15f;
                }

                try
                {
                    // Existing widths are kept when the left is at least 120, the right at least
                    // 150, their sum is within 15 points of the usable width, and "wide" (sum over
                    // 550) agrees with the orientation. Example: 200 + 250 = 450 against portrait
                    // usable 453.54 differs by 3.54 and is not wide, so 200/250 are kept. If
                    // reading the cells throws, the computed widths stand.
                    float existingLeft = table.Cell(1, 1).Width;
                    float existingRight = table.Cell(1, 2).Width;
                    float existingTotal = existingLeft + existingRight;
                    bool existingWide = existingTotal > 550f;

                    if (existingLeft >= 120f && existingRight >= 150f && Math.Abs(existingTotal - usableWidth) <= 15f && existingWide == landscape)
                    {
                        leftWidth = existingLeft;
                        rightWidth = existingRight;
                    }
                }
                catch { }

                // Borders.Enable = 0 turns off every border of the table, giving the borderless
                // header look.
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;
                // AllowAutoFit false keeps Word from resizing the columns to their content after
                // the widths below are set.
                table.AllowAutoFit = false;

                try
                {
                    table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                    // The preferred table width is the sum of the two chosen columns, in points,
                    // matching the type set on the line before.
                    table.PreferredWidth = leftWidth + rightWidth;
                }
                catch { }

                // Widths are set cell by cell for rows 1 and 2 and then again on the whole columns
                // below; each row and the column step have their own try, so either route can
                // succeed alone.
                for (int row = 1; row <= 2; row++)
                {
                    try
                    {
                        table.Cell(row, 1).Width = leftWidth;
                        table.Cell(row, 2).Width = rightWidth;
                        table.Cell(row, 1).LeftPadding = 0;
                        table.Cell(row, 1).RightPadding = 0;
                        table.Cell(row, 1).TopPadding = 0;
                        table.Cell(row, 1).BottomPadding = 0;
                        table.Cell(row, 2).LeftPadding = 0;
                        table.Cell(row, 2).RightPadding = 0;
                        table.Cell(row, 2).TopPadding = 0;
                        table.Cell(row, 2).BottomPadding = 0;
                    }
                    catch { }
                }

                try
                {
                    table.Columns[1].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                    table.Columns[1].PreferredWidth = leftWidth;
                    table.Columns[1].Width = leftWidth;

                    table.Columns[2].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                    table.Columns[2].PreferredWidth = rightWidth;
                    table.Columns[2].Width = rightWidth;
                }
                catch { }

                // Each formatter receives a fixed cell: 1,1 agency, 2,1 number, 1,2 motto, 2,2
                // date. These calls are not individually guarded, so a missing cell throws into
                // the outer catch and skips the remaining formatters and the final step.
                ResetCellFormatting(table.Cell(1, 1));
                FormatCellParagraphs(table.Cell(2, 1));
                FormatCellHeadingAndBody(table.Cell(1, 2), landscape);
                FormatCellItalicText(table.Cell(2, 2));

                try
                {
                    // Runs last, once all four cells are formatted, on the table's own document;
                    // its own try keeps a failure there from affecting anything already done.
                    WordDocumentFormatter.FinalizeHeaderTable(table.Range.Document, table);
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Restyles a two-column signer table of any number of rows, as used by the notice, summary
        /// and memo blocks: the left column holds a left-aligned title-plus-list block, the right
        /// column a centred block of bold lines. It is also called at the end of
        /// InsertSummaryBlock, InsertCompactSummaryBlock and InsertMemoHeader, so its sizes replace
        /// those applied there for every paragraph it touches. Tables with no rows or fewer than
        /// two columns are ignored.
        /// </summary>
        public static void FormatSplitColumnTable(Table table, bool forceLandscape)
        {
            if (table == null || table.Rows.Count < 1 || table.Columns.Count < 2) return;

            try
            {
                Section section = table.Range.Sections[1];
                bool sectionLandscape = section.PageSetup.Orientation == WdOrientation.wdOrientLandscape || section.PageSetup.PageWidth > section.PageSetup.PageHeight;
                bool landscape = forceLandscape ? true : sectionLandscape;

                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                if (usableWidth < 300f)
                {
                    usableWidth = landscape ? 700.16f : 453.54f;
                }

                float leftWidth, rightWidth;
                // Landscape splits the usable width in half, the left rounded down: 700.16 gives
                // 350 and 350.16. Portrait fixes the left at 226.55 and gives the rest to the
                // right, at least 227.05: 453.54 would give 226.99, so the right is raised to
                // 227.05.
                if (landscape)
                {
                    leftWidth = (float)Math.Floor(usableWidth / 2.0f);
                    rightWidth = usableWidth - leftWidth;
                }
                else
                {
                    leftWidth = 226.55f;
                    rightWidth = usableWidth - leftWidth;
                    if (rightWidth < 227.05f) rightWidth = 227.05f;
                }

                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;
                table.AllowAutoFit = false;

                // Unlike FormatTwoColumnTable, widths and padding are applied to every row, each
                // row in its own try.
                for (int row = 1; row <= table.Rows.Count; row++)
                {
                    try
                    {
                        table.Cell(row, 1).Width = leftWidth;
                        table.Cell(row, 2).Width = rightWidth;
                        table.Cell(row, 1).LeftPadding = 0;
                        table.Cell(row, 1).RightPadding = 0;
                        table.Cell(row, 1).TopPadding = 0;
                        table.Cell(row, 1).BottomPadding = 0;
                        table.Cell(row, 2).LeftPadding = 0;
                        table.Cell(row, 2).RightPadding = 0;
                        table.Cell(row, 2).TopPadding = 0;
                        table.Cell(row, 2).BottomPadding = 0;
                    }
                    catch { }
                }

                try
                {
                    table.Columns[1].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                    table.Columns[1].PreferredWidth = leftWidth;
                    table.Columns[1].Width = leftWidth;

                    table.Columns[2].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                    table.Columns[2].PreferredWidth = rightWidth;
                    table.Columns[2].Width = rightWidth;
                }
                catch { }

                // Compact mode is read once here and drives every size choice in both column
                // passes below.
                bool compact = UserSettings.IsCompactMode();

                for (int row = 1; row <= table.Rows.Count; row++)
                {
                    Cell leftCell = null;
                    try { leftCell = table.Cell(row, 1); } catch { }

                    if (leftCell != null)
                    {
                        leftCell.LeftPadding = 0;
                        leftCell.RightPadding = 0;
                        leftCell.TopPadding = 0;
                        leftCell.BottomPadding = 0;
                        // The left cell's text with a() and b() removed and trimmed is used only
                        // to decide emptiness; an empty left cell is left entirely unformatted.
                        string cellText = leftCell.Range.Text != null ? leftCell.Range.Text.Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Trim() : DocumentStrings.LocalizedStrings.A();

                        if (!string.IsNullOrEmpty(cellText))
                        {
                            int paragraphCount = leftCell.Range.Paragraphs.Count;
                            if (paragraphCount >= 1)
                            {
                                // The first paragraph is the title line: bold, left-aligned,
                                // multiple-spaced. Compact mode uses ToolbarFontSizeAlias, upright
                                // and single underline; otherwise FontSizeBody and italic, and any
                                // existing underline is left as it was.
                                Paragraph firstParagraph = leftCell.Range.Paragraphs[1];
                                firstParagraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                                firstParagraph.Range.Font.Size = compact ? UserSettings.ToolbarFontSizeAlias() : UserSettings.FontSizeBody();
                                firstParagraph.Range.Font.Bold = 1;
                                firstParagraph.Range.Font.Italic = compact ? 0 : 1;
                                if (compact)
                                {
                                    firstParagraph.Range.Font.Underline = WdUnderline.wdUnderlineSingle;
                                }

                                firstParagraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                                firstParagraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                                firstParagraph.Range.ParagraphFormat.LineSpacing = 13.8f;
                                firstParagraph.Range.ParagraphFormat.SpaceBefore = 0;
                                firstParagraph.Range.ParagraphFormat.SpaceAfter = 0;
                                firstParagraph.Range.ParagraphFormat.LeftIndent = 0;
                                firstParagraph.Range.ParagraphFormat.RightIndent = 0;
                                firstParagraph.Range.ParagraphFormat.FirstLineIndent = 0;

                                // Every later paragraph of the left cell is a list line: plain,
                                // upright, no underline, FontSizeCaption (or StatusFontSizeAlias
                                // in compact mode), with the same left alignment and spacing as
                                // the title.
                                for (int index = 2; index <= paragraphCount; index++)
                                {
                                    Paragraph paragraph = leftCell.Range.Paragraphs[index];
                                    paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                                    paragraph.Range.Font.Size = compact ? UserSettings.StatusFontSizeAlias() : UserSettings.FontSizeCaption();
                                    paragraph.Range.Font.Bold = 0;
                                    paragraph.Range.Font.Italic = 0;
                                    paragraph.Range.Font.Underline = WdUnderline.wdUnderlineNone;
                                    ResetRangeBold(paragraph.Range);
                                    paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                                    paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                                    paragraph.Range.ParagraphFormat.LineSpacing = 13.8f;
                                    paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                                    paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                                    paragraph.Range.ParagraphFormat.LeftIndent = 0;
                                    paragraph.Range.ParagraphFormat.RightIndent = 0;
                                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                                }
                            }
                        }
                    }
                }

                for (int row = 1; row <= table.Rows.Count; row++)
                {
                    Cell rightCell = null;
                    // The right cell is taken from the last column, which is column 2 for the
                    // two-column tables built in this file.
                    try { rightCell = table.Cell(row, table.Columns.Count); } catch { }

                    if (rightCell != null)
                    {
                        rightCell.LeftPadding = 0;
                        rightCell.RightPadding = 0;
                        rightCell.TopPadding = 0;
                        rightCell.BottomPadding = 0;
                        int paragraphCount = rightCell.Range.Paragraphs.Count;

                        // lastContentIndex marks the closing line, the last paragraph that is
                        // neither blank nor a note. It is searched for only in the table's last
                        // row or in cells with more than two paragraphs; elsewhere it stays -1 and
                        // no paragraph gets the closing size.
                        int lastContentIndex = -1;
                        if (row == table.Rows.Count || paragraphCount > 2)
                        {
                            // The search runs backward from the last paragraph and stops at the
                            // first one that qualifies.
                            for (int index = paragraphCount; index >= 1; index--)
                            {
                                try
                                {
                                    string text = rightCell.Range.Paragraphs[index].Range.Text != null ? rightCell.Range.Paragraphs[index].Range.Text.Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.A()).Trim() : DocumentStrings.LocalizedStrings.A();
                                    // A note starts with Gp() and either ends with BW() or
                                    // contains one of IC(), Ic(), ID() or Id(); notes are never
                                    // chosen as the closing line.
                                    bool isNote = (text.StartsWith(DocumentStrings.LocalizedStrings.Gp()) && text.EndsWith(DocumentStrings.LocalizedStrings.BW())) || 
                                              (text.StartsWith(DocumentStrings.LocalizedStrings.Gp()) && (text.Contains(DocumentStrings.LocalizedStrings.IC()) || text.Contains(DocumentStrings.LocalizedStrings.Ic()) || text.Contains(DocumentStrings.LocalizedStrings.ID()) || text.Contains(DocumentStrings.LocalizedStrings.Id())));
                                    
                                    if (!string.IsNullOrEmpty(text) && !isNote)
                                    {
                                        lastContentIndex = index;
                                        break;
                                    }
                                }
                                catch { }
                            }
                        }

                        // Every paragraph of the right cell is centred with zero spacing and
                        // multiple spacing 13.8; blank paragraphs stop there and get no font
                        // changes.
                        for (int index = 1; index <= paragraphCount; index++)
                        {
                            try
                            {
                                Paragraph paragraph = rightCell.Range.Paragraphs[index];
                                paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                                paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                                paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                                paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                                paragraph.Range.ParagraphFormat.LeftIndent = 0;
                                paragraph.Range.ParagraphFormat.RightIndent = 0;
                                paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                                paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                                paragraph.Range.ParagraphFormat.LineSpacing = 13.8f;

                                string text = paragraph.Range.Text != null ? 
                                    paragraph.Range.Text.Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.A()).Trim() : 
                                    DocumentStrings.LocalizedStrings.A();

                                if (string.IsNullOrEmpty(text)) continue;

                                bool isNote = (text.StartsWith(DocumentStrings.LocalizedStrings.Gp()) && text.EndsWith(DocumentStrings.LocalizedStrings.BW())) || 
                                          (text.StartsWith(DocumentStrings.LocalizedStrings.Gp()) && (text.Contains(DocumentStrings.LocalizedStrings.IC()) || text.Contains(DocumentStrings.LocalizedStrings.Ic()) || text.Contains(DocumentStrings.LocalizedStrings.ID()) || text.Contains(DocumentStrings.LocalizedStrings.Id())));

                                // Notes become italic and not bold, 13 points in compact mode and
                                // 12 otherwise. Example: paragraphs [title, blank, name, note] in
                                // the last row give lastContentIndex 3, so 4 is the note, 3 the
                                // closing line and 1 a regular line.
                                if (isNote)
                                {
                                    paragraph.Range.Font.Bold = 0;
                                    paragraph.Range.Font.Italic = 1;
                                    paragraph.Range.Font.Size = compact ? 13 : 12;
                                    ResetRangeBold(paragraph.Range);
                                }
                                else if (index == lastContentIndex)
                                {
                                    // The closing line is bold and upright at TooltipFontSizeAlias
                                    // (compact) or FontSizeCode; the word loop repeats bold and no
                                    // italic on each word so words carrying their own formatting
                                    // follow too.
                                    paragraph.Range.Font.Bold = 1;
                                    paragraph.Range.Font.Italic = 0;
                                    paragraph.Range.Font.Size = compact ? UserSettings.TooltipFontSizeAlias() : UserSettings.FontSizeCode();
                                    try
                                    {
                                        foreach (Range word in paragraph.Range.Words)
                                        {
                                            try { word.Font.Bold = 1; word.Font.Italic = 0; } catch { }
                                        }
                                    }
                                    catch { }
                                }
                                else
                                {
                                    // Every other non-blank, non-note line is bold and upright at
                                    // DialogFontSizeAlias (compact) or FontSizeQuote, with the
                                    // same per-word pass.
                                    paragraph.Range.Font.Bold = 1;
                                    paragraph.Range.Font.Italic = 0;
                                    paragraph.Range.Font.Size = compact ? UserSettings.DialogFontSizeAlias() : UserSettings.FontSizeQuote();
                                    try
                                    {
                                        foreach (Range word in paragraph.Range.Words)
                                        {
                                            try { word.Font.Bold = 1; word.Font.Italic = 0; } catch { }
                                        }
                                    }
                                    catch { }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Decides portrait or landscape for an insert. An explicit forceLandscape, true or false,
        /// is returned at once. Otherwise four sources are asked in order: the range's first
        /// section, the selection's range section or its page setup, the document's first section
        /// and the document's page setup. The first that reports landscape wins, a failing source
        /// is skipped, and false is returned only when none does; a portrait range therefore does
        /// not stop a landscape first section from making the result true.
        /// </summary>
        private static bool IsLandscape(Application application, Document document, Range range, bool? forceLandscape)
        {
            if (forceLandscape.HasValue) return forceLandscape.Value;

            try
            {
                if (range != null && range.Sections.Count > 0)
                {
                    PageSetup rangeSetup = range.Sections[1].PageSetup;
                    // Same test as the Format methods: the orientation flag, or a page wider than
                    // it is tall.
                    if (rangeSetup.Orientation == WdOrientation.wdOrientLandscape || rangeSetup.PageWidth > rangeSetup.PageHeight)
                        return true;
                }
            }
            catch { }

            try
            {
                // The selection's range is preferred; the selection's own PageSetup is asked only
                // when that range is null or has no sections.
                if (application != null && application.Selection != null)
                {
                    if (application.Selection.Range != null && application.Selection.Range.Sections.Count > 0)
                    {
                        PageSetup selectionRangeSetup = application.Selection.Range.Sections[1].PageSetup;
                        if (selectionRangeSetup.Orientation == WdOrientation.wdOrientLandscape || selectionRangeSetup.PageWidth > selectionRangeSetup.PageHeight)
                            return true;
                    }
                    else if (application.Selection.PageSetup != null)
                    {
                        PageSetup selectionSetup = application.Selection.PageSetup;
                        if (selectionSetup.Orientation == WdOrientation.wdOrientLandscape || selectionSetup.PageWidth > selectionSetup.PageHeight)
                            return true;
                    }
                }
            }
            catch { }

            try
            {
                if (document != null && document.Sections.Count > 0)
                {
                    PageSetup sectionSetup = document.Sections[1].PageSetup;
                    if (sectionSetup.Orientation == WdOrientation.wdOrientLandscape || sectionSetup.PageWidth > sectionSetup.PageHeight)
                        return true;
                }
            }
            catch { }

            try
            {
                if (document != null && document.PageSetup != null)
                {
                    PageSetup documentSetup = document.PageSetup;
                    if (documentSetup.Orientation == WdOrientation.wdOrientLandscape || documentSetup.PageWidth > documentSetup.PageHeight)
                        return true;
                }
            }
            catch { }

            // Reached when no source reported landscape, so portrait is the default.
            return false;
        }

        /// <summary>
        /// Shorthand for InsertTitleBlock with templateKind 2, the kind whose agency strings and
        /// line width come from the final else branch there.
        /// </summary>
        public static bool InsertTitleBlockDefault(Application application, bool? forceLandscape)
        {
            return InsertTitleBlock(application, 2, forceLandscape);
        }

        /// <summary>
        /// Inserts the full 2×2 header at the selection: agency (1,1), number (2,1), motto (1,2),
        /// place and date (2,2), plus two drawn horizontal lines. It warns and returns false when
        /// no document is open, hands off to InsertCompactTitleBlock in compact mode, and otherwise
        /// shows an error box and returns false on any exception, possibly leaving a partly built
        /// table behind. templateKind picks the agency, number and place texts.
        /// </summary>
        public static bool InsertTitleBlock(Application application, int templateKind = 2, bool? forceLandscape = null)
        {
            if (application == null || application.ActiveDocument == null)
            {
                MessageBox.Show(DocumentStrings.LocalizedStrings.apZ(), DocumentStrings.LocalizedStrings.mu(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            Document document = application.ActiveDocument;

            try
            {
                // Activating the document makes application.Selection, read on the next line,
                // refer to this document.
                document.Activate();
                Range range = application.Selection.Range;
                bool landscape = IsLandscape(application, document, range, forceLandscape);

                // The compact check comes before AdjustInsertionRange; the compact method calls it
                // itself, so both paths move the range the same way.
                if (UserSettings.IsCompactMode())
                {
                    return InsertCompactTitleBlock(application, document, range, templateKind, landscape);
                }

                // AdjustInsertionRange may replace range through ref; every use below, including
                // the section lookup and Tables.Add, uses the adjusted range.
                AdjustInsertionRange(application, document, ref range);

                // The range's own section is preferred; the document's first section is used when
                // the range is null or has no sections.
                Section section = (range != null && range.Sections.Count > 0) ? range.Sections[1] : document.Sections[1];
                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                // Same 300-point floor and fallbacks as in FormatTwoColumnTable, so a freshly
                // inserted table gets the widths the formatter would compute.
                if (usableWidth < 300f)
                {
                    usableWidth = landscape ? 700.16f : 453.54f;
                }

                float leftWidth, rightWidth;

                // Same column rule as FormatTwoColumnTable: landscape right 388.34705 with left at
                // least 200, portrait left 198.2 with right at least 255.15. Example: portrait
                // usable 453.54 gives 198.2 and 255.34.
                if (landscape)
                {
                    rightWidth = 388.34705f;
                    leftWidth = usableWidth - rightWidth;
                    if (leftWidth < 200f) leftWidth = 200f;
                }
                else
                {
                    leftWidth = 198.2f;
                    rightWidth = usableWidth - leftWidth;
                    if (rightWidth < 255.15f) rightWidth = 255.15f;
                }

                // Tables.Add places a new 2-row, 2-column table at the range; the cell positions
                // filled below are fixed by this shape.
                Table table = document.Tables.Add(range, 2, 2);
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;
                table.AllowAutoFit = false;

                try
                {
                    table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                    table.PreferredWidth = leftWidth + rightWidth;
                }
                catch { }

                try
                {
                    // At-least heights of 55 and 35.65 points give the rows a minimum size while
                    // still letting them grow when their text needs more room.
                    table.Rows[1].HeightRule = WdRowHeightRule.wdRowHeightAtLeast;
                    table.Rows[1].Height = 55f;
                    table.Rows[2].HeightRule = WdRowHeightRule.wdRowHeightAtLeast;
                    table.Rows[2].Height = 35.65f;
                }
                catch { }

                for (int row = 1; row <= 2; row++)
                {
                    try
                    {
                        table.Cell(row, 1).Width = leftWidth;
                        table.Cell(row, 2).Width = rightWidth;
                    }
                    catch { }
                }

                try
                {
                    if (table.Columns.Count >= 2)
                    {
                        table.Columns[1].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        table.Columns[1].PreferredWidth = leftWidth;
                        table.Columns[1].Width = leftWidth;
                        table.Columns[2].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        table.Columns[2].PreferredWidth = rightWidth;
                        table.Columns[2].Width = rightWidth;
                    }
                }
                catch { }

                Cell agencyCell = table.Cell(1, 1);
                agencyCell.TopPadding = 0;
                agencyCell.BottomPadding = 0;
                agencyCell.LeftPadding = 0;
                agencyCell.RightPadding = 0;
                // 78.65 is only an initial value; every templateKind branch below assigns its own
                // line width.
                float agencyLineWidth = 78.65f;

                string agencyText, numberText, placeText;

                // Kinds 1, 3 and 4 use fixed strings and a 50-point line, kind 5 reads
                // UserSettings, and any other kind, including 2, uses fixed strings and a 75-point
                // line.
                if (templateKind == 1)
                {
                    agencyText = DocumentStrings.LocalizedStrings.apz();
                    numberText = DocumentStrings.LocalizedStrings.aQA();
                    placeText = DocumentStrings.LocalizedStrings.aQa();
                    agencyLineWidth = 50;
                }
                else if (templateKind == 3)
                {
                    agencyText = DocumentStrings.LocalizedStrings.aQB();
                    numberText = DocumentStrings.LocalizedStrings.aQb();
                    placeText = DocumentStrings.LocalizedStrings.aQC();
                    agencyLineWidth = 50;
                }
                else if (templateKind == 4)
                {
                    agencyText = DocumentStrings.LocalizedStrings.aQc();
                    numberText = DocumentStrings.LocalizedStrings.aQD();
                    placeText = DocumentStrings.LocalizedStrings.aQa();
                    agencyLineWidth = 50;
                }
                else if (templateKind == 5)
                {
                    // Kind 5 builds the agency block from settings: HeaderLeft as parent lines and
                    // HeaderCenter as own lines, with fm() when the latter is blank.
                    string parentAgency = (UserSettings.HeaderLeft() ?? DocumentStrings.LocalizedStrings.A()).Trim();
                    string ownAgency = (UserSettings.HeaderCenter() ?? DocumentStrings.LocalizedStrings.A()).Trim();
                    if (string.IsNullOrEmpty(ownAgency)) ownAgency = DocumentStrings.LocalizedStrings.fm();

                    // Both texts are split on CR and LF with empty pieces dropped; whitespace-only
                    // lines are dropped in the loops below, and parent lines come first in the
                    // joined text.
                    string[] parentLines = !string.IsNullOrEmpty(parentAgency) ? parentAgency.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                    string[] ownLines = ownAgency.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    List<string> agencyLines = new List<string>();
                    foreach (string line in parentLines) if (!string.IsNullOrEmpty(line.Trim())) agencyLines.Add(line.Trim());
                    foreach (string line in ownLines) if (!string.IsNullOrEmpty(line.Trim())) agencyLines.Add(line.Trim());

                    agencyText = string.Join(DocumentStrings.LocalizedStrings.a(), agencyLines);
                    // A null setting falls back to tD()/td(), but an empty one stays empty; the
                    // number text is the number line and the subject line joined by a().
                    string numberLine = (UserSettings.HeaderRight() ?? DocumentStrings.LocalizedStrings.tD()).Trim();
                    string subjectLine = (UserSettings.FooterLeft() ?? DocumentStrings.LocalizedStrings.td()).Trim();
                    numberText = numberLine + DocumentStrings.LocalizedStrings.a() + subjectLine;
                    // The place falls back to tc() when the setting is null and to aQa() when it
                    // is blank after trimming.
                    placeText = (UserSettings.FooterCenter() ?? DocumentStrings.LocalizedStrings.tc()).Trim();
                    if (string.IsNullOrEmpty(placeText)) placeText = DocumentStrings.LocalizedStrings.aQa();

                    // The line under the agency is sized from the last own-agency line: length ×
                    // 6.4 × 0.45, clamped to 35–80 and rounded. Examples: 20 characters give 57.6,
                    // so 58; 10 characters give 28.8, raised to 35; 30 characters give 86.4,
                    // capped at 80. With no own lines the whole ownAgency string is measured.
                    string lastLine = ownLines.Length > 0 ? ownLines[ownLines.Length - 1].Trim() : ownAgency;
                    agencyLineWidth = (float)Math.Round(Math.Max(35, Math.Min(80, lastLine.Length * 6.4f * 0.45f)));
                }
                else
                {
                    agencyText = DocumentStrings.LocalizedStrings.aQd();
                    numberText = DocumentStrings.LocalizedStrings.aQE();
                    placeText = DocumentStrings.LocalizedStrings.tc();
                    agencyLineWidth = 75;
                }

                // Assigning Range.Text replaces whatever the cell held; the paragraph count read
                // next depends on how many paragraphs this text produces.
                agencyCell.Range.Text = agencyText;
                agencyCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                agencyCell.Range.Font.Size = 12;
                agencyCell.Range.Font.Italic = 0;

                int agencyParagraphCount = agencyCell.Range.Paragraphs.Count;
                // HeaderLeft is read again for every kind, but its line count is used only by the
                // kind-5 branches, to tell parent paragraphs from own-agency paragraphs.
                string parentHeader = (UserSettings.HeaderLeft() ?? DocumentStrings.LocalizedStrings.A()).Trim();
                string[] parentHeaderLines = !string.IsNullOrEmpty(parentHeader) ? parentHeader.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];

                for (int index = 1; index <= agencyParagraphCount; index++)
                {
                    Paragraph paragraph = agencyCell.Range.Paragraphs[index];
                    paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                    // Only the last agency paragraph gets 6 points after, giving room above the
                    // line drawn later.
                    paragraph.Range.ParagraphFormat.SpaceAfter = (index == agencyParagraphCount) ? 6 : 0;
                    paragraph.Range.ParagraphFormat.LeftIndent = 0;
                    paragraph.Range.ParagraphFormat.RightIndent = 0;
                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0;

                    // Kind 4, and kind 5 without parent lines, make every agency paragraph bold at
                    // FontSizeHeading2.
                    if (templateKind == 4 || (templateKind == 5 && parentHeaderLines.Length == 0))
                    {
                        paragraph.Range.Font.Bold = 1;
                        paragraph.Range.Font.Size = UserSettings.FontSizeHeading2();
                    }
                    else if (templateKind == 5)
                    {
                        // Kind 5 with parent lines: the first parentHeaderLines.Length paragraphs
                        // are plain at FontSizeHeading1, the rest bold at FontSizeHeading2.
                        // Example: two parent lines and one own line give paragraphs 1–2 plain and
                        // 3 bold.
                        if (index <= parentHeaderLines.Length)
                        {
                            paragraph.Range.Font.Bold = 0;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading1();
                            ResetRangeBold(paragraph.Range);
                        }
                        else
                        {
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading2();
                        }
                    }
                    else if (templateKind == 1)
                    {
                        // Kind 1: only the first paragraph is plain at FontSizeHeading1; the rest
                        // are bold at FontSizeHeading2.
                        if (index == 1)
                        {
                            paragraph.Range.Font.Bold = 0;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading1();
                            ResetRangeBold(paragraph.Range);
                        }
                        else
                        {
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading2();
                        }
                    }
                    else if (templateKind == 2)
                    {
                        // Kind 2 leaves the first two paragraphs plain, one more than kinds 1 and
                        // 3.
                        if (index <= 2)
                        {
                            paragraph.Range.Font.Bold = 0;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading1();
                            ResetRangeBold(paragraph.Range);
                        }
                        else
                        {
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading2();
                        }
                    }
                    else if (templateKind == 3)
                    {
                        // Kind 3 follows the same first-paragraph-plain rule as kind 1.
                        if (index == 1)
                        {
                            paragraph.Range.Font.Bold = 0;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading1();
                            ResetRangeBold(paragraph.Range);
                        }
                        else
                        {
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading2();
                        }
                    }
                    else
                    {
                        // Any kind not listed above, which cannot be 2 or 4 here, also keeps only
                        // the first paragraph plain.
                        if (index == 1)
                        {
                            paragraph.Range.Font.Bold = 0;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading1();
                            ResetRangeBold(paragraph.Range);
                        }
                        else
                        {
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Size = UserSettings.FontSizeHeading2();
                        }
                    }
                }

                Cell numberCell = table.Cell(2, 1);
                numberCell.TopPadding = 0;
                numberCell.BottomPadding = 0;
                numberCell.LeftPadding = 0;
                numberCell.RightPadding = 0;
                // The number cell is plain and upright; the loop below gives its first paragraph
                // FontSizeHeading3 and every later one FontSizeHeading5, all centred.
                numberCell.Range.Text = numberText;
                numberCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                numberCell.Range.Font.Bold = 0;
                numberCell.Range.Font.Italic = 0;
                ResetRangeBold(numberCell.Range);

                int numberParagraphCount = numberCell.Range.Paragraphs.Count;
                for (int index = 1; index <= numberParagraphCount; index++)
                {
                    Paragraph paragraph = numberCell.Range.Paragraphs[index];
                    paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                    paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                    paragraph.Range.ParagraphFormat.LeftIndent = 0;
                    paragraph.Range.ParagraphFormat.RightIndent = 0;
                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                    paragraph.Range.Font.Size = (index == 1) ? UserSettings.FontSizeHeading3() : UserSettings.FontSizeHeading5();
                }

                Cell mottoCell = table.Cell(1, 2);
                mottoCell.TopPadding = 0;
                mottoCell.BottomPadding = 0;
                mottoCell.LeftPadding = 0;
                mottoCell.RightPadding = 0;
                // Paragraphs[1] and Paragraphs[2] are indexed below, so apy() must produce at
                // least two paragraphs; with fewer the outer catch shows the error box after the
                // table has already been inserted.
                mottoCell.Range.Text = DocumentStrings.LocalizedStrings.apy();
                mottoCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();

                foreach (Paragraph paragraph in mottoCell.Range.Paragraphs)
                {
                    paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                    paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                    paragraph.Range.ParagraphFormat.LeftIndent = 0;
                    paragraph.Range.ParagraphFormat.RightIndent = 0;
                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                }

                // The first motto paragraph is bold at FontSizeTitle and the second bold at
                // FontSizeSubtitle with 6 points after, which leaves room for the line drawn under
                // it.
                Paragraph mottoTitle = mottoCell.Range.Paragraphs[1];
                mottoTitle.Range.Font.Size = UserSettings.FontSizeTitle();
                mottoTitle.Range.Font.Bold = 1;
                mottoTitle.Range.Font.Italic = 0;

                Paragraph mottoSubtitle = mottoCell.Range.Paragraphs[2];
                mottoSubtitle.Range.Font.Size = UserSettings.FontSizeSubtitle();
                mottoSubtitle.Range.Font.Bold = 1;
                mottoSubtitle.Range.Font.Italic = 0;
                mottoSubtitle.Range.ParagraphFormat.SpaceAfter = 6;

                Cell dateCell = table.Cell(2, 2);
                dateCell.TopPadding = 0;
                dateCell.BottomPadding = 0;
                dateCell.LeftPadding = 0;
                dateCell.RightPadding = 0;
                DateTime now = DateTime.Now;
                // aQe() is filled with the place, day, month and year in that argument order;
                // which of them appear, and how, is decided by that format string.
                dateCell.Range.Text = string.Format(DocumentStrings.LocalizedStrings.aQe(), placeText, now.Day, now.Month, now.Year);
                dateCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                dateCell.Range.Font.Size = UserSettings.FontSizeHeading4();
                dateCell.Range.Font.Italic = 1;
                dateCell.Range.Font.Bold = 0;
                // The date line is italic at FontSizeHeading4, and ResetRangeBold clears any bold
                // inherited at character or word level.
                ResetRangeBold(dateCell.Range);

                foreach (Paragraph paragraph in dateCell.Range.Paragraphs)
                {
                    paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                    paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                    paragraph.Range.ParagraphFormat.LeftIndent = 0;
                    paragraph.Range.ParagraphFormat.RightIndent = 0;
                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                }

                // Repaginating first brings the layout up to date before paragraph positions are
                // measured for the two lines below; a failure is ignored and measuring goes on.
                try { document.Repaginate(); } catch { }

                try
                {
                    // The agency line hangs under the last agency paragraph, counted again after
                    // filling in case the paragraph count changed.
                    int lastAgencyIndex = agencyCell.Range.Paragraphs.Count;
                    Paragraph lastAgencyParagraph = agencyCell.Range.Paragraphs[lastAgencyIndex];

                    // The line is centred in the cell: (inner width − line width) / 2. Example:
                    // leftWidth 198.2, zero padding and a 75-point line give a left offset of
                    // 61.6.
                    float agencyInnerWidth = leftWidth - agencyCell.LeftPadding - agencyCell.RightPadding;
                    float agencyLineLeft = (agencyInnerWidth - agencyLineWidth) / 2f;

                    // MeasureCellHeight receives FontSizeHeading2 + 5.5 and (last index − 1) ×
                    // 13.8 as its numeric arguments; with three agency paragraphs the second is
                    // 27.6, and with one it is 0 because of the Math.Max.
                    float agencyLineTop = WordDocumentFormatter.MeasureCellHeight(table, agencyCell, lastAgencyParagraph, UserSettings.FontSizeHeading2() + 0.5f + 5f, Math.Max(0, lastAgencyIndex - 1) * 13.8f);
                    // The line is anchored to the first character of that paragraph when it has
                    // any characters, otherwise to the whole paragraph range.
                    object agencyAnchor = (lastAgencyParagraph != null && lastAgencyParagraph.Range.Characters.Count > 0) ? (object)lastAgencyParagraph.Range.Characters[1] : lastAgencyParagraph.Range;

                    // The agency line is drawn with 0.75 as its fourth argument, where the motto
                    // line below uses 1.0.
                    WordDocumentFormatter.AddHorizontalLine(document, agencyAnchor, agencyLineWidth, 0.75f, agencyLineLeft, agencyLineTop);
                }
                catch { }

                try
                {
                    // The motto line starts at 158.5 and takes the subtitle's measured width only
                    // when TryGetParagraphMetrics succeeds and reports a width strictly between
                    // 120 and 200.
                    float mottoInnerWidth = rightWidth - mottoCell.LeftPadding - mottoCell.RightPadding;
                    float mottoLineWidth = 158.5f;
                    try
                    {
                        float lineLeft, lineTop, lineWidth;
                        if (DocumentChecker.TryGetParagraphMetrics(mottoSubtitle, out lineLeft, out lineTop, out lineWidth) && lineWidth > 120f && lineWidth < 200f) mottoLineWidth = lineWidth;
                    }
                    catch { }

                    float mottoLineLeft = (mottoInnerWidth - mottoLineWidth) / 2f;
                    // A negative left offset, when the line is wider than the cell, is clamped to
                    // 0; the agency line above has no such clamp.
                    if (mottoLineLeft < 0f) mottoLineLeft = 0f;

                    // Measured like the agency line, but with FontSizeSubtitle + 5.5 and a fixed
                    // 13.8 for the one paragraph above the subtitle.
                    float mottoLineTop = WordDocumentFormatter.MeasureCellHeight(table, mottoCell, mottoSubtitle, UserSettings.FontSizeSubtitle() + 0.5f + 5f, 13.8f);
                    object mottoAnchor = (mottoSubtitle != null && mottoSubtitle.Range.Characters.Count > 0) ? (object)mottoSubtitle.Range.Characters[1] : mottoSubtitle.Range;

                    WordDocumentFormatter.AddHorizontalLine(document, mottoAnchor, mottoLineWidth, 1.0f, mottoLineLeft, mottoLineTop);
                }
                catch { }

                // Selecting the table moves the user's selection onto the new block; failure here
                // does not affect the result.
                try { table.Select(); } catch { }

                // The status label follows templateKind; kind 2 and any unlisted kind share aQF().
                string templateLabel = templateKind == 5 ? DocumentStrings.LocalizedStrings.aQf() :
                                 templateKind == 4 ? DocumentStrings.LocalizedStrings.aQG() :
                                 templateKind == 3 ? DocumentStrings.LocalizedStrings.aQg() :
                                 templateKind == 1 ? DocumentStrings.LocalizedStrings.aQH() : DocumentStrings.LocalizedStrings.aQF();
                // The status bar text comes from aQh() with the template label and an orientation
                // word.
                application.StatusBar = string.Format(DocumentStrings.LocalizedStrings.aQh(), templateLabel, landscape ? DocumentStrings.LocalizedStrings.aQi() : DocumentStrings.LocalizedStrings.aQI());

                return true;
            }
            catch (Exception ex)
            {
                // The error box shows aQJ() followed by the exception message; the method then
                // reports false.
                MessageBox.Show(DocumentStrings.LocalizedStrings.aQJ() + ex.Message, DocumentStrings.LocalizedStrings.aQj(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Inserts a one-row, two-column notice block: a left-aligned recipients list from aQK() on
        /// the left and a centred, bold signer block (aQk() followed by the signer name) on the
        /// right. It warns and returns false with no document, delegates to
        /// InsertCompactNoticeBlock in compact mode, and shows an error box on failure. Unlike the
        /// title block it does not call AdjustInsertionRange.
        /// </summary>
        public static bool InsertNoticeBlock(Application application, bool? forceLandscape = null)
        {
            if (application == null || application.ActiveDocument == null)
            {
                MessageBox.Show(DocumentStrings.LocalizedStrings.apZ(), DocumentStrings.LocalizedStrings.mu(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            Document document = application.ActiveDocument;

            try
            {
                document.Activate();
                Range range = application.Selection.Range;
                bool landscape = IsLandscape(application, document, range, forceLandscape);

                if (UserSettings.IsCompactMode())
                {
                    return InsertCompactNoticeBlock(application, document, range, landscape);
                }

                // The section comes from the range when it has one, otherwise from the document's
                // first section.
                Section section = (range != null && range.Sections.Count > 0) ? range.Sections[1] : document.Sections[1];
                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                if (usableWidth < 300f)
                {
                    usableWidth = landscape ? 700.16f : 453.54f;
                }

                float leftWidth, rightWidth;

                // Split layout: landscape halves the usable width (700.16 gives 350 and 350.16);
                // portrait fixes the left at 226.55 and raises the right to at least 227.05
                // (453.54 would give 226.99, so 227.05).
                if (landscape)
                {
                    leftWidth = (float)Math.Floor(usableWidth / 2.0f);
                    rightWidth = usableWidth - leftWidth;
                }
                else
                {
                    leftWidth = 226.55f;
                    rightWidth = usableWidth - leftWidth;
                    if (rightWidth < 227.05f) rightWidth = 227.05f;
                }

                // get_Information returns an object, so it is checked for null before the cast.
                // When the selection is inside a table, the range is collapsed to the table's end,
                // a paragraph is added and the range collapsed again, giving an empty paragraph
                // after the table; the new table is therefore added after the existing one instead
                // of inside it. If this fails, the original range is used.
                if (range.get_Information(WdInformation.wdWithInTable) != null && (bool)range.get_Information(WdInformation.wdWithInTable))
                {
                    try
                    {
                        Table enclosingTable = range.Tables[1];
                        Range afterTable = enclosingTable.Range;
                        afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                        afterTable.InsertParagraphAfter();
                        afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                        range = afterTable;
                    }
                    catch { }
                }

                Table table = document.Tables.Add(range, 1, 2);
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;

                // Each row's indent is also reset, on top of the Rows-level setting above, each in
                // its own try.
                for (int row = 1; row <= table.Rows.Count; row++)
                {
                    try { table.Rows[row].LeftIndent = 0; } catch { }
                }

                // Fixed auto-fit stops Word from resizing the columns to content once the widths
                // below are set.
                try { table.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitFixed); } catch { }

                // Widths are set on the cells and then on the columns, each step in its own try,
                // so either route can apply them.
                try
                {
                    table.Cell(1, 1).Width = leftWidth;
                    table.Cell(1, 2).Width = rightWidth;
                }
                catch { }

                try
                {
                    if (table.Columns.Count >= 2)
                    {
                        table.Columns[1].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        table.Columns[1].PreferredWidth = leftWidth;
                        table.Columns[1].Width = leftWidth;
                        table.Columns[2].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        table.Columns[2].PreferredWidth = rightWidth;
                        table.Columns[2].Width = rightWidth;
                    }
                }
                catch { }

                Cell recipientsCell = table.Cell(1, 1);
                recipientsCell.LeftPadding = 0;
                recipientsCell.RightPadding = 0;
                recipientsCell.TopPadding = 0;
                recipientsCell.BottomPadding = 0;
                recipientsCell.Range.Text = DocumentStrings.LocalizedStrings.aQK();
                recipientsCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                recipientsCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                recipientsCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                recipientsCell.Range.ParagraphFormat.LineSpacing = 13.8f;
                recipientsCell.Range.ParagraphFormat.SpaceBefore = 0;
                recipientsCell.Range.ParagraphFormat.SpaceAfter = 0;
                recipientsCell.Range.ParagraphFormat.LeftIndent = 0;
                recipientsCell.Range.ParagraphFormat.RightIndent = 0;
                recipientsCell.Range.ParagraphFormat.FirstLineIndent = 0;

                // The first recipients paragraph is the title: FontSizeBody, bold and italic.
                // Every later paragraph is a list line at FontSizeCaption, plain and upright.
                Paragraph recipientsTitle = recipientsCell.Range.Paragraphs[1];
                recipientsTitle.Range.Font.Size = UserSettings.FontSizeBody();
                recipientsTitle.Range.Font.Bold = 1;
                recipientsTitle.Range.Font.Italic = 1;
                recipientsTitle.Range.ParagraphFormat.SpaceBefore = 0;
                recipientsTitle.Range.ParagraphFormat.SpaceAfter = 0;
                recipientsTitle.Range.ParagraphFormat.LeftIndent = 0;
                recipientsTitle.Range.ParagraphFormat.RightIndent = 0;
                recipientsTitle.Range.ParagraphFormat.FirstLineIndent = 0;
                recipientsTitle.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                recipientsTitle.Range.ParagraphFormat.LineSpacing = 13.8f;

                // The loop bound reads Paragraphs.Count on every pass, so it follows the cell's
                // current paragraph count.
                for (int index = 2; index <= recipientsCell.Range.Paragraphs.Count; index++)
                {
                    try
                    {
                        Paragraph paragraph = recipientsCell.Range.Paragraphs[index];
                        paragraph.Range.Font.Size = UserSettings.FontSizeCaption();
                        paragraph.Range.Font.Bold = 0;
                        paragraph.Range.Font.Italic = 0;
                        paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                        paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                        paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                        paragraph.Range.ParagraphFormat.LeftIndent = 0;
                        paragraph.Range.ParagraphFormat.RightIndent = 0;
                        paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                        paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                        paragraph.Range.ParagraphFormat.LineSpacing = 13.8f;
                    }
                    catch { }
                }

                Cell signerCell = table.Cell(1, 2);
                signerCell.LeftPadding = 0;
                signerCell.RightPadding = 0;
                signerCell.TopPadding = 0;
                // The signer name comes from UserSettings.TextFont, replaced by tF() when that
                // setting is empty or equals tE().
                string signerName = !string.IsNullOrEmpty(UserSettings.TextFont()) ? UserSettings.TextFont() : DocumentStrings.LocalizedStrings.tF();
                if (signerName == DocumentStrings.LocalizedStrings.tE()) signerName = DocumentStrings.LocalizedStrings.tF();

                signerCell.Range.Text = DocumentStrings.LocalizedStrings.aQk() + signerName;
                signerCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                signerCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                signerCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                signerCell.Range.ParagraphFormat.LineSpacing = 13.8f;
                signerCell.Range.ParagraphFormat.SpaceBefore = 0;
                signerCell.Range.ParagraphFormat.SpaceAfter = 0;
                signerCell.Range.ParagraphFormat.LeftIndent = 0;
                signerCell.Range.ParagraphFormat.RightIndent = 0;
                signerCell.Range.ParagraphFormat.FirstLineIndent = 0;

                for (int index = 1; index <= signerCell.Range.Paragraphs.Count; index++)
                {
                    try
                    {
                        Paragraph paragraph = signerCell.Range.Paragraphs[index];
                        // The last signer paragraph gets FontSizeCode and all earlier ones
                        // FontSizeQuote, all bold and upright; the word loop repeats bold and no
                        // italic per word.
                        paragraph.Range.Font.Size = (index == signerCell.Range.Paragraphs.Count) ? UserSettings.FontSizeCode() : UserSettings.FontSizeQuote();
                        paragraph.Range.Font.Bold = 1;
                        paragraph.Range.Font.Italic = 0;
                        try
                        {
                            foreach (Range word in paragraph.Range.Words)
                            {
                                try { word.Font.Bold = 1; word.Font.Italic = 0; } catch { }
                            }
                        }
                        catch { }
                        paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                        paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                        paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                        paragraph.Range.ParagraphFormat.LeftIndent = 0;
                        paragraph.Range.ParagraphFormat.RightIndent = 0;
                        paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                        paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                        paragraph.Range.ParagraphFormat.LineSpacing = 13.8f;
                    }
                    catch { }
                }

                try { table.Select(); } catch { }
                // The status text from aQL() names the orientation with aQM() for landscape or
                // aQl() for portrait.
                application.StatusBar = string.Format(DocumentStrings.LocalizedStrings.aQL(), landscape ? DocumentStrings.LocalizedStrings.aQM() : DocumentStrings.LocalizedStrings.aQl());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(DocumentStrings.LocalizedStrings.aQm() + ex.Message, DocumentStrings.LocalizedStrings.aQj(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Inserts the same one-row, two-column block as InsertNoticeBlock, but with texts from
        /// settings: recipients from UserSettings.TitleFont (aQK() when blank) and a signer block
        /// of FooterRight title plus name. It ends by calling FormatSplitColumnTable, whose sizes
        /// replace most of the per-paragraph sizes set here. Compact mode goes to
        /// InsertCompactSummaryBlock.
        /// </summary>
        public static bool InsertSummaryBlock(Application application, bool? forceLandscape = null)
        {
            if (application == null || application.ActiveDocument == null)
            {
                MessageBox.Show(DocumentStrings.LocalizedStrings.apZ(), DocumentStrings.LocalizedStrings.mu(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            Document document = application.ActiveDocument;

            try
            {
                document.Activate();
                Range range = application.Selection.Range;
                bool landscape = IsLandscape(application, document, range, forceLandscape);

                if (UserSettings.IsCompactMode())
                {
                    return InsertCompactSummaryBlock(application, document, range, landscape);
                }

                // Same section choice and split-width rule as InsertNoticeBlock; example portrait
                // usable 453.54 gives 226.55 and 227.05.
                Section section = (range != null && range.Sections.Count > 0) ? range.Sections[1] : document.Sections[1];
                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                if (usableWidth < 300f)
                {
                    usableWidth = landscape ? 700.16f : 453.54f;
                }

                float leftWidth, rightWidth;

                if (landscape)
                {
                    leftWidth = (float)Math.Floor(usableWidth / 2.0f);
                    rightWidth = usableWidth - leftWidth;
                }
                else
                {
                    leftWidth = 226.55f;
                    rightWidth = usableWidth - leftWidth;
                    if (rightWidth < 227.05f) rightWidth = 227.05f;
                }

                // Same move-out-of-table step as in InsertNoticeBlock, so the summary is never
                // nested inside an existing table.
                if (range.get_Information(WdInformation.wdWithInTable) != null && (bool)range.get_Information(WdInformation.wdWithInTable))
                {
                    try
                    {
                        Table enclosingTable = range.Tables[1];
                        Range afterTable = enclosingTable.Range;
                        afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                        afterTable.InsertParagraphAfter();
                        afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                        range = afterTable;
                    }
                    catch { }
                }

                Table table = document.Tables.Add(range, 1, 2);
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;

                for (int row = 1; row <= table.Rows.Count; row++)
                {
                    try { table.Rows[row].LeftIndent = 0; } catch { }
                }

                try { table.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitFixed); } catch { }

                // These cell widths are not wrapped in a try, so a failure here goes to the outer
                // catch and the error box.
                table.Cell(1, 1).Width = leftWidth;
                table.Cell(1, 2).Width = rightWidth;

                Cell recipientsCell = table.Cell(1, 1);
                recipientsCell.LeftPadding = 0;
                recipientsCell.RightPadding = 0;
                recipientsCell.TopPadding = 0;
                recipientsCell.BottomPadding = 0;

                // A null setting falls back to A() before trimming; a blank result is replaced by
                // aQK(), the same default the notice block uses.
                string recipientsText = (UserSettings.TitleFont() ?? DocumentStrings.LocalizedStrings.A()).Trim();
                if (string.IsNullOrEmpty(recipientsText))
                {
                    recipientsText = DocumentStrings.LocalizedStrings.aQK();
                }

                recipientsCell.Range.Text = recipientsText;
                recipientsCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                recipientsCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                recipientsCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                recipientsCell.Range.ParagraphFormat.LineSpacing = 13.8f;
                recipientsCell.Range.ParagraphFormat.SpaceBefore = 0;
                recipientsCell.Range.ParagraphFormat.SpaceAfter = 0;
                recipientsCell.Range.ParagraphFormat.LeftIndent = 0;
                recipientsCell.Range.ParagraphFormat.RightIndent = 0;
                recipientsCell.Range.ParagraphFormat.FirstLineIndent = 0;

                int recipientsCount = recipientsCell.Range.Paragraphs.Count;
                // Title line FontSizeBody bold italic; later lines FontSizeCaption plain, with
                // ResetRangeBold clearing inherited bold.
                if (recipientsCount >= 1)
                {
                    Paragraph recipientsTitle = recipientsCell.Range.Paragraphs[1];
                    recipientsTitle.Range.Font.Size = UserSettings.FontSizeBody();
                    recipientsTitle.Range.Font.Bold = 1;
                    recipientsTitle.Range.Font.Italic = 1;

                    for (int index = 2; index <= recipientsCount; index++)
                    {
                        Paragraph paragraph = recipientsCell.Range.Paragraphs[index];
                        paragraph.Range.Font.Size = UserSettings.FontSizeCaption();
                        paragraph.Range.Font.Bold = 0;
                        paragraph.Range.Font.Italic = 0;
                        ResetRangeBold(paragraph.Range);
                    }
                }

                Cell signerCell = table.Cell(1, 2);
                signerCell.LeftPadding = 0;
                signerCell.RightPadding = 0;
                signerCell.TopPadding = 0;
                signerCell.BottomPadding = 0;

                // The signer title comes from FooterRight (BI() when null); tC() and bH() in it
                // are replaced by a().
                string signerTitle = (UserSettings.FooterRight() ?? DocumentStrings.LocalizedStrings.BI()).Trim();
                signerTitle = signerTitle.Replace(DocumentStrings.LocalizedStrings.tC(), DocumentStrings.LocalizedStrings.a()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.a());

                // A null name falls back to tF(); a blank name or one equal to tE() is replaced by
                // tF() as well.
                string signerName = (UserSettings.TextFont() ?? DocumentStrings.LocalizedStrings.tF()).Trim();
                if (signerName == DocumentStrings.LocalizedStrings.tE() || string.IsNullOrEmpty(signerName))
                {
                    signerName = DocumentStrings.LocalizedStrings.tF();
                }

                // Title, the aQN() joiner and name are written as one text; the loop below treats
                // the last resulting paragraph as the name line.
                signerCell.Range.Text = signerTitle + DocumentStrings.LocalizedStrings.aQN() + signerName;
                signerCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                signerCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                signerCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                signerCell.Range.ParagraphFormat.LineSpacing = 13.8f;
                signerCell.Range.ParagraphFormat.SpaceBefore = 0;
                signerCell.Range.ParagraphFormat.SpaceAfter = 0;
                signerCell.Range.ParagraphFormat.LeftIndent = 0;
                signerCell.Range.ParagraphFormat.RightIndent = 0;
                signerCell.Range.ParagraphFormat.FirstLineIndent = 0;

                if (signerCell.Range.Paragraphs.Count >= 1)
                {
                    int signerCount = signerCell.Range.Paragraphs.Count;
                    for (int index = 1; index <= signerCount; index++)
                    {
                        try
                        {
                            Paragraph paragraph = signerCell.Range.Paragraphs[index];
                            // Last paragraph FontSizeCode, earlier ones FontSizeQuote, all bold
                            // and upright, with a per-word pass for words carrying their own
                            // formatting.
                            paragraph.Range.Font.Size = (index == signerCount) ? UserSettings.FontSizeCode() : UserSettings.FontSizeQuote();
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Italic = 0;
                            try
                            {
                                foreach (Range word in paragraph.Range.Words)
                                {
                                    try { word.Font.Bold = 1; word.Font.Italic = 0; } catch { }
                                }
                            }
                            catch { }
                        }
                        catch { }
                    }
                }

                try
                {
                    // landscape is passed as forceLandscape, so a detected landscape is kept; when
                    // it is false, FormatSplitColumnTable detects orientation again from the
                    // table's own section.
                    FormatSplitColumnTable(table, landscape);
                }
                catch { }

                try { table.Select(); } catch { }
                application.StatusBar = string.Format(DocumentStrings.LocalizedStrings.aQn(), landscape ? DocumentStrings.LocalizedStrings.aQM() : DocumentStrings.LocalizedStrings.aQl());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(DocumentStrings.LocalizedStrings.aQm() + ex.Message, DocumentStrings.LocalizedStrings.aQj(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private static bool InsertCompactTitleBlock(Application application, Document document, Range range, int templateKind, bool landscape)
        {
            try
            {
                // The range is adjusted here, because InsertTitleBlock returns to this method
                // before making its own adjustment.
                AdjustInsertionRange(application, document, ref range);

                Section section = (range != null && range.Sections.Count > 0) ? range.Sections[1] : document.Sections[1];

                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                if (usableWidth < 300f)
                {
                    usableWidth = landscape ? 700.16f : 453.54f;
                }

                float leftWidth, rightWidth;

                // Same column rule as the full title block: landscape right 388.34705 with left at
                // least 200, portrait left 198.2 with right at least 255.15.
                if (landscape)
                {
                    rightWidth = 388.34705f;
                    leftWidth = usableWidth - rightWidth;
                    if (leftWidth < 200f) leftWidth = 200f;
                }
                else
                {
                    leftWidth = 198.2f;
                    rightWidth = usableWidth - leftWidth;
                    if (rightWidth < 255.15f) rightWidth = 255.15f;
                }

                Table table = document.Tables.Add(range, 2, 2);
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;
                table.AllowAutoFit = false;

                try
                {
                    table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                    table.PreferredWidth = leftWidth + rightWidth;
                }
                catch { }

                // Same minimum row heights as the full block, 55 and 35.65 points, and like there
                // each row may grow with its content.
                try
                {
                    table.Rows[1].HeightRule = WdRowHeightRule.wdRowHeightAtLeast;
                    table.Rows[1].Height = 55f;
                    table.Rows[2].HeightRule = WdRowHeightRule.wdRowHeightAtLeast;
                    table.Rows[2].Height = 35.65f;
                }
                catch { }

                for (int row = 1; row <= 2; row++)
                {
                    try
                    {
                        table.Cell(row, 1).Width = leftWidth;
                        table.Cell(row, 2).Width = rightWidth;
                    }
                    catch { }
                }

                try
                {
                    if (table.Columns.Count >= 2)
                    {
                        table.Columns[1].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        table.Columns[1].PreferredWidth = leftWidth;
                        table.Columns[1].Width = leftWidth;
                        table.Columns[2].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        table.Columns[2].PreferredWidth = rightWidth;
                        table.Columns[2].Width = rightWidth;
                    }
                }
                catch { }

                Cell agencyCell = table.Cell(1, 1);
                agencyCell.TopPadding = 0;
                agencyCell.BottomPadding = 0;
                agencyCell.LeftPadding = 0;
                agencyCell.RightPadding = 0;

                // All four texts start as A() and are overwritten by whichever templateKind branch
                // runs.
                string parentAgency = DocumentStrings.LocalizedStrings.A(), ownAgency = DocumentStrings.LocalizedStrings.A(), numberText = DocumentStrings.LocalizedStrings.A(), placeText = DocumentStrings.LocalizedStrings.A();

                if (templateKind == 1)
                {
                    parentAgency = DocumentStrings.LocalizedStrings.aQO();
                    ownAgency = DocumentStrings.LocalizedStrings.aQo();
                    numberText = DocumentStrings.LocalizedStrings.aQP();
                    placeText = DocumentStrings.LocalizedStrings.aQa();
                }
                else if (templateKind == 3)
                {
                    parentAgency = DocumentStrings.LocalizedStrings.aQp();
                    ownAgency = DocumentStrings.LocalizedStrings.aQQ();
                    numberText = DocumentStrings.LocalizedStrings.aQq();
                    placeText = DocumentStrings.LocalizedStrings.aQC();
                }
                else if (templateKind == 4)
                {
                    parentAgency = DocumentStrings.LocalizedStrings.A();
                    ownAgency = DocumentStrings.LocalizedStrings.aQR();
                    numberText = DocumentStrings.LocalizedStrings.aQP();
                    placeText = DocumentStrings.LocalizedStrings.aQa();
                }
                else if (templateKind == 5)
                {
                    parentAgency = (UserSettings.PrintHeaderLeft() ?? DocumentStrings.LocalizedStrings.A()).Trim();
                    ownAgency = (UserSettings.PrintHeaderCenter() ?? DocumentStrings.LocalizedStrings.A()).Trim();
                    // A blank own-agency setting becomes tg(), and a blank number line becomes
                    // tH().
                    if (string.IsNullOrEmpty(ownAgency)) ownAgency = DocumentStrings.LocalizedStrings.tg();

                    string numberLine = (UserSettings.PrintHeaderRight() ?? DocumentStrings.LocalizedStrings.A()).Trim();
                    if (string.IsNullOrEmpty(numberLine)) numberLine = DocumentStrings.LocalizedStrings.tH();

                    // A number line starting with P(), ignoring case, has its first three
                    // characters replaced by Dc().
                    if (numberLine.StartsWith(DocumentStrings.LocalizedStrings.P(), StringComparison.OrdinalIgnoreCase)) 
                    {
                        numberLine = DocumentStrings.LocalizedStrings.Dc() + numberLine.Substring(3);
                    }

                    string subjectLine = (UserSettings.PrintFooterLeft() ?? DocumentStrings.LocalizedStrings.A()).Trim();
                    // A blank subject becomes th(); number and subject are joined with a() into
                    // one cell text, so the number cell gets two or more paragraphs.
                    if (string.IsNullOrEmpty(subjectLine)) subjectLine = DocumentStrings.LocalizedStrings.th();

                    numberText = numberLine + DocumentStrings.LocalizedStrings.a() + subjectLine;
                    placeText = (UserSettings.PrintFooterCenter() ?? DocumentStrings.LocalizedStrings.tc()).Trim();
                    // Place falls back to tc() when the setting is null and to aQa() when it is
                    // blank.
                    if (string.IsNullOrEmpty(placeText)) placeText = DocumentStrings.LocalizedStrings.aQa();
                }
                else
                {
                    parentAgency = DocumentStrings.LocalizedStrings.aQr();
                    ownAgency = DocumentStrings.LocalizedStrings.tg();
                    numberText = DocumentStrings.LocalizedStrings.aQP();
                    placeText = DocumentStrings.LocalizedStrings.tc();
                }

                // Parent and own texts are split on CR and LF, and whitespace-only lines are
                // dropped in the loops below, parent lines first.
                string[] parentLines = (!string.IsNullOrEmpty(parentAgency)) ? parentAgency.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                string[] ownLines = (!string.IsNullOrEmpty(ownAgency)) ? ownAgency.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];

                List<string> agencyLines = new List<string>();
                foreach (string line in parentLines) if (!string.IsNullOrEmpty(line.Trim())) agencyLines.Add(line.Trim());
                foreach (string line in ownLines) if (!string.IsNullOrEmpty(line.Trim())) agencyLines.Add(line.Trim());
                // dR() is always appended as the last agency line; it is one of the exact
                // separator texts ResetCellFormatting stops at, so re-running that formatter on
                // this cell restyles only the lines above it.
                agencyLines.Add(DocumentStrings.LocalizedStrings.dR());

                agencyCell.Range.Text = string.Join(DocumentStrings.LocalizedStrings.a(), agencyLines);
                agencyCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                // FontSizeTableCell is the base size for the whole cell; the loop below changes it
                // only for parent lines.
                agencyCell.Range.Font.Size = UserSettings.FontSizeTableCell();
                agencyCell.Range.Font.Italic = 0;

                int agencyParagraphCount = agencyCell.Range.Paragraphs.Count;
                for (int index = 1; index <= agencyParagraphCount; index++)
                {
                    Paragraph paragraph = agencyCell.Range.Paragraphs[index];
                    paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                    paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                    paragraph.Range.ParagraphFormat.LeftIndent = 0;
                    paragraph.Range.ParagraphFormat.RightIndent = 0;
                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0;

                    // The appended dR() line, always last, is never bold and keeps the base size.
                    if (index == agencyParagraphCount)
                    {
                        paragraph.Range.Font.Bold = 0;
                        ResetRangeBold(paragraph.Range);
                    }
                    else if (string.IsNullOrEmpty(parentAgency))
                    {
                        // With no parent agency every agency line is bold at FontSizeTableCell.
                        paragraph.Range.Font.Bold = 1;
                        paragraph.Range.Font.Size = UserSettings.FontSizeTableCell();
                    }
                    else if (index <= parentLines.Length)
                    {
                        // With a parent agency, its first parentLines.Length paragraphs are plain
                        // at FontSizeTableHeader and the own-agency lines after them bold at
                        // FontSizeTableCell. Example: one parent and two own lines give paragraph
                        // 1 plain, 2–3 bold and 4 (dR()) plain.
                        paragraph.Range.Font.Bold = 0;
                        paragraph.Range.Font.Size = UserSettings.FontSizeTableHeader();
                        ResetRangeBold(paragraph.Range);
                    }
                    else
                    {
                        paragraph.Range.Font.Bold = 1;
                        paragraph.Range.Font.Size = UserSettings.FontSizeTableCell();
                    }
                }

                Cell numberCell = table.Cell(2, 1);
                numberCell.TopPadding = 0;
                numberCell.BottomPadding = 0;
                numberCell.LeftPadding = 0;
                numberCell.RightPadding = 0;
                numberCell.Range.Text = numberText;
                numberCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                numberCell.Range.Font.Bold = 0;
                numberCell.Range.Font.Italic = 0;
                ResetRangeBold(numberCell.Range);

                int numberParagraphCount = numberCell.Range.Paragraphs.Count;
                for (int index = 1; index <= numberParagraphCount; index++)
                {
                    Paragraph paragraph = numberCell.Range.Paragraphs[index];
                    paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                    paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                    paragraph.Range.ParagraphFormat.LeftIndent = 0;
                    paragraph.Range.ParagraphFormat.RightIndent = 0;
                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0;

                    // The first number paragraph is upright at FontSizeSidebar; the subject lines
                    // after it are italic at FontSizeLabel.
                    if (index == 1)
                    {
                        paragraph.Range.Font.Size = UserSettings.FontSizeSidebar();
                        paragraph.Range.Font.Italic = 0;
                    }
                    else
                    {
                        paragraph.Range.Font.Size = UserSettings.FontSizeLabel();
                        paragraph.Range.Font.Italic = 1;
                    }
                }

                Cell mottoCell = table.Cell(1, 2);
                mottoCell.TopPadding = 0;
                mottoCell.BottomPadding = 0;
                mottoCell.LeftPadding = 0;
                mottoCell.RightPadding = 0;
                // cc() is the same text FormatCellHeadingAndBody looks for to take its
                // early-return path, so reformatting this table with it only resizes the motto.
                mottoCell.Range.Text = DocumentStrings.LocalizedStrings.cc();
                mottoCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                mottoCell.Range.Font.Size = UserSettings.FontSizeTable();
                mottoCell.Range.Font.Bold = 1;
                mottoCell.Range.Font.Italic = 0;
                mottoCell.Range.Font.Underline = WdUnderline.wdUnderlineNone;
                mottoCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                mottoCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                mottoCell.Range.ParagraphFormat.SpaceBefore = 0;
                // 6 points after the single motto paragraph leave room for the line drawn below
                // it.
                mottoCell.Range.ParagraphFormat.SpaceAfter = 6;

                try { document.Repaginate(); } catch { }

                try
                {
                    Paragraph mottoParagraph = (mottoCell.Range.Paragraphs.Count > 0) ? mottoCell.Range.Paragraphs[1] : null;

                    // The compact motto line starts at 205 and takes the measured paragraph width
                    // only when it lies strictly between 150 and 250.
                    float mottoLineWidth = 205f;
                    try
                    {
                        float lineLeft, lineTop, lineWidth;
                        if (mottoParagraph != null && DocumentChecker.TryGetParagraphMetrics(mottoParagraph, out lineLeft, out lineTop, out lineWidth) && lineWidth > 150f && lineWidth < 250f) mottoLineWidth = lineWidth;
                    }
                    catch { }

                    // The inner width comes from the cell's actual Width; a value of 0 or less
                    // falls back to the computed rightWidth. Example: a cell of 255.34 and a
                    // 205-point line give a left offset of 25.17.
                    float mottoInnerWidth = mottoCell.Width - mottoCell.LeftPadding - mottoCell.RightPadding;
                    if (mottoInnerWidth <= 0f) mottoInnerWidth = rightWidth;

                    float mottoLineLeft = (mottoInnerWidth - mottoLineWidth) / 2f;
                    if (mottoLineLeft < 0f) mottoLineLeft = 0f;

                    // MeasureCellHeight gets FontSizeTable + 5.5 and 0, since no motto paragraph
                    // sits above this one.
                    float mottoLineTop = WordDocumentFormatter.MeasureCellHeight(table, mottoCell, mottoParagraph, UserSettings.FontSizeTable() + 0.5f + 5f, 0f);
                    // The anchor falls back to the whole cell range when the motto paragraph is
                    // missing or has no characters.
                    object mottoAnchor = (mottoParagraph != null && mottoParagraph.Range.Characters.Count > 0) ? (object)mottoParagraph.Range.Characters[1] : mottoCell.Range;

                    WordDocumentFormatter.AddHorizontalLine(document, mottoAnchor, mottoLineWidth, 1.0f, mottoLineLeft, mottoLineTop);
                }
                catch { }

                Cell dateCell = table.Cell(2, 2);
                dateCell.TopPadding = 0;
                dateCell.BottomPadding = 0;
                dateCell.LeftPadding = 0;
                dateCell.RightPadding = 0;
                DateTime now = DateTime.Now;
                // Same place/day/month/year order as the full block, but italic at FontSizeLink
                // with underline removed.
                dateCell.Range.Text = string.Format(DocumentStrings.LocalizedStrings.aQe(), placeText, now.Day, now.Month, now.Year);
                dateCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                dateCell.Range.Font.Size = UserSettings.FontSizeLink();
                dateCell.Range.Font.Italic = 1;
                dateCell.Range.Font.Bold = 0;
                dateCell.Range.Font.Underline = WdUnderline.wdUnderlineNone;
                ResetRangeBold(dateCell.Range);
                dateCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                dateCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                dateCell.Range.ParagraphFormat.SpaceBefore = 0;
                dateCell.Range.ParagraphFormat.SpaceAfter = 0;

                try { table.Select(); } catch { }
                // Compact labels differ from the full block's except for kind 5, which shares
                // aQf(); kind 2 and unlisted kinds use aQS().
                string templateLabel = templateKind == 5 ? DocumentStrings.LocalizedStrings.aQf() : templateKind == 4 ? DocumentStrings.LocalizedStrings.aQs() : templateKind == 3 ? DocumentStrings.LocalizedStrings.aQT() : templateKind == 1 ? DocumentStrings.LocalizedStrings.aQt() : DocumentStrings.LocalizedStrings.aQS();
                application.StatusBar = string.Format(DocumentStrings.LocalizedStrings.aQU(), templateLabel, landscape ? DocumentStrings.LocalizedStrings.aQi() : DocumentStrings.LocalizedStrings.aQI());

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(DocumentStrings.LocalizedStrings.aQu() + ex.Message, DocumentStrings.LocalizedStrings.aQj(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Compact notice block: same split widths and move-out-of-table step as InsertNoticeBlock,
        /// recipients from aQV() sized with the Toolbar/Status settings, and the signer cell
        /// written by WriteLabelValueCell with label aQv() and the PrintTextFont name.
        /// FormatSplitColumnTable is not called here, so these sizes remain.
        /// </summary>
        private static bool InsertCompactNoticeBlock(Application application, Document document, Range range, bool landscape)
        {
            try
            {
                Section section = (range != null && range.Sections.Count > 0) ? range.Sections[1] : document.Sections[1];

                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                if (usableWidth < 300f)
                {
                    usableWidth = landscape ? 700.16f : 453.54f;
                }

                float leftWidth, rightWidth;

                if (landscape)
                {
                    leftWidth = (float)Math.Floor(usableWidth / 2.0f);
                    rightWidth = usableWidth - leftWidth;
                }
                else
                {
                    leftWidth = 226.55f;
                    rightWidth = usableWidth - leftWidth;
                    if (rightWidth < 227.05f) rightWidth = 227.05f;
                }

                // Same table check as the full notice block; on failure the original selection
                // range is used.
                if (range.get_Information(WdInformation.wdWithInTable) != null && (bool)range.get_Information(WdInformation.wdWithInTable))
                {
                    try
                    {
                        Table enclosingTable = range.Tables[1];
                        Range afterTable = enclosingTable.Range;
                        afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                        afterTable.InsertParagraphAfter();
                        afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                        range = afterTable;
                    }
                    catch { }
                }

                Table table = document.Tables.Add(range, 1, 2);
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;
                // Auto-fit is turned off through AllowAutoFit here rather than through
                // AutoFitBehavior as in the full notice block.
                table.AllowAutoFit = false;

                try
                {
                    table.Cell(1, 1).Width = leftWidth;
                    table.Cell(1, 2).Width = rightWidth;
                }
                catch { }

                Cell recipientsCell = table.Cell(1, 1);
                recipientsCell.LeftPadding = 0;
                recipientsCell.RightPadding = 0;
                recipientsCell.TopPadding = 0;
                recipientsCell.BottomPadding = 0;

                recipientsCell.Range.Text = DocumentStrings.LocalizedStrings.aQV();
                recipientsCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                recipientsCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                recipientsCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                recipientsCell.Range.ParagraphFormat.LineSpacing = 13.8f;

                // Title line FontSizeToolbar bold italic; later lines FontSizeStatus plain with
                // inherited bold cleared.
                int recipientsCount = recipientsCell.Range.Paragraphs.Count;
                if (recipientsCount >= 1)
                {
                    Paragraph recipientsTitle = recipientsCell.Range.Paragraphs[1];
                    recipientsTitle.Range.Font.Size = UserSettings.FontSizeToolbar();
                    recipientsTitle.Range.Font.Bold = 1;
                    recipientsTitle.Range.Font.Italic = 1;

                    for (int index = 2; index <= recipientsCount; index++)
                    {
                        Paragraph paragraph = recipientsCell.Range.Paragraphs[index];
                        paragraph.Range.Font.Size = UserSettings.FontSizeStatus();
                        paragraph.Range.Font.Bold = 0;
                        paragraph.Range.Font.Italic = 0;
                        ResetRangeBold(paragraph.Range);
                    }
                }

                Cell signerCell = table.Cell(1, 2);
                signerCell.LeftPadding = 0;
                signerCell.RightPadding = 0;
                signerCell.TopPadding = 0;
                signerCell.BottomPadding = 0;
                // The name comes from PrintTextFont, with tF() when empty or equal to tE();
                // WriteLabelValueCell repeats that check on its own.
                string signerName = !string.IsNullOrEmpty(UserSettings.PrintTextFont()) ? UserSettings.PrintTextFont() : DocumentStrings.LocalizedStrings.tF();
                if (signerName == DocumentStrings.LocalizedStrings.tE()) signerName = DocumentStrings.LocalizedStrings.tF();

                WriteLabelValueCell(signerCell, DocumentStrings.LocalizedStrings.aQv(), signerName);
                try { table.Select(); } catch { }
                application.StatusBar = string.Format(DocumentStrings.LocalizedStrings.aQW(), landscape ? DocumentStrings.LocalizedStrings.aQM() : DocumentStrings.LocalizedStrings.aQl());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(DocumentStrings.LocalizedStrings.aQw() + ex.Message, DocumentStrings.LocalizedStrings.aQj(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Compact summary block: recipients from PrintReplacePattern passed through a regex
        /// substitution, a signer title from PrintFooterRight, the name from PrintTextFont, the
        /// signer cell written by WriteLabelValueCell, and then FormatSplitColumnTable over the
        /// whole table, whose sizes replace most set here.
        /// </summary>
        private static bool InsertCompactSummaryBlock(Application application, Document document, Range range, bool landscape)
        {
            try
            {
                Section section = (range != null && range.Sections.Count > 0) ? range.Sections[1] : document.Sections[1];

                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                if (usableWidth < 300f)
                {
                    usableWidth = landscape ? 700.16f : 453.54f;
                }

                float leftWidth, rightWidth;

                // Split-width rule shared with every notice and summary variant: landscape halves,
                // portrait 226.55 left and at least 227.05 right.
                if (landscape)
                {
                    leftWidth = (float)Math.Floor(usableWidth / 2.0f);
                    rightWidth = usableWidth - leftWidth;
                }
                else
                {
                    leftWidth = 226.55f;
                    rightWidth = usableWidth - leftWidth;
                    if (rightWidth < 227.05f) rightWidth = 227.05f;
                }

                if (range.get_Information(WdInformation.wdWithInTable) != null && (bool)range.get_Information(WdInformation.wdWithInTable))
                {
                    try
                    {
                        Table enclosingTable = range.Tables[1];
                        Range afterTable = enclosingTable.Range;
                        afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                        afterTable.InsertParagraphAfter();
                        afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                        range = afterTable;
                    }
                    catch { }
                }

                Table table = document.Tables.Add(range, 1, 2);
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;
                table.AllowAutoFit = false;

                try
                {
                    table.Cell(1, 1).Width = leftWidth;
                    table.Cell(1, 2).Width = rightWidth;
                }
                catch { }

                Cell recipientsCell = table.Cell(1, 1);
                recipientsCell.LeftPadding = 0;
                recipientsCell.RightPadding = 0;
                recipientsCell.TopPadding = 0;
                recipientsCell.BottomPadding = 0;

                // A blank setting gives the default aQV(); otherwise every match of the hc()
                // pattern is replaced by hD() using Regex with default options.
                string recipientsText = (UserSettings.PrintReplacePattern() ?? DocumentStrings.LocalizedStrings.A()).Trim();
                if (string.IsNullOrEmpty(recipientsText))
                {
                    recipientsText = DocumentStrings.LocalizedStrings.aQV();
                }
                else
                {
                    recipientsText = System.Text.RegularExpressions.Regex.Replace(recipientsText, DocumentStrings.LocalizedStrings.hc(), DocumentStrings.LocalizedStrings.hD());
                }

                recipientsCell.Range.Text = recipientsText;
                recipientsCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                recipientsCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                recipientsCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                recipientsCell.Range.ParagraphFormat.LineSpacing = 13.8f;

                int recipientsCount = recipientsCell.Range.Paragraphs.Count;
                if (recipientsCount >= 1)
                {
                    Paragraph recipientsTitle = recipientsCell.Range.Paragraphs[1];
                    recipientsTitle.Range.Font.Size = UserSettings.FontSizeToolbar();
                    recipientsTitle.Range.Font.Bold = 1;
                    recipientsTitle.Range.Font.Italic = 1;

                    for (int index = 2; index <= recipientsCount; index++)
                    {
                        Paragraph paragraph = recipientsCell.Range.Paragraphs[index];
                        paragraph.Range.Font.Size = UserSettings.FontSizeStatus();
                        paragraph.Range.Font.Bold = 0;
                        paragraph.Range.Font.Italic = 0;
                        ResetRangeBold(paragraph.Range);
                    }
                }

                Cell signerCell = table.Cell(1, 2);
                signerCell.LeftPadding = 0;
                signerCell.RightPadding = 0;
                signerCell.TopPadding = 0;
                signerCell.BottomPadding = 0;

                // A null setting gives aQv(); a blank title or one equal to BI() is also replaced
                // by aQv(), and tC() and bH() are then turned into a().
                string signerTitle = (UserSettings.PrintFooterRight() ?? DocumentStrings.LocalizedStrings.aQv()).Trim();
                if (string.IsNullOrEmpty(signerTitle) || signerTitle == DocumentStrings.LocalizedStrings.BI())
                {
                    signerTitle = DocumentStrings.LocalizedStrings.aQv();
                }

                signerTitle = signerTitle.Replace(DocumentStrings.LocalizedStrings.tC(), DocumentStrings.LocalizedStrings.a()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.a());

                // A null, blank or tE() name becomes tF(), as in the other signer paths.
                string signerName = (UserSettings.PrintTextFont() ?? DocumentStrings.LocalizedStrings.tF()).Trim();
                if (signerName == DocumentStrings.LocalizedStrings.tE() || string.IsNullOrEmpty(signerName))
                {
                    signerName = DocumentStrings.LocalizedStrings.tF();
                }

                // The label and value are written and styled first; FormatSplitColumnTable then
                // resizes them with its own rules.
                WriteLabelValueCell(signerCell, signerTitle, signerName);

                try
                {
                    FormatSplitColumnTable(table, landscape);
                }
                catch { }

                try { table.Select(); } catch { }
                application.StatusBar = string.Format(DocumentStrings.LocalizedStrings.aQX(), landscape ? DocumentStrings.LocalizedStrings.aQM() : DocumentStrings.LocalizedStrings.aQl());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(DocumentStrings.LocalizedStrings.aQx() + ex.Message, DocumentStrings.LocalizedStrings.aQj(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes label + aQY() + value into a cell and styles it as a signer block. Label
        /// paragraphs are bolded by role detection, the last paragraph after them (the value) is
        /// bold at FontSizeTooltip, and any paragraph in between is plain at 13 points. A null cell
        /// is ignored; null or blank label and value fall back to aQv() and tF().
        /// </summary>
        public static void WriteLabelValueCell(Cell cell, string label, string value)
        {
            if (cell == null) return;

            // A null label becomes A(); tC() and bH() are turned into a() before trimming, so
            // label lines can be split on '\r' below.
            string labelText = (label ?? DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.tC(), DocumentStrings.LocalizedStrings.a()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.a()).Trim();
            if (string.IsNullOrEmpty(labelText))
            {
                labelText = DocumentStrings.LocalizedStrings.aQv();
            }

            string valueText = (value ?? DocumentStrings.LocalizedStrings.A()).Trim();
            // A value equal to tE() is treated like a blank one and replaced by tF().
            if (string.IsNullOrEmpty(valueText) || valueText == DocumentStrings.LocalizedStrings.tE())
            {
                valueText = DocumentStrings.LocalizedStrings.tF();
            }

            // The cell text is replaced as a whole, so earlier content is lost and the paragraph
            // count below reflects only the new text.
            cell.Range.Text = labelText + DocumentStrings.LocalizedStrings.aQY() + valueText;
            cell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
            cell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
            cell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
            cell.Range.ParagraphFormat.LineSpacing = 13.8f;

            // The label is split on '\r' with empty pieces removed, and cell paragraph i (for i up
            // to that count) is styled against labelLines[i − 1]; this relies on the label lines
            // becoming the cell's first paragraphs one to one.
            string[] labelLines = labelText.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
            int labelLineCount = labelLines.Length;

            // hasRoleLine is true when any upper-cased, trimmed label line starts with one of nine
            // strings (cL() … hS()) or contains one of three (hs(), hT(), ht()); it switches the
            // styling rule for every label line.
            bool hasRoleLine = false;
            foreach (string line in labelLines)
            {
                string upperLine = line.ToUpper().Trim();
                if (upperLine.StartsWith(DocumentStrings.LocalizedStrings.cL()) || upperLine.StartsWith(DocumentStrings.LocalizedStrings.cl()) || upperLine.StartsWith(DocumentStrings.LocalizedStrings.cM()) || 
                    upperLine.StartsWith(DocumentStrings.LocalizedStrings.fC()) || upperLine.StartsWith(DocumentStrings.LocalizedStrings.fB()) || upperLine.StartsWith(DocumentStrings.LocalizedStrings.fb()) ||
                    upperLine.StartsWith(DocumentStrings.LocalizedStrings.hR()) || upperLine.StartsWith(DocumentStrings.LocalizedStrings.hr()) || upperLine.StartsWith(DocumentStrings.LocalizedStrings.hS()) ||
                    upperLine.Contains(DocumentStrings.LocalizedStrings.hs()) || upperLine.Contains(DocumentStrings.LocalizedStrings.hT()) || upperLine.Contains(DocumentStrings.LocalizedStrings.ht()))
                {
                    hasRoleLine = true;
                    break;
                }
            }

            int paragraphCount = cell.Range.Paragraphs.Count;
            for (int index = 1; index <= paragraphCount; index++)
            {
                try
                {
                    Paragraph paragraph = cell.Range.Paragraphs[index];
                    if (index <= labelLineCount)
                    {
                        string lineText = labelLines[index - 1].Trim();
                        string upperText = lineText.ToUpper();

                        // The same twelve tests are repeated for this one line to decide whether
                        // it is itself a role line.
                        bool isRoleLine = upperText.StartsWith(DocumentStrings.LocalizedStrings.cL()) || upperText.StartsWith(DocumentStrings.LocalizedStrings.cl()) || upperText.StartsWith(DocumentStrings.LocalizedStrings.cM()) || 
                                  upperText.StartsWith(DocumentStrings.LocalizedStrings.fC()) || upperText.StartsWith(DocumentStrings.LocalizedStrings.fB()) || upperText.StartsWith(DocumentStrings.LocalizedStrings.fb()) ||
                                  upperText.StartsWith(DocumentStrings.LocalizedStrings.hR()) || upperText.StartsWith(DocumentStrings.LocalizedStrings.hr()) || upperText.StartsWith(DocumentStrings.LocalizedStrings.hS()) ||
                                  upperText.Contains(DocumentStrings.LocalizedStrings.hs()) || upperText.Contains(DocumentStrings.LocalizedStrings.hT()) || upperText.Contains(DocumentStrings.LocalizedStrings.ht());

                        // isPlainLine is an exact, case-insensitive match with IK(); it matters
                        // only when no label line is a role line.
                        bool isPlainLine = lineText.Equals(DocumentStrings.LocalizedStrings.IK(), StringComparison.OrdinalIgnoreCase);

                        // Every label line gets FontSizeDialog and no italic before bold is
                        // decided.
                        paragraph.Range.Font.Size = UserSettings.FontSizeDialog();
                        paragraph.Range.Font.Italic = 0;

                        // With role lines present, only those lines are bold and all other label
                        // lines are plain. Without any, every label line is bold except one equal
                        // to IK(). Example: lines [X, Y] where only Y matches give X plain and Y
                        // bold; with no match both are bold.
                        if (hasRoleLine)
                        {
                            if (isRoleLine)
                            {
                                paragraph.Range.Font.Bold = 1;
                                try
                                {
                                    // These per-word loops have no per-word catch, so one failing
                                    // word ends the pass for that paragraph while the
                                    // paragraph-level bold already set remains.
                                    foreach (Range word in paragraph.Range.Words)
                                    {
                                        word.Font.Bold = 1;
                                        word.Font.Italic = 0;
                                    }
                                }
                                catch { }
                            }
                            else
                            {
                                paragraph.Range.Font.Bold = 0;
                                ResetRangeBold(paragraph.Range);
                            }
                        }
                        else
                        {
                            if (isPlainLine)
                            {
                                paragraph.Range.Font.Bold = 0;
                                ResetRangeBold(paragraph.Range);
                            }
                            else
                            {
                                paragraph.Range.Font.Bold = 1;
                                try
                                {
                                    foreach (Range word in paragraph.Range.Words)
                                    {
                                        word.Font.Bold = 1;
                                        word.Font.Italic = 0;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {
                        // Past the label lines, the cell's last paragraph is the value line: bold,
                        // upright, FontSizeTooltip.
                        if (index == paragraphCount)
                        {
                            paragraph.Range.Font.Size = UserSettings.FontSizeTooltip();
                            paragraph.Range.Font.Bold = 1;
                            paragraph.Range.Font.Italic = 0;

                            try
                            {
                                foreach (Range word in paragraph.Range.Words)
                                {
                                    word.Font.Bold = 1;
                                    word.Font.Italic = 0;
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // Any paragraph between the label lines and the value, such as extra
                            // lines produced by aQY(), is plain and upright at 13 points.
                            paragraph.Range.Font.Bold = 0;
                            paragraph.Range.Font.Italic = 0;
                            paragraph.Range.Font.Size = 13f;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Shorthand that always inserts the default title block, kind 2.
        /// </summary>
        public static bool InsertTitleBlockShortcut(Application application, bool? forceLandscape = null)
        {
            return InsertTitleBlockDefault(application, forceLandscape);
        }

        /// <summary>
        /// Shorthand for InsertNoticeBlock with the same orientation override.
        /// </summary>
        public static bool InsertNoticeBlockShortcut(Application application, bool? forceLandscape = null)
        {
            return InsertNoticeBlock(application, forceLandscape);
        }

        /// <summary>
        /// Picks one record from the list returned by i.a().A() and inserts a header from it
        /// through InsertLabeledHeader. A non-empty templateName is matched exactly first; when it
        /// is absent or not found, templateIndex is used if in range. No match, no open document or
        /// any exception returns false without a message.
        /// </summary>
        public static bool ApplyReportTemplate(Application application, int templateIndex, string templateName = null)
        {
            if (application == null || application.Documents.Count == 0) return false;

            try
            {
                List<G> templates = i.a().A();
                G selected = null;

                if (!string.IsNullOrEmpty(templateName))
                {
                    // List.Find returns the first record whose A() equals the name exactly, case
                    // included; later duplicates are never reached.
                    selected = templates.Find(item => item.A() == templateName);
                }

                if (selected == null && templateIndex >= 0 && templateIndex < templates.Count)
                {
                    selected = templates[templateIndex];
                }

                if (selected == null) return false;

                // The record's values are passed in the order of InsertLabeledHeader's parameters:
                // four strings, then four font sizes.
                return InsertLabeledHeader(application, selected.B(), selected.C(), selected.E(), selected.D(), selected.b(), selected.c(), selected.e(), selected.d());
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Same lookup rules as ApplyReportTemplate over the list from i.a().a(), passing the
        /// record's values in parameter order to InsertLabeledHeaderLarge instead.
        /// </summary>
        public static bool ApplySecondaryTemplate(Application application, int templateIndex, string templateName = null)
        {
            if (application == null || application.Documents.Count == 0) return false;

            try
            {
                List<g> templates = i.a().a();
                g selected = null;

                if (!string.IsNullOrEmpty(templateName))
                {
                    selected = templates.Find(item => item.A() == templateName);
                }

                if (selected == null && templateIndex >= 0 && templateIndex < templates.Count)
                {
                    selected = templates[templateIndex];
                }

                if (selected == null) return false;

                return InsertLabeledHeaderLarge(application, selected.B(), selected.C(), selected.E(), selected.D(), selected.b(), selected.c(), selected.e(), selected.d());
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Inserts a 2×2 header from explicit texts and sizes: agency block, bracketed number,
        /// motto with a bold title and subtitle, and place/date, then restyles the motto through
        /// FormatCellHeadingAndBody and runs WordDocumentFormatter.FinalizeHeaderTable. Font sizes
        /// of 0 or less are replaced by the defaults. Any failure returns false silently and may
        /// leave a partial table.
        /// </summary>
        public static bool InsertLabeledHeader(Application application, string parentAgency, string agency, string numberText, string placeText, float parentFontSize = 12f, float agencyFontSize = 12f, float numberFontSize = 13f, float dateFontSize = 13f)
        {
            // The guard checks only that some document is open; ActiveDocument is then used as the
            // target.
            if (application == null || application.Documents.Count == 0) return false;

            Document document = application.ActiveDocument;
            try
            {
                if (parentFontSize <= 0f) parentFontSize = 12f;
                if (agencyFontSize <= 0f) agencyFontSize = 12f;
                if (numberFontSize <= 0f) numberFontSize = 13f;
                if (dateFontSize <= 0f) dateFontSize = 13f;

                Range range = application.Selection.Range;
                // Orientation is read from the selection before AdjustInsertionRange may move the
                // range.
                bool landscape = IsLandscape(application, document, range, null);
                AdjustInsertionRange(application, document, ref range);

                Section section = (range != null && range.Sections.Count > 0) ? range.Sections[1] : document.Sections[1];
                // Unlike the title block there is no 300-point floor here. Portrait: right =
                // usable − 198.2, at least 255.15, and left takes the remainder, so it shrinks
                // when the minimum applies (usable 440 gives 255.15 and 184.85). Landscape: right
                // 388.34705, left = usable − right with no minimum (700.16 gives 311.81).
                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                float minimumRightWidth = 255.15f;
                float rightWidth = landscape ? 388.34705f : (usableWidth - 198.2f);
                if (rightWidth < minimumRightWidth && !landscape) rightWidth = minimumRightWidth;
                float leftWidth = usableWidth - rightWidth;

                Table table = document.Tables.Add(range, 2, 2);
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;
                table.AllowAutoFit = false;

                try
                {
                    table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                    table.PreferredWidth = leftWidth + rightWidth;
                }
                catch { }

                // All four cell widths share one try, so a failure on one leaves the rest of the
                // widths unset.
                try
                {
                    table.Cell(1, 1).Width = leftWidth;
                    table.Cell(1, 2).Width = rightWidth;
                    table.Cell(2, 1).Width = leftWidth;
                    table.Cell(2, 2).Width = rightWidth;
                }
                catch { }

                Cell agencyCell = table.Cell(1, 1);
                agencyCell.LeftPadding = 0;
                agencyCell.RightPadding = 0;
                agencyCell.TopPadding = 0;
                agencyCell.BottomPadding = 0;

                string agencyText = DocumentStrings.LocalizedStrings.A();
                // With no parent, the agency alone is upper-cased and trimmed.
                if (string.IsNullOrEmpty(parentAgency))
                {
                    agencyText = (agency ?? DocumentStrings.LocalizedStrings.A()).ToUpper().Trim();
                }
                else
                {
                    string parentText = parentAgency.ToUpper().Trim();
                    // An upper-cased parent equal to fg() or aQy() is replaced by aQZ(), and one
                    // equal to fP() or aQz() by aQc(); any other parent is kept as written.
                    if (parentText == DocumentStrings.LocalizedStrings.fg() || parentText == DocumentStrings.LocalizedStrings.aQy())
                        parentText = DocumentStrings.LocalizedStrings.aQZ();
                    else if (parentText == DocumentStrings.LocalizedStrings.fP() || parentText == DocumentStrings.LocalizedStrings.aQz())
                        parentText = DocumentStrings.LocalizedStrings.aQc();

                    // Parent and agency are joined with a(), so the agency ends up as the cell's
                    // last paragraph or paragraphs.
                    agencyText = parentText + DocumentStrings.LocalizedStrings.a() + (agency ?? DocumentStrings.LocalizedStrings.A()).ToUpper().Trim();
                }

                agencyCell.Range.Text = agencyText;
                agencyCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                agencyCell.Range.Font.Size = agencyFontSize;
                agencyCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                agencyCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                agencyCell.Range.ParagraphFormat.SpaceBefore = 0;
                agencyCell.Range.ParagraphFormat.SpaceAfter = 0;
                agencyCell.Range.ParagraphFormat.LeftIndent = 0;
                agencyCell.Range.ParagraphFormat.RightIndent = 0;
                agencyCell.Range.ParagraphFormat.FirstLineIndent = 0;

                int agencyParagraphCount = agencyCell.Range.Paragraphs.Count;
                for (int index = 1; index <= agencyParagraphCount; index++)
                {
                    Paragraph paragraph = agencyCell.Range.Paragraphs[index];
                    string text = paragraph.Range.Text != null ? paragraph.Range.Text.Trim() : DocumentStrings.LocalizedStrings.A();
                    if (!string.IsNullOrEmpty(text))
                    {
                        // The agency line is the last paragraph, or the second-to-last when the
                        // last is whitespace only; it is bold at agencyFontSize with 6 points
                        // after, and earlier non-blank paragraphs are plain at parentFontSize.
                        // Blank paragraphs are skipped.
                        bool isAgencyLine = (index == agencyParagraphCount || (index == agencyParagraphCount - 1 && string.IsNullOrWhiteSpace(agencyCell.Range.Paragraphs[agencyParagraphCount].Range.Text)));
                        paragraph.Range.Font.Bold = isAgencyLine ? 1 : 0;
                        paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                        paragraph.Range.Font.Size = isAgencyLine ? agencyFontSize : parentFontSize;
                        paragraph.Range.ParagraphFormat.SpaceAfter = isAgencyLine ? 6 : 0;
                        paragraph.Range.ParagraphFormat.LeftIndent = 0;
                        paragraph.Range.ParagraphFormat.RightIndent = 0;
                        paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                    }
                }

                Cell numberCell = table.Cell(2, 1);
                numberCell.LeftPadding = 0;
                numberCell.RightPadding = 0;
                numberCell.TopPadding = 0;
                numberCell.BottomPadding = 0;
                // The number is wrapped between aqA() and aqa(), with gP() standing in when
                // numberText is null or empty.
                numberCell.Range.Text = DocumentStrings.LocalizedStrings.aqA() + (string.IsNullOrEmpty(numberText) ? DocumentStrings.LocalizedStrings.gP() : numberText) + DocumentStrings.LocalizedStrings.aqa();
                numberCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                numberCell.Range.Font.Bold = 0;
                numberCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                numberCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                numberCell.Range.ParagraphFormat.SpaceBefore = 0;
                numberCell.Range.ParagraphFormat.SpaceAfter = 0;
                numberCell.Range.ParagraphFormat.LeftIndent = 0;
                numberCell.Range.ParagraphFormat.RightIndent = 0;
                numberCell.Range.ParagraphFormat.FirstLineIndent = 0;

                int position = 0;
                foreach (Paragraph paragraph in numberCell.Range.Paragraphs)
                {
                    position++;
                    paragraph.Range.Font.Bold = 0;
                    paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                    // The first number paragraph uses numberFontSize and any later ones
                    // FontSizeHeading5, all plain.
                    paragraph.Range.Font.Size = (position == 1) ? numberFontSize : UserSettings.FontSizeHeading5();
                    paragraph.Range.ParagraphFormat.LeftIndent = 0;
                    paragraph.Range.ParagraphFormat.RightIndent = 0;
                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                }

                Cell mottoCell = table.Cell(1, 2);
                mottoCell.LeftPadding = 0;
                mottoCell.RightPadding = 0;
                mottoCell.TopPadding = 0;
                mottoCell.BottomPadding = 0;
                mottoCell.Range.Text = DocumentStrings.LocalizedStrings.apy();
                mottoCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                mottoCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                mottoCell.Range.ParagraphFormat.SpaceBefore = 0;
                mottoCell.Range.ParagraphFormat.SpaceAfter = 0;
                mottoCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                mottoCell.Range.ParagraphFormat.LeftIndent = 0;
                mottoCell.Range.ParagraphFormat.RightIndent = 0;
                mottoCell.Range.ParagraphFormat.FirstLineIndent = 0;

                // As in InsertTitleBlock, apy() must yield at least two paragraphs for
                // Paragraphs[2] below; otherwise the method returns false with the table partly
                // built.
                Paragraph mottoTitle = mottoCell.Range.Paragraphs[1];
                mottoTitle.Range.Font.Size = 12;
                mottoTitle.Range.Font.Bold = 1;
                mottoTitle.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                mottoTitle.Range.ParagraphFormat.SpaceBefore = 0;
                mottoTitle.Range.ParagraphFormat.SpaceAfter = 0;
                mottoTitle.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                mottoTitle.Range.ParagraphFormat.LeftIndent = 0;
                mottoTitle.Range.ParagraphFormat.RightIndent = 0;
                mottoTitle.Range.ParagraphFormat.FirstLineIndent = 0;

                Paragraph mottoSubtitle = mottoCell.Range.Paragraphs[2];
                mottoSubtitle.Range.Font.Size = 13;
                mottoSubtitle.Range.Font.Bold = 1;
                mottoSubtitle.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                mottoSubtitle.Range.ParagraphFormat.SpaceBefore = 0;
                mottoSubtitle.Range.ParagraphFormat.SpaceAfter = 6;
                mottoSubtitle.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                mottoSubtitle.Range.ParagraphFormat.LeftIndent = 0;
                mottoSubtitle.Range.ParagraphFormat.RightIndent = 0;
                mottoSubtitle.Range.ParagraphFormat.FirstLineIndent = 0;

                Cell dateCell = table.Cell(2, 2);
                dateCell.LeftPadding = 0;
                dateCell.RightPadding = 0;
                dateCell.TopPadding = 0;
                dateCell.BottomPadding = 0;

                System.DateTime now = System.DateTime.Now;
                string place = string.IsNullOrEmpty(placeText) ? DocumentStrings.LocalizedStrings.gP() : placeText;

                // Same format call as the title block: aQe() with place (gP() when empty), day,
                // month, year.
                dateCell.Range.Text = string.Format(DocumentStrings.LocalizedStrings.aQe(), place, now.Day, now.Month, now.Year);
                dateCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                dateCell.Range.Font.Size = dateFontSize;
                dateCell.Range.Font.Italic = 1;
                dateCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                dateCell.Range.ParagraphFormat.SpaceBefore = 0;
                dateCell.Range.ParagraphFormat.SpaceAfter = 0;
                dateCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                dateCell.Range.ParagraphFormat.LeftIndent = 0;
                dateCell.Range.ParagraphFormat.RightIndent = 0;
                dateCell.Range.ParagraphFormat.FirstLineIndent = 0;

                // FormatCellHeadingAndBody runs after the direct styling, so for every paragraph
                // it restyles, its rules, including a possible whole-cell overwrite with apy(),
                // are what remain.
                try { FormatCellHeadingAndBody(mottoCell, landscape); } catch { }

                // WordDocumentFormatter.FinalizeHeaderTable runs once, after all four cells are filled and styled.
                try { WordDocumentFormatter.FinalizeHeaderTable(document, table); } catch { }

                try { table.Select(); } catch { }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Larger-type variant of InsertLabeledHeader with the same layout and width rule. The
        /// agency cell text ends with aqB() and is styled by fixed paragraph positions, the motto
        /// cell holds cc() at 15 points bold, and the number is normalised before prefixing.
        /// Failures return false silently.
        /// </summary>
        public static bool InsertLabeledHeaderLarge(Application application, string parentAgency, string agency, string numberText, string placeText, float parentFontSize = 14f, float agencyFontSize = 14f, float numberFontSize = 13f, float dateFontSize = 13f)
        {
            if (application == null || application.Documents.Count == 0) return false;

            Document document = application.ActiveDocument;
            try
            {
                // Defaults are 14 points for parent and agency instead of 12; number and date keep
                // 13.
                if (parentFontSize <= 0f) parentFontSize = 14f;
                if (agencyFontSize <= 0f) agencyFontSize = 14f;
                if (numberFontSize <= 0f) numberFontSize = 13f;
                if (dateFontSize <= 0f) dateFontSize = 13f;

                Range range = application.Selection.Range;
                bool landscape = IsLandscape(application, document, range, null);
                AdjustInsertionRange(application, document, ref range);

                Section section = (range != null && range.Sections.Count > 0) ? range.Sections[1] : document.Sections[1];
                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                float minimumRightWidth = 255.15f;
                // Same width rule as InsertLabeledHeader, with no 300-point floor and no minimum
                // on the left column.
                float rightWidth = landscape ? 388.34705f : (usableWidth - 198.2f);
                if (rightWidth < minimumRightWidth && !landscape) rightWidth = minimumRightWidth;
                float leftWidth = usableWidth - rightWidth;

                Table table = document.Tables.Add(range, 2, 2);
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;
                table.AllowAutoFit = false;

                try
                {
                    table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                    table.PreferredWidth = leftWidth + rightWidth;
                }
                catch { }

                try
                {
                    table.Cell(1, 1).Width = leftWidth;
                    table.Cell(1, 2).Width = rightWidth;
                    table.Cell(2, 1).Width = leftWidth;
                    table.Cell(2, 2).Width = rightWidth;
                }
                catch { }

                Cell agencyCell = table.Cell(1, 1);
                agencyCell.LeftPadding = 0;
                agencyCell.RightPadding = 0;
                agencyCell.TopPadding = 0;
                agencyCell.BottomPadding = 0;

                if (string.IsNullOrEmpty(parentAgency))
                {
                    // Without a parent, paragraph 1 is the upper-cased agency, bold at
                    // agencyFontSize, and paragraph 2 comes from aqB() and is plain; aqB() must
                    // therefore add at least one paragraph or Paragraphs[2] throws.
                    agencyCell.Range.Text = (agency ?? DocumentStrings.LocalizedStrings.A()).ToUpper() + DocumentStrings.LocalizedStrings.aqB();
                    agencyCell.Range.Paragraphs[1].Range.Font.Bold = 1;
                    agencyCell.Range.Paragraphs[1].Range.Font.Size = agencyFontSize;
                    agencyCell.Range.Paragraphs[2].Range.Font.Bold = 0;
                    ResetRangeBold(agencyCell.Range.Paragraphs[2].Range);
                }
                else
                {
                    // With a parent, paragraph 1 is the parent (plain, parentFontSize), 2 the
                    // agency (bold, agencyFontSize) and 3 from aqB() (plain); unlike
                    // InsertLabeledHeader, the parent is not trimmed or mapped to another name.
                    agencyCell.Range.Text = parentAgency.ToUpper() + DocumentStrings.LocalizedStrings.a() + (agency ?? DocumentStrings.LocalizedStrings.A()).ToUpper() + DocumentStrings.LocalizedStrings.aqB();
                    agencyCell.Range.Paragraphs[1].Range.Font.Bold = 0;
                    agencyCell.Range.Paragraphs[1].Range.Font.Size = parentFontSize;
                    ResetRangeBold(agencyCell.Range.Paragraphs[1].Range);
                    agencyCell.Range.Paragraphs[2].Range.Font.Bold = 1;
                    agencyCell.Range.Paragraphs[2].Range.Font.Size = agencyFontSize;
                    agencyCell.Range.Paragraphs[3].Range.Font.Bold = 0;
                    ResetRangeBold(agencyCell.Range.Paragraphs[3].Range);
                }
                // Font name and paragraph layout are applied to the whole cell after the
                // per-paragraph styling and do not change bold or size.
                agencyCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                agencyCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                agencyCell.Range.ParagraphFormat.SpaceBefore = 0;
                agencyCell.Range.ParagraphFormat.SpaceAfter = 0;
                agencyCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                agencyCell.Range.ParagraphFormat.LeftIndent = 0;
                agencyCell.Range.ParagraphFormat.RightIndent = 0;
                agencyCell.Range.ParagraphFormat.FirstLineIndent = 0;

                Cell numberCell = table.Cell(2, 1);
                numberCell.LeftPadding = 0;
                numberCell.RightPadding = 0;
                numberCell.TopPadding = 0;
                numberCell.BottomPadding = 0;
                string number = (numberText ?? DocumentStrings.LocalizedStrings.A()).Trim();
                // A number starting with P(), ignoring case, loses its first three characters;
                // otherwise one starting with Dc() loses its first two; either way it is trimmed
                // again.
                if (number.StartsWith(DocumentStrings.LocalizedStrings.P(), StringComparison.OrdinalIgnoreCase)) number = number.Substring(3).Trim();
                else if (number.StartsWith(DocumentStrings.LocalizedStrings.Dc(), StringComparison.OrdinalIgnoreCase)) number = number.Substring(2).Trim();

                // After that, a number starting with fD() has all leading '-' characters removed,
                // and an empty result becomes aqb().
                if (number.StartsWith(DocumentStrings.LocalizedStrings.fD())) number = number.TrimStart('-');

                if (string.IsNullOrEmpty(number)) number = DocumentStrings.LocalizedStrings.aqb();

                // aqC() is prefixed to the cleaned number, and the whole cell is set to
                // numberFontSize, plain and centred.
                numberCell.Range.Text = DocumentStrings.LocalizedStrings.aqC() + number;
                numberCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                numberCell.Range.Font.Size = numberFontSize;
                numberCell.Range.Font.Bold = 0;
                ResetRangeBold(numberCell.Range);
                numberCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                numberCell.Range.ParagraphFormat.SpaceBefore = 0;
                numberCell.Range.ParagraphFormat.SpaceAfter = 0;
                numberCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                numberCell.Range.ParagraphFormat.LeftIndent = 0;
                numberCell.Range.ParagraphFormat.RightIndent = 0;
                numberCell.Range.ParagraphFormat.FirstLineIndent = 0;

                Cell mottoCell = table.Cell(1, 2);
                mottoCell.LeftPadding = 0;
                mottoCell.RightPadding = 0;
                mottoCell.TopPadding = 0;
                mottoCell.BottomPadding = 0;
                // The motto is the single text cc() at 15 points bold, the same text the compact
                // title block uses.
                mottoCell.Range.Text = DocumentStrings.LocalizedStrings.cc();
                mottoCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                mottoCell.Range.Font.Size = 15;
                mottoCell.Range.Font.Bold = 1;
                mottoCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                mottoCell.Range.ParagraphFormat.SpaceBefore = 0;
                mottoCell.Range.ParagraphFormat.SpaceAfter = 6;
                mottoCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                mottoCell.Range.ParagraphFormat.LeftIndent = 0;
                mottoCell.Range.ParagraphFormat.RightIndent = 0;
                mottoCell.Range.ParagraphFormat.FirstLineIndent = 0;

                Cell dateCell = table.Cell(2, 2);
                dateCell.LeftPadding = 0;
                dateCell.RightPadding = 0;
                dateCell.TopPadding = 0;
                dateCell.BottomPadding = 0;

                System.DateTime now = System.DateTime.Now;
                string place = string.IsNullOrEmpty(placeText) ? DocumentStrings.LocalizedStrings.gP() : placeText;

                // Same place/day/month/year formatting as the other title blocks, using gP() when
                // placeText is null or empty.
                dateCell.Range.Text = string.Format(DocumentStrings.LocalizedStrings.aQe(), place, now.Day, now.Month, now.Year);
                dateCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                dateCell.Range.Font.Size = dateFontSize;
                dateCell.Range.Font.Italic = 1;
                dateCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                dateCell.Range.ParagraphFormat.SpaceBefore = 0;
                dateCell.Range.ParagraphFormat.SpaceAfter = 0;
                dateCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                dateCell.Range.ParagraphFormat.LeftIndent = 0;
                dateCell.Range.ParagraphFormat.RightIndent = 0;
                dateCell.Range.ParagraphFormat.FirstLineIndent = 0;

                try { WordDocumentFormatter.FinalizeHeaderTable(document, table); } catch { }

                try { table.Select(); } catch { }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Writes a centred bold title line, and an optional bold italic subtitle line after it, at
        /// the selection; when the selection is inside a table, the text goes into a new paragraph
        /// after that table. A null title throws and the method returns false.
        /// </summary>
        public static bool InsertTitleLine(Application application, string title, string subtitle)
        {
            if (application == null || application.Documents.Count == 0) return false;

            try
            {
                Document document = application.ActiveDocument;
                Selection selection = application.Selection;
                Range range = selection.Range;

                // Collapse to the table end, insert a paragraph and collapse again, so the title
                // lands after the table rather than in a cell.
                if (range.get_Information(WdInformation.wdWithInTable) != null && (bool)range.get_Information(WdInformation.wdWithInTable))
                {
                    Table enclosingTable = range.Tables[1];
                    range = enclosingTable.Range;
                    range.Collapse(WdCollapseDirection.wdCollapseEnd);
                    range.InsertParagraphAfter();
                    range.Collapse(WdCollapseDirection.wdCollapseEnd);
                }

                // Assigning Text replaces the selected content, and the range then covers the new
                // upper-cased title followed by a().
                range.Text = title.ToUpper() + DocumentStrings.LocalizedStrings.a();
                range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                // A title equal to bt(), ignoring case, gets FontSizeList; every other title gets
                // 14 points.
                range.Font.Size = title.Equals(DocumentStrings.LocalizedStrings.bt(), StringComparison.OrdinalIgnoreCase) ? UserSettings.FontSizeList() : 14f;
                range.Font.Bold = 1;
                range.Font.Italic = 0;
                range.Font.Underline = WdUnderline.wdUnderlineNone;
                range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                range.ParagraphFormat.LeftIndent = 0;
                range.ParagraphFormat.RightIndent = 0;
                range.ParagraphFormat.FirstLineIndent = 0;
                range.ParagraphFormat.SpaceBefore = 6;
                range.ParagraphFormat.SpaceAfter = 3;
                range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;

                if (!string.IsNullOrEmpty(subtitle))
                {
                    // Duplicate gives an independent range, which is collapsed to the end of the
                    // title so the subtitle is written after it without changing the title range's
                    // own formatting.
                    Range subtitleRange = range.Duplicate;
                    subtitleRange.Collapse(WdCollapseDirection.wdCollapseEnd);
                    subtitleRange.Text = subtitle + DocumentStrings.LocalizedStrings.a();
                    subtitleRange.Font.Name = DocumentStrings.LocalizedStrings.iy();
                    subtitleRange.Font.Size = 13f;
                    subtitleRange.Font.Bold = 1;
                    subtitleRange.Font.Italic = 1;
                    subtitleRange.Font.Underline = WdUnderline.wdUnderlineNone;
                    subtitleRange.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    subtitleRange.ParagraphFormat.LeftIndent = 0;
                    subtitleRange.ParagraphFormat.RightIndent = 0;
                    subtitleRange.ParagraphFormat.FirstLineIndent = 0;
                    subtitleRange.ParagraphFormat.SpaceBefore = 0;
                    subtitleRange.ParagraphFormat.SpaceAfter = 6;
                    subtitleRange.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                }

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Inserts a one-row memo table: aqD() + recipients on the left and signer title + aqd() +
        /// signer name on the right, then runs FormatSplitColumnTable. Widths are fixed (350.07928
        /// for each column in landscape, 226.55 and 227.05 in portrait) and do not depend on the
        /// page margins. Sizes of 0 or less are replaced by the defaults, and any failure returns
        /// false silently.
        /// </summary>
        public static bool InsertMemoHeader(Application application, string recipients, string signerTitle, string signerName, float titleFontSize = 14f, float nameFontSize = 14f, float recipientsTitleFontSize = 12f, float recipientsFontSize = 11f)
        {
            if (application == null || application.Documents.Count == 0) return false;

            try
            {
                if (titleFontSize <= 0f) titleFontSize = 14f;
                if (nameFontSize <= 0f) nameFontSize = 14f;
                if (recipientsTitleFontSize <= 0f) recipientsTitleFontSize = 12f;
                if (recipientsFontSize <= 0f) recipientsFontSize = 11f;

                Document document = application.ActiveDocument;
                Range range = application.Selection.Range;
                bool landscape = IsLandscape(application, document, range, null);

                float leftWidth = landscape ? 350.07928f : 226.55f;
                float rightWidth = landscape ? 350.07928f : 227.05f;

                Table table = document.Tables.Add(range, 1, 2);
                table.Borders.Enable = 0;
                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                table.Rows.LeftIndent = 0;
                table.LeftPadding = 0;
                table.RightPadding = 0;
                table.TopPadding = 0;
                table.BottomPadding = 0;
                table.AllowAutoFit = false;

                try
                {
                    table.Cell(1, 1).Width = leftWidth;
                    table.Cell(1, 2).Width = rightWidth;
                }
                catch { }

                Cell recipientsCell = table.Cell(1, 1);
                recipientsCell.LeftPadding = 0;
                recipientsCell.RightPadding = 0;
                recipientsCell.TopPadding = 0;
                recipientsCell.BottomPadding = 0;
                // Null or empty recipients become aqc(); otherwise the text is trimmed and placed
                // after the aqD() title.
                string recipientsText = string.IsNullOrEmpty(recipients) ? DocumentStrings.LocalizedStrings.aqc() : recipients.Trim();
                recipientsCell.Range.Text = DocumentStrings.LocalizedStrings.aqD() + recipientsText;
                recipientsCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                recipientsCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                recipientsCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                recipientsCell.Range.ParagraphFormat.LineSpacing = 13.8f;
                recipientsCell.Range.ParagraphFormat.SpaceBefore = 0;
                recipientsCell.Range.ParagraphFormat.SpaceAfter = 0;
                recipientsCell.Range.ParagraphFormat.LeftIndent = 0;
                recipientsCell.Range.ParagraphFormat.RightIndent = 0;
                recipientsCell.Range.ParagraphFormat.FirstLineIndent = 0;

                // The first recipients paragraph uses recipientsTitleFontSize bold italic; later
                // ones use recipientsFontSize, plain, with inherited bold cleared.
                Paragraph recipientsTitle = recipientsCell.Range.Paragraphs[1];
                recipientsTitle.Range.Font.Size = recipientsTitleFontSize;
                recipientsTitle.Range.Font.Bold = 1;
                recipientsTitle.Range.Font.Italic = 1;
                recipientsTitle.Range.ParagraphFormat.SpaceBefore = 0;
                recipientsTitle.Range.ParagraphFormat.SpaceAfter = 0;
                recipientsTitle.Range.ParagraphFormat.LeftIndent = 0;
                recipientsTitle.Range.ParagraphFormat.RightIndent = 0;
                recipientsTitle.Range.ParagraphFormat.FirstLineIndent = 0;
                recipientsTitle.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                recipientsTitle.Range.ParagraphFormat.LineSpacing = 13.8f;

                for (int index = 2; index <= recipientsCell.Range.Paragraphs.Count; index++)
                {
                    try
                    {
                        Paragraph paragraph = recipientsCell.Range.Paragraphs[index];
                        paragraph.Range.Font.Size = recipientsFontSize;
                        paragraph.Range.Font.Bold = 0;
                        paragraph.Range.Font.Italic = 0;
                        ResetRangeBold(paragraph.Range);
                        paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                        paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                        paragraph.Range.ParagraphFormat.LeftIndent = 0;
                        paragraph.Range.ParagraphFormat.RightIndent = 0;
                        paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                        paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                        paragraph.Range.ParagraphFormat.LineSpacing = 13.8f;
                    }
                    catch { }
                }

                Cell signerCell = table.Cell(1, 2);
                signerCell.LeftPadding = 0;
                signerCell.RightPadding = 0;
                signerCell.TopPadding = 0;
                signerCell.BottomPadding = 0;
                // A null title falls back to BI() and a null name to tF(); empty strings are kept
                // as given.
                signerCell.Range.Text = (signerTitle ?? DocumentStrings.LocalizedStrings.BI()) + DocumentStrings.LocalizedStrings.aqd() + (signerName ?? DocumentStrings.LocalizedStrings.tF());
                signerCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                signerCell.Range.Font.Bold = 1;
                signerCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                signerCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                signerCell.Range.ParagraphFormat.LineSpacing = 13.8f;
                signerCell.Range.ParagraphFormat.SpaceBefore = 0;
                signerCell.Range.ParagraphFormat.SpaceAfter = 0;
                signerCell.Range.ParagraphFormat.LeftIndent = 0;
                signerCell.Range.ParagraphFormat.RightIndent = 0;
                signerCell.Range.ParagraphFormat.FirstLineIndent = 0;

                int signerCount = signerCell.Range.Paragraphs.Count;
                for (int index = 1; index <= signerCount; index++)
                {
                    try
                    {
                        Paragraph paragraph = signerCell.Range.Paragraphs[index];
                        paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                        paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                        paragraph.Range.ParagraphFormat.LeftIndent = 0;
                        paragraph.Range.ParagraphFormat.RightIndent = 0;
                        paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                        paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                        paragraph.Range.ParagraphFormat.LineSpacing = 13.8f;
                        string text = paragraph.Range.Text != null ? paragraph.Range.Text.Trim() : DocumentStrings.LocalizedStrings.A();
                        // The last paragraph, or the second-to-last when the last is blank, is the
                        // name line at nameFontSize; other non-blank paragraphs use titleFontSize;
                        // all are bold.
                        if (index == signerCount || (index == signerCount - 1 && string.IsNullOrEmpty(signerCell.Range.Paragraphs[signerCount].Range.Text.Trim())))
                        {
                            paragraph.Range.Font.Size = nameFontSize;
                            paragraph.Range.Font.Bold = 1;
                        }
                        else if (!string.IsNullOrEmpty(text))
                        {
                            paragraph.Range.Font.Size = titleFontSize;
                            paragraph.Range.Font.Bold = 1;
                        }
                    }
                    catch { }
                }

                // Runs last, so for the paragraphs it restyles, its UserSettings-based sizes
                // replace the sizes passed into this method.
                try
                {
                    FormatSplitColumnTable(table, landscape);
                }
                catch { }

                try { table.Select(); } catch { }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Applies a stored signer and recipients set. The signer is found by exact key match first
        /// and by index second; the recipients set only by index. When the selection is inside a
        /// table, the signer block is written into a cell of that table and the method returns;
        /// otherwise a new memo header is inserted through InsertMemoHeader. Without a matching
        /// signer, BI()/tF() and UserSettings sizes are used.
        /// </summary>
        public static bool ApplySectionStyle(Application application, int signerIndex, int recipientsIndex = 0, string signerKey = null)
        {
            if (application == null || application.Documents.Count == 0) return false;

            try
            {
                List<H> signers = i.a().B();
                List<h> recipientSets = i.a().b();
                H signer = null;
                h recipientSet = null;

                if (!string.IsNullOrEmpty(signerKey))
                {
                    signer = signers.Find(item => item.A() == signerKey);
                }
                if (signer == null && signerIndex >= 0 && signerIndex < signers.Count) signer = signers[signerIndex];
                // An out-of-range recipientsIndex leaves recipientSet null, which only affects the
                // new-table branch further down.
                if (recipientsIndex >= 0 && recipientsIndex < recipientSets.Count) recipientSet = recipientSets[recipientsIndex];

                string signerTitle = signer != null ? signer.B() : DocumentStrings.LocalizedStrings.BI();
                string signerName = signer != null ? signer.D() : DocumentStrings.LocalizedStrings.tF();
                // The signer's own sizes are used when greater than 0; otherwise FontSizeQuote for
                // the title and FontSizeCode for the name.
                float titleFontSize = signer != null && signer.b() > 0 ? signer.b() : UserSettings.FontSizeQuote();
                float nameFontSize = signer != null && signer.d() > 0 ? signer.d() : UserSettings.FontSizeCode();

                Selection selection = application.Selection;
                if (selection != null && selection.Range != null && selection.Range.get_Information(WdInformation.wdWithInTable) != null && (bool)selection.Range.get_Information(WdInformation.wdWithInTable))
                {
                    Table table = selection.Range.Tables[1];
                    Cell targetCell = null;
                    // With two or more columns the target is column 2 of the selection's row; in a
                    // one-column table it is the selected cell itself.
                    if (table.Columns.Count >= 2)
                    {
                        int rowIndex = 1;
                        try
                        {
                            // The row comes from the selection's first cell; if that lookup
                            // throws, the table's last row is used.
                            rowIndex = selection.Range.Cells[1].RowIndex;
                        }
                        catch
                        {
                            rowIndex = table.Rows.Count;
                        }
                        targetCell = table.Cell(rowIndex, 2);
                    }
                    else if (table.Columns.Count == 1)
                    {
                        targetCell = selection.Range.Cells[1];
                    }

                    if (targetCell != null)
                    {
                        targetCell.LeftPadding = 0;
                        targetCell.RightPadding = 0;
                        targetCell.TopPadding = 0;
                        targetCell.BottomPadding = 0;
                        // The cell's text is replaced as a whole by title + aQN() + name.
                        targetCell.Range.Text = signerTitle + DocumentStrings.LocalizedStrings.aQN() + signerName;
                        targetCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                        targetCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                        targetCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                        targetCell.Range.ParagraphFormat.LineSpacing = 13.8f;
                        targetCell.Range.ParagraphFormat.SpaceBefore = 0;
                        targetCell.Range.ParagraphFormat.SpaceAfter = 0;
                        targetCell.Range.ParagraphFormat.LeftIndent = 0;
                        targetCell.Range.ParagraphFormat.RightIndent = 0;
                        targetCell.Range.ParagraphFormat.FirstLineIndent = 0;

                        int paragraphCount = targetCell.Range.Paragraphs.Count;
                        for (int index = 1; index <= paragraphCount; index++)
                        {
                            try
                            {
                                Paragraph paragraph = targetCell.Range.Paragraphs[index];
                                paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                                paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                                paragraph.Range.ParagraphFormat.LeftIndent = 0;
                                paragraph.Range.ParagraphFormat.RightIndent = 0;
                                paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                                paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                                paragraph.Range.ParagraphFormat.LineSpacing = 13.8f;
                                string text = paragraph.Range.Text != null ? paragraph.Range.Text.Trim() : DocumentStrings.LocalizedStrings.A();
                                // Same rule as InsertMemoHeader: the last paragraph, or the
                                // second-to-last when the last is blank, is the name line; other
                                // non-blank lines use the title size; all bold and upright.
                                if (index == paragraphCount || (index == paragraphCount - 1 && string.IsNullOrEmpty(targetCell.Range.Paragraphs[paragraphCount].Range.Text.Trim())))
                                {
                                    paragraph.Range.Font.Size = nameFontSize;
                                    paragraph.Range.Font.Bold = 1;
                                    paragraph.Range.Font.Italic = 0;
                                }
                                else if (!string.IsNullOrEmpty(text))
                                {
                                    paragraph.Range.Font.Size = titleFontSize;
                                    paragraph.Range.Font.Bold = 1;
                                    paragraph.Range.Font.Italic = 0;
                                }
                            }
                            catch { }
                        }

                        // The edited cell is selected and the status bar names the signer through
                        // aqE().
                        targetCell.Select();
                        application.StatusBar = string.Format(DocumentStrings.LocalizedStrings.aqE(), signerName);
                        return true;
                    }
                }

                // Reached when the selection is outside a table or no target cell was found;
                // without a recipients set, aqc() and sizes 12 and 11 are used.
                string recipientsText = recipientSet != null ? recipientSet.b() : DocumentStrings.LocalizedStrings.aqc();
                float recipientsTitleFontSize = recipientSet != null && recipientSet.B() > 0 ? recipientSet.B() : 12f;
                float recipientsFontSize = recipientSet != null && recipientSet.C() > 0 ? recipientSet.C() : 11f;

                return InsertMemoHeader(application, recipientsText, signerTitle, signerName, titleFontSize, nameFontSize, recipientsTitleFontSize, recipientsFontSize);
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Replaces the selection with aqD() + the recipients set's text + a() and styles it as a
        /// recipients list, without creating a table. The set is found by exact key first, then by
        /// index; when none is found, nothing is written and false is returned.
        /// </summary>
        public static bool ApplyClauseStyle(Application application, int recipientsIndex, string recipientsKey = null)
        {
            if (application == null || application.Documents.Count == 0) return false;

            try
            {
                List<h> recipientSets = i.a().b();
                h recipientSet = null;

                if (!string.IsNullOrEmpty(recipientsKey))
                {
                    recipientSet = recipientSets.Find(item => item.A() == recipientsKey);
                }
                if (recipientSet == null && recipientsIndex >= 0 && recipientsIndex < recipientSets.Count) recipientSet = recipientSets[recipientsIndex];

                if (recipientSet != null)
                {
                    // The set's own sizes are used when greater than 0; otherwise 12 for the title
                    // and 11 for the list lines.
                    float titleFontSize = recipientSet.B() > 0 ? recipientSet.B() : 12f;
                    float bodyFontSize = recipientSet.C() > 0 ? recipientSet.C() : 11f;

                    Selection selection = application.Selection;
                    Range range = selection.Range;
                    // Assigning Text replaces the selected content, and the range then spans
                    // exactly the inserted text, whose paragraphs are styled below.
                    range.Text = DocumentStrings.LocalizedStrings.aqD() + recipientSet.b() + DocumentStrings.LocalizedStrings.a();
                    range.Font.Name = DocumentStrings.LocalizedStrings.iy();

                    int paragraphCount = range.Paragraphs.Count;
                    if (paragraphCount >= 1)
                    {
                        // The first paragraph is the title, bold italic and left-aligned; every
                        // later paragraph is a plain, left-aligned list line with underline
                        // removed.
                        Paragraph titleParagraph = range.Paragraphs[1];
                        titleParagraph.Range.Font.Size = titleFontSize;
                        titleParagraph.Range.Font.Bold = 1;
                        titleParagraph.Range.Font.Italic = 1;
                        titleParagraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                        titleParagraph.Range.ParagraphFormat.SpaceBefore = 0;
                        titleParagraph.Range.ParagraphFormat.SpaceAfter = 0;
                        titleParagraph.Range.ParagraphFormat.LeftIndent = 0;
                        titleParagraph.Range.ParagraphFormat.RightIndent = 0;
                        titleParagraph.Range.ParagraphFormat.FirstLineIndent = 0;
                        titleParagraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                        titleParagraph.Range.ParagraphFormat.LineSpacing = 13.8f;

                        for (int index = 2; index <= paragraphCount; index++)
                        {
                            Paragraph paragraph = range.Paragraphs[index];
                            paragraph.Range.Font.Size = bodyFontSize;
                            paragraph.Range.Font.Bold = 0;
                            paragraph.Range.Font.Italic = 0;
                            paragraph.Range.Font.Underline = WdUnderline.wdUnderlineNone;
                            paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                            paragraph.Range.ParagraphFormat.SpaceBefore = 0;
                            paragraph.Range.ParagraphFormat.SpaceAfter = 0;
                            paragraph.Range.ParagraphFormat.LeftIndent = 0;
                            paragraph.Range.ParagraphFormat.RightIndent = 0;
                            paragraph.Range.ParagraphFormat.FirstLineIndent = 0;
                            paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                            paragraph.Range.ParagraphFormat.LineSpacing = 13.8f;
                            ResetRangeBold(paragraph.Range);
                        }
                    }

                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Adds a paragraph at the selection and writes aqe() into it, then styles paragraph 1 at
        /// 14 points bold and paragraph 2 at 13 points italic, all centred. aqe() must produce at
        /// least two paragraphs; otherwise the text stays written and the method returns false.
        /// </summary>
        public static bool InsertDocumentTitleParagraph(Application application)
        {
            if (application == null || application.Documents.Count == 0) return false;

            try
            {
                Document document = application.ActiveDocument;
                Selection selection = application.Selection;
                Paragraph paragraph = document.Paragraphs.Add(selection.Range);

                paragraph.Range.Text = DocumentStrings.LocalizedStrings.aqe();
                paragraph.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                paragraph.Range.Paragraphs[1].Range.Font.Size = 14;
                paragraph.Range.Paragraphs[1].Range.Font.Bold = 1;
                paragraph.Range.Paragraphs[2].Range.Font.Size = 13;
                paragraph.Range.Paragraphs[2].Range.Font.Italic = 1;
                paragraph.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;

                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Inserts a borderless one-row, two-column table at the selection: the upper-cased
        /// stampText followed by aqf() on the left, with its first paragraph bold, and an italic
        /// date on the right. A null stampText falls back to aqF(); any failure returns false.
        /// </summary>
        public static bool InsertStampTable(Application application, string stampText = "SAO Y")
        {
            if (application == null || application.Documents.Count == 0) return false;

            try
            {
                Document document = application.ActiveDocument;
                Selection selection = application.Selection;
                Table table = document.Tables.Add(selection.Range, 1, 2);
                table.Borders.Enable = 0;

                Cell stampCell = table.Cell(1, 1);
                stampCell.Range.Text = (stampText ?? DocumentStrings.LocalizedStrings.aqF()).ToUpper() + DocumentStrings.LocalizedStrings.aqf();
                stampCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                stampCell.Range.Font.Size = 12;
                stampCell.Range.Paragraphs[1].Range.Font.Bold = 1;

                Cell dateCell = table.Cell(1, 2);
                System.DateTime now = System.DateTime.Now;
                // aqG() receives day, month and year in that order; which appear, and how, is
                // decided by that format string.
                dateCell.Range.Text = string.Format(DocumentStrings.LocalizedStrings.aqG(), now.Day, now.Month, now.Year);
                dateCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                dateCell.Range.Font.Size = 12;
                dateCell.Range.Font.Italic = 1;
                return true;
            }
            catch { }

            return false;
        }
    }
}
