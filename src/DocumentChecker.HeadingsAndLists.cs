/*
 * Inspects the opening paragraphs of a Word document through Office interop and appends formatting
 * findings to a caller-supplied list of RecordInfo entries. Each of the three Collect methods
 * first filters on the docType string. It then scans a bounded number of early paragraphs: 35 for
 * the heading and numbered checks, 50 non-table paragraphs for the block check. It compares text
 * prefixes, endings, font size, bold and italic against expected values, and stops at the first
 * paragraph that fits its pattern. Several checks switch between two rule sets depending on
 * UserSettings.IsCompactMode() or HasCoverSection(doc), and AlignmentToText supplies the alignment
 * text shown in findings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Finds the first of the document's first 35 paragraphs whose lowercased text starts with
        /// Q() or dr(), and reports on that paragraph alone. It reports a Q() start, a font size
        /// outside 11.5–12.5 pt, text that is not italic, bold text, and a trailing gi(). Nothing
        /// is added when docType contains neither string or no paragraph matches. Any exception is
        /// swallowed, so findings added before a failure remain in the list.
        /// </summary>
        private static void CollectHeadingIssues(Microsoft.Office.Interop.Word.Document doc, List<RecordInfo> issues, string docType)
        {
            try
            {
                // With no docType there is no rule set to apply, so the method adds nothing.
                if (string.IsNullOrEmpty(docType))
                    return;

                // This is a case-insensitive substring test, so docType only has to contain Q() or
                // dr() somewhere, not start with it.
                if (docType.IndexOf(DocumentStrings.LocalizedStrings.Q(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    docType.IndexOf(DocumentStrings.LocalizedStrings.dr(), StringComparison.OrdinalIgnoreCase) < 0)
                    return;

                // The counter also counts empty paragraphs, so the limit covers the document's
                // first 35 paragraphs, not 35 paragraphs with text.
                int soDoan = 0;
                foreach (Microsoft.Office.Interop.Word.Paragraph p in doc.Paragraphs)
                {
                    soDoan++;
                    if (soDoan > 35) break;

                    string txt = CleanText(p.Range.Text).Trim();
                    if (string.IsNullOrEmpty(txt)) continue;

                    // The lowercased text is compared with the strings exactly as Q() and dr()
                    // return them.
                    string tLower = txt.ToLower();
                    if (tLower.StartsWith(DocumentStrings.LocalizedStrings.Q()) || tLower.StartsWith(DocumentStrings.LocalizedStrings.dr()))
                    {
                        // The first 25 characters locate the finding. Shorter text is used whole,
                        // so a 40-character paragraph gives characters 0–24.
                        string head = txt.Length > 25 ? txt.Substring(0, 25) : txt;

                        // This tests the lowercased text, so a Q() start is reported whatever its
                        // casing in the paragraph.
                        if (tLower.StartsWith(DocumentStrings.LocalizedStrings.Q()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.iZ(), DocumentStrings.LocalizedStrings.iz(), DocumentStrings.LocalizedStrings.JA(), txt, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // When the size can't be read, 12 is used, which passes. The band allows
                        // ±0.5 pt around 12, so 12 passes and 11 or 13 is reported.
                        float fontSize = GetFontSize(p.Range, 12f);
                        if (fontSize < 11.5f || fontSize > 12.5f)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.Ja(), DocumentStrings.LocalizedStrings.JB(), DocumentStrings.LocalizedStrings.HY(), string.Format(DocumentStrings.LocalizedStrings.Cr(), fontSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // Word returns a non-zero value for an italic range and for one of mixed
                        // style. Only a range with no italic at all is reported here.
                        if (p.Range.Font.Italic == 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.Ja(), DocumentStrings.LocalizedStrings.Jb(), DocumentStrings.LocalizedStrings.Dp(), DocumentStrings.LocalizedStrings.JC(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // A partly bold range also gives a non-zero value, so it is reported as
                        // well.
                        if (p.Range.Font.Bold != 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.Ja(), DocumentStrings.LocalizedStrings.Jc(), DocumentStrings.LocalizedStrings.JD(), DocumentStrings.LocalizedStrings.Jd(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        if (txt.EndsWith(DocumentStrings.LocalizedStrings.gi()))
                        {
                            // The last 25 characters are used here instead of the head, so the
                            // finding points at the ending that was checked.
                            string snippet = txt.Length > 25 ? txt.Substring(txt.Length - 25) : txt;
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), snippet, DocumentStrings.LocalizedStrings.JE(), DocumentStrings.LocalizedStrings.Je(), DocumentStrings.LocalizedStrings.JF(), snippet, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // Only the first matching paragraph is checked; later ones are never
                        // examined.
                        break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reports on the first of the first 35 paragraphs that starts with Q() or dr()
        /// (lowercased), but only when several conditions hold. The docType must contain one of
        /// those strings, its upper-cased form must not contain CC(), and IsClauseHeading must
        /// accept the document. After the prefix and ending checks, exactly one rule set runs and
        /// the scan ends. That rule set is bold/italic checks if a listed heading appears earlier,
        /// else fixed 12 pt checks in compact or cover mode, else checks against the configured
        /// heading size.
        /// </summary>
        private static void CollectNumberedIssues(Microsoft.Office.Interop.Word.Document doc, List<RecordInfo> issues, string docType)
        {
            try
            {
                if (string.IsNullOrEmpty(docType)) return;

                bool domainCheck = (docType.IndexOf(DocumentStrings.LocalizedStrings.Q(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                                   docType.IndexOf(DocumentStrings.LocalizedStrings.dr(), StringComparison.OrdinalIgnoreCase) >= 0);
                if (!domainCheck) return;

                // Upper-cased docType is tested against CC() as returned; a match skips the whole
                // check.
                if (docType.ToUpper().Contains(DocumentStrings.LocalizedStrings.CC()))
                {
                    return;
                }

                // IsClauseHeading is a further gate, run only after the cheaper string tests pass.
                if (!IsClauseHeading(doc, docType)) return;

                int soDoan = 0;

                foreach (Microsoft.Office.Interop.Word.Paragraph p in doc.Paragraphs)
                {
                    soDoan++;
                    if (soDoan > 35) break;

                    string txt = CleanText(p.Range.Text).Trim();
                    if (string.IsNullOrEmpty(txt)) continue;

                    string tLow = txt.ToLower();
                    // Non-matching paragraphs are skipped without ending the scan, but they still
                    // count toward the 35 limit.
                    if (!tLow.StartsWith(DocumentStrings.LocalizedStrings.Q()) && !tLow.StartsWith(DocumentStrings.LocalizedStrings.dr()))
                        continue;

                    string head = txt.Length > 25 ? txt.Substring(0, 25) : txt;

                    // This test is case-sensitive on the original text, unlike the lowercased test
                    // above. So a paragraph matched only through lowercasing may get the CG()
                    // finding or neither.
                    if (txt.StartsWith(DocumentStrings.LocalizedStrings.Q()))
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.Jf(), DocumentStrings.LocalizedStrings.JG(), DocumentStrings.LocalizedStrings.CF(), txt, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    else if (txt.StartsWith(DocumentStrings.LocalizedStrings.CG()))
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.Jf(), DocumentStrings.LocalizedStrings.Jg(), DocumentStrings.LocalizedStrings.CF(), txt, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    if (txt.EndsWith(DocumentStrings.LocalizedStrings.gi()))
                    {
                        string snippet = txt.Length > 25 ? txt.Substring(txt.Length - 25) : txt;
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), snippet, DocumentStrings.LocalizedStrings.JH(), DocumentStrings.LocalizedStrings.Jh(), DocumentStrings.LocalizedStrings.JI(), snippet, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    // noiDung is meant to hold the text after the numbering prefix. It stays as
                    // A() when neither prefix below matches.
                    string noiDung = DocumentStrings.LocalizedStrings.A();
                    if (txt.StartsWith(DocumentStrings.LocalizedStrings.CF()))
                    {
                        // A fixed number of leading characters is dropped for each prefix: 3 after
                        // CF(), 7 after FW(). The rest is trimmed.
                        noiDung = txt.Substring(3).Trim();
                    }
                    else if (txt.StartsWith(DocumentStrings.LocalizedStrings.FW()))
                    {
                        noiDung = txt.Substring(7).Trim();
                    }
                    // One leading Ba() character left after the prefix is removed, so the case
                    // test below sees the first real character.
                    if (noiDung.StartsWith(DocumentStrings.LocalizedStrings.Ba()))
                    {
                        noiDung = noiDung.Substring(1).Trim();
                    }

                    // Only content that starts with an upper-case letter is tested; content
                    // starting in lower case never produces this finding.
                    if (!string.IsNullOrEmpty(noiDung) && char.IsUpper(noiDung[0]))
                    {
                        // A case-insensitive prefix match on any entry allows the capital letter
                        // and suppresses the finding.
                        string[] allowedStarts =
                        {
                            DocumentStrings.LocalizedStrings.Ji(), DocumentStrings.LocalizedStrings.JJ(), DocumentStrings.LocalizedStrings.Jj(),
                            DocumentStrings.LocalizedStrings.Dw(), DocumentStrings.LocalizedStrings.JK(), DocumentStrings.LocalizedStrings.Jk(),
                            DocumentStrings.LocalizedStrings.JL(), DocumentStrings.LocalizedStrings.Jl(), DocumentStrings.LocalizedStrings.JM(),
                            DocumentStrings.LocalizedStrings.Jm(), DocumentStrings.LocalizedStrings.JN(), DocumentStrings.LocalizedStrings.fs(),
                            DocumentStrings.LocalizedStrings.Jn(), DocumentStrings.LocalizedStrings.JO()
                        };
                        bool allowed = false;
                        foreach (string start in allowedStarts)
                        {
                            if (noiDung.StartsWith(start, StringComparison.OrdinalIgnoreCase))
                            {
                                allowed = true;
                                break;
                            }
                        }
                        if (!allowed)
                        {
                            // The finding shows at most the first 20 characters of the content,
                            // not of the whole paragraph.
                            string startText = noiDung.Length > 20 ? noiDung.Substring(0, 20) : noiDung;
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), startText, DocumentStrings.LocalizedStrings.Jo(), DocumentStrings.LocalizedStrings.JP(), DocumentStrings.LocalizedStrings.Jp(), startText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    // These headings are compared with upper-cased earlier paragraphs, so they
                    // must be in the form that ToUpper produces to match.
                    string[] headings =
                    {
                        DocumentStrings.LocalizedStrings.bt(), DocumentStrings.LocalizedStrings.CD(), DocumentStrings.LocalizedStrings.bv(),
                        DocumentStrings.LocalizedStrings.bx(), DocumentStrings.LocalizedStrings.bY(), DocumentStrings.LocalizedStrings.bu(),
                        DocumentStrings.LocalizedStrings.by(), DocumentStrings.LocalizedStrings.bZ(), DocumentStrings.LocalizedStrings.bW(),
                        DocumentStrings.LocalizedStrings.bw(), DocumentStrings.LocalizedStrings.bz(), DocumentStrings.LocalizedStrings.CA(),
                        DocumentStrings.LocalizedStrings.bV(), DocumentStrings.LocalizedStrings.bX(), DocumentStrings.LocalizedStrings.bU(),
                        DocumentStrings.LocalizedStrings.Fm(), DocumentStrings.LocalizedStrings.Ca(), DocumentStrings.LocalizedStrings.CB()
                    };
                    bool foundHeading = false;
                    // Word's Paragraphs collection is 1-based and soDoan is the current
                    // paragraph's position. The loop therefore checks every earlier paragraph: a
                    // match at paragraph 5 checks 1 to 4.
                    for (int i = 1; i < soDoan; i++)
                    {
                        // Each earlier paragraph is read in its own try, so one unreadable
                        // paragraph doesn't end the search.
                        try
                        {
                            Microsoft.Office.Interop.Word.Paragraph prevPara = doc.Paragraphs[i];
                            string prev = CleanText(prevPara.Range.Text).Trim().ToUpper();
                            foreach (string heading in headings)
                            {
                                // A paragraph counts as a heading when it equals an entry or
                                // starts with the entry followed by Ba().
                                if (prev == heading || prev.StartsWith(heading + DocumentStrings.LocalizedStrings.Ba()))
                                {
                                    foundHeading = true;
                                    break;
                                }
                            }
                        }
                        catch { }
                        if (foundHeading) break;
                    }

                    if (foundHeading)
                    {
                        if (p.Range.Font.Bold == 0)
                        {
                            // The category text changes with compact or cover mode, but the test
                            // itself is the same in both modes.
                            string category = UserSettings.IsCompactMode() || HasCoverSection(doc) ? DocumentStrings.LocalizedStrings.Jq() : DocumentStrings.LocalizedStrings.JQ();
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, category, DocumentStrings.LocalizedStrings.JR(), DocumentStrings.LocalizedStrings.Jr(), DocumentStrings.LocalizedStrings.cT(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        if (p.Range.Font.Italic != 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.JS(), DocumentStrings.LocalizedStrings.Js(), DocumentStrings.LocalizedStrings.JC(), DocumentStrings.LocalizedStrings.Dp(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        // Once a heading is found, only bold and italic are checked; the table,
                        // size and mode checks below are skipped.
                        break;
                    }

                    // The table check runs only when no heading was found above. Cells[1] is the
                    // first cell the paragraph's range touches, and ColumnIndex above 1 means it
                    // is not in the first column.
                    if (p.Range.Tables.Count > 0)
                    {
                        try {
                            Microsoft.Office.Interop.Word.Cell c = p.Range.Cells[1];
                            if (c.ColumnIndex > 1)
                            {
                                string cellHead = txt.Length > 30 ? txt.Substring(0, 30) : txt;
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), cellHead, DocumentStrings.LocalizedStrings.JT(), DocumentStrings.LocalizedStrings.Jt(), DocumentStrings.LocalizedStrings.JU(), string.Format(DocumentStrings.LocalizedStrings.Ju(), c.ColumnIndex), DocumentStrings.LocalizedStrings.A(), -1, -1));
                            }
                        } catch { }
                    }

                    // In compact or cover mode the size must be 12 ±0.5 pt, not bold and italic.
                    // The break stops the configured-size checks below from also running.
                    if (UserSettings.IsCompactMode() || HasCoverSection(doc))
                    {
                        float fontSize = GetFontSize(p.Range, 12f);
                        if (Math.Abs(fontSize - 12f) > 0.5f)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.iZ(), DocumentStrings.LocalizedStrings.JV(), DocumentStrings.LocalizedStrings.HY(), string.Format(DocumentStrings.LocalizedStrings.Cr(), fontSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        if (p.Range.Font.Bold != 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.JE(), DocumentStrings.LocalizedStrings.Jv(), DocumentStrings.LocalizedStrings.JD(), DocumentStrings.LocalizedStrings.Jd(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        if (p.Range.Font.Italic == 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.Ja(), DocumentStrings.LocalizedStrings.Jb(), DocumentStrings.LocalizedStrings.JW(), DocumentStrings.LocalizedStrings.JC(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        break;
                    }

                    // A configured size of zero or less falls back to 12. The tolerance is 0.4 pt:
                    // with 13 expected, 12.6 passes and 12.5 is reported.
                    float expectedSize = UserSettings.FontSizeHeading5() > 0f ? UserSettings.FontSizeHeading5() : 12f;
                    float actualSize = GetFontSize(p.Range, expectedSize);
                    if (Math.Abs(actualSize - expectedSize) > 0.4f)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.Jw(), string.Format(DocumentStrings.LocalizedStrings.JX(), expectedSize), string.Format(DocumentStrings.LocalizedStrings.Cr(), expectedSize), string.Format(DocumentStrings.LocalizedStrings.Cr(), actualSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    if (p.Range.Font.Bold != 0)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.Jw(), DocumentStrings.LocalizedStrings.Jx(), DocumentStrings.LocalizedStrings.JD(), DocumentStrings.LocalizedStrings.Jd(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    // Italic is tested here through IsItalicParagraph, not through Font.Italic as
                    // in the other branches.
                    if (IsItalicParagraph(p))
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), head, DocumentStrings.LocalizedStrings.Jw(), DocumentStrings.LocalizedStrings.JY(), DocumentStrings.LocalizedStrings.Jy(), DocumentStrings.LocalizedStrings.JZ(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    // This rule set also ends the scan after the first matching paragraph.
                    break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs only when docType contains FV() or Fv(). It finds the first label paragraph among
        /// up to 50 non-table paragraphs, with isTP marking the Fv() family, and checks the label's
        /// Ba() and its font. If text after Ba() is longer than 3 characters, it checks the label
        /// paragraph's alignment, indent and ending. Otherwise it gathers up to 15 following lines.
        /// It checks a single line for centring, or several lines for hanging indent,
        /// justification, leading marker and line endings.
        /// </summary>
        private static void CollectBlockIssues(Microsoft.Office.Interop.Word.Document doc, List<RecordInfo> issues, string docType)
        {
            try
            {
                if (string.IsNullOrEmpty(docType)) return;

                if (docType.IndexOf(DocumentStrings.LocalizedStrings.FV(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    docType.IndexOf(DocumentStrings.LocalizedStrings.Fv(), StringComparison.OrdinalIgnoreCase) < 0)
                    return;

                // isStrictSoft picks the font rules for the label. requireBoldTotal is only ever
                // true in that mode, when upper-cased docType contains bU(), Jz() or jA().
                bool isStrictSoft = UserSettings.IsCompactMode() || HasCoverSection(doc);
                bool requireBoldTotal = false;
                if (isStrictSoft)
                {
                    string upperType = docType.ToUpper();
                    requireBoldTotal = upperType.Contains(DocumentStrings.LocalizedStrings.bU()) || upperType.Contains(DocumentStrings.LocalizedStrings.Jz()) || upperType.Contains(DocumentStrings.LocalizedStrings.jA());
                }

                // Paragraphs inside tables are left out. If Tables.Count throws, the paragraph is
                // kept, and the 50 limit counts only kept paragraphs.
                List<Microsoft.Office.Interop.Word.Paragraph> paragraphs = new List<Microsoft.Office.Interop.Word.Paragraph>();
                foreach (Microsoft.Office.Interop.Word.Paragraph p in doc.Paragraphs)
                {
                    try
                    {
                        if (p.Range.Tables.Count > 0) continue;
                    }
                    catch { }
                    paragraphs.Add(p);
                    if (paragraphs.Count >= 50) break;
                }

                Microsoft.Office.Interop.Word.Paragraph labelPara = null;
                int labelIndex = -1;
                bool isTP = false;
                // The first paragraph that matches either family wins. Within one paragraph the
                // FV() family is tested before the Fv() family.
                for (int i = 0; i < paragraphs.Count; i++)
                {
                    string txt = CleanText(paragraphs[i].Range.Text).Trim();
                    if (txt.StartsWith(DocumentStrings.LocalizedStrings.hG(), StringComparison.OrdinalIgnoreCase) || txt.StartsWith(DocumentStrings.LocalizedStrings.ja(), StringComparison.OrdinalIgnoreCase) ||
                        txt.Equals(DocumentStrings.LocalizedStrings.FV(), StringComparison.OrdinalIgnoreCase) || txt.StartsWith(DocumentStrings.LocalizedStrings.jB(), StringComparison.OrdinalIgnoreCase))
                    {
                        labelPara = paragraphs[i];
                        labelIndex = i;
                        isTP = false;
                        break;
                    }
                    if (txt.StartsWith(DocumentStrings.LocalizedStrings.jb(), StringComparison.OrdinalIgnoreCase) || txt.StartsWith(DocumentStrings.LocalizedStrings.jC(), StringComparison.OrdinalIgnoreCase) ||
                        txt.Equals(DocumentStrings.LocalizedStrings.Fv(), StringComparison.OrdinalIgnoreCase) || txt.StartsWith(DocumentStrings.LocalizedStrings.jc(), StringComparison.OrdinalIgnoreCase))
                    {
                        labelPara = paragraphs[i];
                        labelIndex = i;
                        isTP = true;
                        break;
                    }
                }
                // Without a label paragraph there is nothing to check, so the method returns.
                if (labelPara == null) return;

                string labelText = CleanText(labelPara.Range.Text).Trim();
                // pos is where Ba() appears in the trimmed label text. If it is missing, a finding
                // is added and pos stays -1, which later means there is no inline content.
                int pos = labelText.IndexOf(DocumentStrings.LocalizedStrings.Ba());
                if (pos < 0)
                {
                    string lblKeyword = isTP ? DocumentStrings.LocalizedStrings.Fv() : DocumentStrings.LocalizedStrings.FV();
                    string labelHead = labelText.Length > 30 ? labelText.Substring(0, 30) : labelText;
                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), labelHead, DocumentStrings.LocalizedStrings.jD(), string.Format(DocumentStrings.LocalizedStrings.jd(), lblKeyword), lblKeyword + DocumentStrings.LocalizedStrings.Ba(), lblKeyword, DocumentStrings.LocalizedStrings.A(), -1, -1));
                }

                // The raw range text is used here, not the cleaned and trimmed text. Its offsets
                // can then be added to Range.Start to give document positions.
                string fullText = labelPara.Range.Text ?? DocumentStrings.LocalizedStrings.A();
                int lblPos = fullText.IndexOf(DocumentStrings.LocalizedStrings.jE(), StringComparison.OrdinalIgnoreCase);
                if (lblPos >= 0)
                {
                    int colPos = fullText.IndexOf(':', lblPos);
                    // The label runs from its start to the colon, inclusive: lblPos 0 with the
                    // colon at 8 gives 9 characters. Without a colon a fixed length is used, 10
                    // for the Fv() family and 8 otherwise.
                    int tLen = colPos >= 0 ? colPos - lblPos + 1 : (isTP ? 10 : 8);

                    int absS = labelPara.Range.Start + lblPos;
                    int absE = absS + tLen;
                    // A separate range covers just the label, so its own font is read and not the
                    // paragraph's mixed formatting.
                    Microsoft.Office.Interop.Word.Range rLbl = doc.Range(absS, absE);
                    string tLbl = rLbl.Text;

                    if (isStrictSoft)
                    {
                        // In strict mode this finding is added for any FV()-family label whenever
                        // requireBoldTotal is set; no formatting is tested.
                        if (requireBoldTotal && !isTP)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.hG(), DocumentStrings.LocalizedStrings.je(), DocumentStrings.LocalizedStrings.jF(), DocumentStrings.LocalizedStrings.jb(), DocumentStrings.LocalizedStrings.hG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        // Strict mode expects 13.5–15.5 pt and italic. Font.Size returns Word's
                        // large "undefined" value for mixed sizes, which falls outside the band
                        // and is reported.
                        float cfz = rLbl.Font.Size;
                        if (cfz < 13.5f || cfz > 15.5f)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.jf(), tLbl, DocumentStrings.LocalizedStrings.jG(), DocumentStrings.LocalizedStrings.er() + tLbl + DocumentStrings.LocalizedStrings.jg(), DocumentStrings.LocalizedStrings.DU(), string.Format(DocumentStrings.LocalizedStrings.cr(), cfz), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        if (rLbl.Font.Italic == 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.jf(), tLbl, DocumentStrings.LocalizedStrings.jG(), DocumentStrings.LocalizedStrings.er() + tLbl + DocumentStrings.LocalizedStrings.jH(), DocumentStrings.LocalizedStrings.Dp(), DocumentStrings.LocalizedStrings.JC(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    else
                    {
                        // Outside strict mode the label must be 12.5–14.5 pt and neither bold nor
                        // italic.
                        float fSz = rLbl.Font.Size;
                        if (fSz < 12.5f || fSz > 14.5f)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.jf(), tLbl, DocumentStrings.LocalizedStrings.jh(), DocumentStrings.LocalizedStrings.jI() + tLbl + DocumentStrings.LocalizedStrings.ji(), DocumentStrings.LocalizedStrings.jJ(), string.Format(DocumentStrings.LocalizedStrings.cr(), fSz), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        if (rLbl.Font.Bold != 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.jf(), tLbl, DocumentStrings.LocalizedStrings.jj(), DocumentStrings.LocalizedStrings.jI() + tLbl + DocumentStrings.LocalizedStrings.jK(), DocumentStrings.LocalizedStrings.jk(), DocumentStrings.LocalizedStrings.jL(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        if (rLbl.Font.Italic != 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.jf(), tLbl, DocumentStrings.LocalizedStrings.jl(), DocumentStrings.LocalizedStrings.jI() + tLbl + DocumentStrings.LocalizedStrings.jM(), DocumentStrings.LocalizedStrings.JC(), DocumentStrings.LocalizedStrings.Dp(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                }

                string noiDung = DocumentStrings.LocalizedStrings.A();
                // The content is taken only if at least one character follows Ba(); a label ending
                // in Ba() leaves noiDung as A().
                if (pos >= 0 && pos < labelText.Length - 1)
                {
                    noiDung = labelText.Substring(pos + 1).Trim();
                }

                // Inline content longer than 3 characters is checked on the label paragraph
                // itself. The return then skips the following-line checks.
                if (!string.IsNullOrEmpty(noiDung) && noiDung.Length > 3)
                {
                    // Word indents are in points; dividing by PointsPerCentimetre gives
                    // centimetres for the 0.2 cm threshold.
                    float lInd = labelPara.Format.LeftIndent / WordDocumentFormatter.PointsPerCentimetre;
                    float rInd = labelPara.Format.RightIndent / WordDocumentFormatter.PointsPerCentimetre;
                    bool isCanhLe = (labelPara.Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter);
                    bool hasCanhTrim = (lInd > 0.2f || rInd > 0.2f);

                    if (isCanhLe || hasCanhTrim)
                    {
                        // A paragraph that isn't centred reports its alignment. A centred but
                        // indented paragraph reports its left indent, even when only the right
                        // indent went over 0.2 cm.
                        string curState = isCanhLe ? AlignmentToText(labelPara.Alignment) : string.Format(DocumentStrings.LocalizedStrings.jm(), lInd);
                        string labelHead = labelText.Length > 35 ? labelText.Substring(0, 35) : labelText;
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.jN(), labelHead, DocumentStrings.LocalizedStrings.jn(), DocumentStrings.LocalizedStrings.jO(), DocumentStrings.LocalizedStrings.jo(), curState, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    // An ending of gi() is reported unless the text also ends with gP() or gp().
                    if (noiDung.EndsWith(DocumentStrings.LocalizedStrings.gi()) && !noiDung.EndsWith(DocumentStrings.LocalizedStrings.gP()) && !noiDung.EndsWith(DocumentStrings.LocalizedStrings.gp()))
                    {
                        string tail = labelText.Length > 35 ? labelText.Substring(labelText.Length - 35) : labelText;
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), tail, DocumentStrings.LocalizedStrings.jP(), DocumentStrings.LocalizedStrings.jp(), DocumentStrings.LocalizedStrings.jQ(), tail, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    return;
                }

                // Collects the lines after the label, at most 15 and never past the collected
                // paragraphs. Empty lines are skipped. A line ending in gi() is kept and closes
                // the block.
                List<Microsoft.Office.Interop.Word.Paragraph> lines = new List<Microsoft.Office.Interop.Word.Paragraph>();
                // The Math.Min clamps to the list: labelIndex 40 with 50 paragraphs stops at index
                // 49, not 55.
                int lastIndex = Math.Min(labelIndex + 15, paragraphs.Count - 1);
                for (int i = labelIndex + 1; i <= lastIndex; i++)
                {
                    Microsoft.Office.Interop.Word.Paragraph next = paragraphs[i];
                    string txt = CleanText(next.Range.Text).Trim();
                    if (string.IsNullOrEmpty(txt)) continue;

                    string tLowSoft = txt.ToLower();
                    // Since && binds tighter than ||, the length rule is one alternative. A line
                    // over 80 characters ends the block unless it starts with fD() or gT().
                    // Containing any of the four strings ends it too.
                    if (tLowSoft.Contains(DocumentStrings.LocalizedStrings.jq()) || tLowSoft.Contains(DocumentStrings.LocalizedStrings.Gh()) ||
                        tLowSoft.Contains(DocumentStrings.LocalizedStrings.jR()) || tLowSoft.Contains(DocumentStrings.LocalizedStrings.bL()) ||
                        txt.Length > 80 && !txt.StartsWith(DocumentStrings.LocalizedStrings.fD()) && !txt.StartsWith(DocumentStrings.LocalizedStrings.gT()))
                    {
                        break;
                    }

                    lines.Add(next);
                    if (txt.EndsWith(DocumentStrings.LocalizedStrings.gi())) break;
                }

                // A single line is checked for centring on both the label and the line. The
                // current state shown is the label's alignment.
                if (lines.Count == 1)
                {
                    Microsoft.Office.Interop.Word.Paragraph only = lines[0];
                    string onlyText = CleanText(only.Range.Text).Trim();
                    if (labelPara.Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter ||
                        only.Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter)
                    {
                        string onlyHead = onlyText.Length > 35 ? onlyText.Substring(0, 35) : onlyText;
                        // jr() is formatted with an empty argument array, so only its literal text
                        // appears.
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.jN(), onlyHead, DocumentStrings.LocalizedStrings.jn(), string.Format(DocumentStrings.LocalizedStrings.jr(), new object[0]), DocumentStrings.LocalizedStrings.jo(), AlignmentToText(labelPara.Alignment), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    if (onlyText.EndsWith(DocumentStrings.LocalizedStrings.gi()) && !onlyText.EndsWith(DocumentStrings.LocalizedStrings.gP()) && !onlyText.EndsWith(DocumentStrings.LocalizedStrings.gp()))
                    {
                        string tail = onlyText.Length > 35 ? onlyText.Substring(onlyText.Length - 35) : onlyText;
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), tail, DocumentStrings.LocalizedStrings.jP(), DocumentStrings.LocalizedStrings.jp(), DocumentStrings.LocalizedStrings.jQ(), tail, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    return;
                }

                // With two or more lines, each is expected to start where the text after the
                // label's colon begins: baseIndent plus labelWidth.
                if (lines.Count >= 2)
                {
                    // The label's own left indent is used when it exceeds 10 pt; otherwise the
                    // fixed 56.7 pt is used.
                    float baseIndent = labelPara.Format.LeftIndent > 10f ? labelPara.Format.LeftIndent : 56.7f;
                    // labelWidth starts at 53.3 pt. A readable label size between 8 and 30 pt
                    // replaces it with size × 3.82, so 14 pt gives 53.48. A measured width then
                    // replaces that when one can be taken.
                    float labelWidth = 53.3f;
                    try
                    {
                        float labelSize = labelPara.Range.Font.Size;
                        if (labelSize > 8f && labelSize < 30f)
                        {
                            labelWidth = labelSize * 3.82f;
                        }

                        string rawLabel = labelPara.Range.Text ?? DocumentStrings.LocalizedStrings.A();
                        int firstChar = 0;
                        // Leading spaces and tabs are skipped, so the measurement starts at the
                        // first visible character of the label.
                        while (firstChar < rawLabel.Length && (rawLabel[firstChar] == ' ' || rawLabel[firstChar] == '\t'))
                        {
                            firstChar++;
                        }

                        int colonPos = rawLabel.IndexOf(':');
                        // The width is measured only when a colon follows the first visible
                        // character.
                        if (colonPos > firstChar)
                        {
                            int startPos = labelPara.Range.Start + firstChar;
                            // Word reports the horizontal position of a collapsed range as an
                            // object in points, cast to float here.
                            float xStart = (float)doc.Range(startPos, startPos).Information[Microsoft.Office.Interop.Word.WdInformation.wdHorizontalPositionRelativeToTextBoundary];
                            int afterColon = labelPara.Range.Start + colonPos + 1;
                            float xEnd = (float)doc.Range(afterColon, afterColon).Information[Microsoft.Office.Interop.Word.WdInformation.wdHorizontalPositionRelativeToTextBoundary];
                            // A measured width is kept only when both positions look plausible and
                            // the width is under 150 pt. Otherwise the estimate stays.
                            if (xStart >= 0f && xStart < 5000f && xEnd > xStart && xEnd - xStart < 150f)
                            {
                                labelWidth = xEnd - xStart;
                            }
                        }
                    }
                    catch { }

                    float expectedIndent = baseIndent + labelWidth;
                    for (int i = 0; i < lines.Count; i++)
                    {
                        Microsoft.Office.Interop.Word.Paragraph line = lines[i];
                        string rawLine = line.Range.Text ?? DocumentStrings.LocalizedStrings.A();
                        string lineText = CleanText(rawLine).Trim();
                        bool isLast = i == lines.Count - 1;
                        // A line counts as tab-led when its raw text starts with bh() or jS(), or
                        // has bh() within its first three characters. The Length check keeps
                        // Substring(0, 3) in bounds.
                        bool hasLeadingTab = rawLine.StartsWith(DocumentStrings.LocalizedStrings.bh()) || rawLine.StartsWith(DocumentStrings.LocalizedStrings.jS()) ||
                                             rawLine.Length > 2 && rawLine.Substring(0, 3).Contains(DocumentStrings.LocalizedStrings.bh());
                        // The line's first character sits at LeftIndent + FirstLineIndent and must
                        // be within 4 pt of the expected start. Any first-line indent over 1.5 pt,
                        // either way, is reported too. For example, expected 110, left 108 and
                        // first 0 passes.
                        bool wrongIndent = Math.Abs(line.Format.LeftIndent + line.Format.FirstLineIndent - expectedIndent) > 4f || Math.Abs(line.Format.FirstLineIndent) > 1.5f;
                        string lineHead = lineText.Length > 25 ? lineText.Substring(0, 25) : lineText;
                        string lineTail = lineText.Length > 25 ? lineText.Substring(lineText.Length - 25) : lineText;

                        if (hasLeadingTab || wrongIndent)
                        {
                            // A leading tab is reported in preference to the indent value. Both
                            // expected and current indents are shown in centimetres.
                            string curState = hasLeadingTab ? DocumentStrings.LocalizedStrings.jT() : string.Format(DocumentStrings.LocalizedStrings.js(), line.Format.LeftIndent / WordDocumentFormatter.PointsPerCentimetre);
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.jN(), lineHead, DocumentStrings.LocalizedStrings.jt(), DocumentStrings.LocalizedStrings.jU(), string.Format(DocumentStrings.LocalizedStrings.ju(), expectedIndent / WordDocumentFormatter.PointsPerCentimetre), curState, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // Every collected line must be justified, whatever its position in the
                        // block.
                        if (line.Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphJustify)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.jN(), lineHead, DocumentStrings.LocalizedStrings.jn(), DocumentStrings.LocalizedStrings.jV(), DocumentStrings.LocalizedStrings.jv(), AlignmentToText(line.Alignment), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // Every line must start with fD(), gT() or fc().
                        if (!lineText.StartsWith(DocumentStrings.LocalizedStrings.fD()) && !lineText.StartsWith(DocumentStrings.LocalizedStrings.gT()) && !lineText.StartsWith(DocumentStrings.LocalizedStrings.fc()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), lineHead, DocumentStrings.LocalizedStrings.jW(), DocumentStrings.LocalizedStrings.jw(), DocumentStrings.LocalizedStrings.jX(), lineText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // Lines before the last must end with BB(); only the last is checked for
                        // ending in gi().
                        if (!isLast)
                        {
                            if (!lineText.EndsWith(DocumentStrings.LocalizedStrings.BB()))
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), lineTail, DocumentStrings.LocalizedStrings.jj(), DocumentStrings.LocalizedStrings.jx(), DocumentStrings.LocalizedStrings.jY(), lineText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                            }
                        }
                        else if (!lineText.EndsWith(DocumentStrings.LocalizedStrings.gi()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), lineTail, DocumentStrings.LocalizedStrings.jy(), DocumentStrings.LocalizedStrings.jZ(), DocumentStrings.LocalizedStrings.jz(), lineText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Maps the four main paragraph alignments to display text; any other value gets KB().
        /// Centre maps to jo(), the same text used as the expected value in the centring findings,
        /// so expected and current states read alike.
        /// </summary>
        private static string AlignmentToText(Microsoft.Office.Interop.Word.WdParagraphAlignment align)
        {
            switch (align)
            {
                case Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphLeft: return DocumentStrings.LocalizedStrings.KA();
                case Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter: return DocumentStrings.LocalizedStrings.jo();
                case Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphRight: return DocumentStrings.LocalizedStrings.Ka();
                case Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphJustify: return DocumentStrings.LocalizedStrings.jv();
                default: return DocumentStrings.LocalizedStrings.KB();
            }
        }
    }
}
