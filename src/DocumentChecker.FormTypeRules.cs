/*
 * Checks a Word document against per-form formatting and content rules and appends each problem it
 * finds as a RecordInfo to a list supplied by the caller. The method first requires the plain text
 * to contain at least one of a set of strings. It then looks for a recognized title among the
 * first 35 paragraphs, checks that title's alignment, bold, case and size, and hands off to
 * CheckTemplateBody; when no title matches, it infers the form type from strings in the text. Once
 * a form type is settled, at most one branch of rules runs for that type, mostly presence tests on
 * the uppercased text, with UserSettings.IsCompactMode() switching between regex and substring
 * variants and between size ranges. When the title matched the bt() rule, a final section scan
 * checks clause numbering, label italics, paragraph spacing and a blank line before the marker
 * paragraphs.
 */
namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Takes the open document, the list that receives issues, and the document's text. The
        /// text is searched as a whole, while formatting is read from the document's paragraphs,
        /// tables and ranges. Nothing is returned: results exist only as entries appended to
        /// issues, and null or empty text adds none.
        /// </summary>
        private static void CheckFormTypeRules(Microsoft.Office.Interop.Word.Document document, System.Collections.Generic.List<RecordInfo> issues, string text)
        {
            // The whole body sits in one try with an empty catch, so any COM or string exception
            // ends the check without notice. Issues appended before the failure stay in the list.
            try
            {
                // Null or empty text ends the check at once, before any document access.
                if (string.IsNullOrEmpty(text)) return;

                // An ordinal, case-insensitive search for any of the listed LocalizedStrings
                // values. It acts as a cheap gate on the raw text: a document containing none of
                // them skips every paragraph and table read below. The Jz() string searched here
                // is also used later by the bU() rules and by inference.
                bool hasFormKeyword = text.IndexOf(DocumentStrings.LocalizedStrings.bt(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bU(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bV(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bu(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bv(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bW(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bw(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bX(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bx(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bY(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.by(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bZ(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.bz(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.CA(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.Ca(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.CB(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.CC(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.Cc(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.kv(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.kW(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.kw(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.kX(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.kx(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                          text.IndexOf(DocumentStrings.LocalizedStrings.Jz(), System.StringComparison.OrdinalIgnoreCase) >= 0;

                if (!hasFormKeyword)
                {
                    return;
                }

                // Set only by the bt() title branch. It gates the section scan at the end, so
                // other form types never reach the clause, spacing and blank-line checks.
                bool isBaseTemplate = false;
                // Starts as A(). The inference step further down runs only when formType is still
                // null or empty after the title loop. The final emptiness test then decides
                // whether any per-type rules run at all.
                string formType = DocumentStrings.LocalizedStrings.A();

                // Holds at most 35 paragraphs in document order. The same list and the index of
                // the matched title are passed on to CheckTemplateBody.
                System.Collections.Generic.List<Microsoft.Office.Interop.Word.Paragraph> topParagraphs = new System.Collections.Generic.List<Microsoft.Office.Interop.Word.Paragraph>();
                int count = 0;
                foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in ((Microsoft.Office.Interop.Word._Document)document).Paragraphs)
                {
                    topParagraphs.Add(paragraph);
                    count++;
                    // count always equals topParagraphs.Count. Breaking here stops the enumeration
                    // early, so a long document is not walked in full by this loop.
                    if (count >= 35) break; // Check top 35 paragraphs
                }

                // Walks the candidate paragraphs in order and stops at the first one that matches
                // either title rule. Only one title is ever checked, and CheckTemplateBody runs at
                // most once.
                for (int i = 0; i < topParagraphs.Count; i++)
                {
                    Microsoft.Office.Interop.Word.Paragraph titleParagraph = topParagraphs[i];
                    // CleanText is applied before Trim. Paragraphs whose cleaned text is empty are
                    // skipped, so blank lines above the title do not stop the search.
                    string title = CleanText(titleParagraph.Range.Text).Trim();
                    if (string.IsNullOrEmpty(title)) continue;

                    // ToUpper uses the current culture. The uppercased copy is used for matching,
                    // and in the second branch it is compared with the original to detect letters
                    // that are not uppercase.
                    string upperTitle = title.ToUpper();

                    // && binds tighter than ||, so the test reads: the title equals bt() exactly,
                    // or it starts with kY() and does not start with Bm(). Equality is ordinal,
                    // while this StartsWith overload is culture-sensitive.
                    if (upperTitle == DocumentStrings.LocalizedStrings.bt() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.kY()) && !upperTitle.StartsWith(DocumentStrings.LocalizedStrings.Bm()))
                    {
                        // Marking the base template here is what later enables the section scan.
                        // formType is fixed to bt() even when the title matched only through the
                        // kY() prefix.
                        isBaseTemplate = true;
                        formType = DocumentStrings.LocalizedStrings.bt();

                        // Any alignment other than centered, whether justified, left or right,
                        // produces an issue.
                        if (titleParagraph.Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter)
                        {
                            // Compact mode files every title problem under kZ(); otherwise this
                            // branch uses ky().
                            string code = UserSettings.IsCompactMode() ? DocumentStrings.LocalizedStrings.kZ() : DocumentStrings.LocalizedStrings.ky();
                            // Every issue built in the title checks passes A() as the seventh
                            // argument and -1 for the last two. The clause checks further down
                            // pass real document positions in those slots.
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), formType, code, DocumentStrings.LocalizedStrings.kz(), DocumentStrings.LocalizedStrings.jo(), DocumentStrings.LocalizedStrings.Kg(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        // Word reports Font.Bold as 0 when no character is bold, -1 when all are,
                        // and wdUndefined when bold is mixed. Only a wholly non-bold title is
                        // flagged; a partly bold title passes.
                        if (titleParagraph.Range.Font.Bold == 0)
                        {
                            string code = UserSettings.IsCompactMode() ? DocumentStrings.LocalizedStrings.kZ() : DocumentStrings.LocalizedStrings.ky();
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), formType, code, DocumentStrings.LocalizedStrings.LA(), DocumentStrings.LocalizedStrings.Jr(), DocumentStrings.LocalizedStrings.cT(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // The size is tested against a 2-point window that depends on the mode. It
                        // is also written into the issue through the Cr() format string.
                        float fontSize = GetFontSize(titleParagraph.Range, 14);
                        if (UserSettings.IsCompactMode())
                        {
                            // Compact mode accepts 14.5 to 16.5 inclusive. A 15-point title
                            // passes, while 14 or 17 is reported.
                            if (fontSize < 14.5f || fontSize > 16.5f)
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), formType, DocumentStrings.LocalizedStrings.kZ(), DocumentStrings.LocalizedStrings.La(), DocumentStrings.LocalizedStrings.LB(), string.Format(DocumentStrings.LocalizedStrings.Cr(), fontSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                            }
                        }
                        else
                        {
                            // Normal mode accepts 12.5 to 14.5 inclusive, so 13 or 14 passes. A
                            // 15-point title, which passes compact mode, is reported here, under
                            // Lb() instead of kZ().
                            if (fontSize < 12.5f || fontSize > 14.5f)
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), formType, DocumentStrings.LocalizedStrings.Lb(), DocumentStrings.LocalizedStrings.LC(), DocumentStrings.LocalizedStrings.kB(), string.Format(DocumentStrings.LocalizedStrings.Cr(), fontSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                            }
                        }

                        // Chỉ quét 1 lần cho mỗi tờ đơn
                        CheckTemplateBody(document, issues, text, topParagraphs, i, formType);
                        // Leaving the loop after the hand-off keeps later paragraphs from being
                        // treated as titles.
                        break;
                    }

                    // Second title rule: the uppercased title equals or starts with one of the
                    // listed strings. Cd(), CE() and Ce() count only as exact matches. Since
                    // equality implies the prefix test, a title made of the bU() string followed
                    // by more words also matches.
                    if (upperTitle == DocumentStrings.LocalizedStrings.bU() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bU()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bV() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bV()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.CB() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.CB()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.Ca() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.Ca()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.CC() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.CC()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bX() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bX()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bu() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bu()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bv() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bv()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bW() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bW()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bw() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bw()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bx() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bx()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bY() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bY()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.by() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.by()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bZ() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bZ()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.bz() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bz()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.CA() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.CA()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.CD() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.CD()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.Cc() || upperTitle.StartsWith(DocumentStrings.LocalizedStrings.Cc()) ||
                        upperTitle == DocumentStrings.LocalizedStrings.Cd() || upperTitle == DocumentStrings.LocalizedStrings.CE() || upperTitle == DocumentStrings.LocalizedStrings.Ce())
                    {
                        // formType is set by the first prefix found, in this fixed order, so bV()
                        // is tested before bU(). A title matched through any other string, such as
                        // bZ() or Cd(), keeps the whole uppercased title as formType. The per-type
                        // branches below act on that value only if it equals one of their strings.
                        if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bV())) formType = DocumentStrings.LocalizedStrings.bV();
                        else if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bU())) formType = DocumentStrings.LocalizedStrings.bU();
                        else if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.CB())) formType = DocumentStrings.LocalizedStrings.CB();
                        else if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.Ca())) formType = DocumentStrings.LocalizedStrings.Ca();
                        else if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.CC())) formType = DocumentStrings.LocalizedStrings.CC();
                        else if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bX())) formType = DocumentStrings.LocalizedStrings.bX();
                        else if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bu())) formType = DocumentStrings.LocalizedStrings.bu();
                        else if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bv())) formType = DocumentStrings.LocalizedStrings.bv();
                        else if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.bW())) formType = DocumentStrings.LocalizedStrings.bW();
                        else if (upperTitle.StartsWith(DocumentStrings.LocalizedStrings.Cc())) formType = DocumentStrings.LocalizedStrings.Cc();
                        else formType = upperTitle;

                        // Same centering rule as the bt() branch. Here the issues carry the
                        // uppercased title as their subject and use Lc() as the non-compact code.
                        if (titleParagraph.Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter)
                        {
                            string code = UserSettings.IsCompactMode() ? DocumentStrings.LocalizedStrings.kZ() : DocumentStrings.LocalizedStrings.Lc();
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), upperTitle, code, DocumentStrings.LocalizedStrings.LD(), DocumentStrings.LocalizedStrings.jo(), DocumentStrings.LocalizedStrings.Kg(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        // Flags only a wholly non-bold title, because mixed bold reads as
                        // wdUndefined rather than 0.
                        if (titleParagraph.Range.Font.Bold == 0)
                        {
                            string code = UserSettings.IsCompactMode() ? DocumentStrings.LocalizedStrings.kZ() : DocumentStrings.LocalizedStrings.Lc();
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), upperTitle, code, DocumentStrings.LocalizedStrings.Ld(), DocumentStrings.LocalizedStrings.Jr(), DocumentStrings.LocalizedStrings.cT(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // Any difference between the trimmed title and its uppercased form means
                        // at least one letter is not uppercase.
                        if (title != upperTitle)
                        {
                            string code = UserSettings.IsCompactMode() ? DocumentStrings.LocalizedStrings.kZ() : DocumentStrings.LocalizedStrings.LE();
                            // This issue puts the title as typed, not the uppercased one, in the
                            // subject slot. It also records the expected uppercased text and the
                            // actual text side by side.
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), title, code, DocumentStrings.LocalizedStrings.Le(), upperTitle, title, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // Same size window as the bt() branch. In compact mode the message is
                        // built by inserting upperTitle into LF(), while fontSize goes into Cr()
                        // for the value found.
                        float fontSize = GetFontSize(titleParagraph.Range, 14);
                        if (UserSettings.IsCompactMode())
                        {
                            if (fontSize < 14.5f || fontSize > 16.5f)
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), upperTitle, DocumentStrings.LocalizedStrings.kZ(), string.Format(DocumentStrings.LocalizedStrings.LF(), upperTitle), DocumentStrings.LocalizedStrings.LB(), string.Format(DocumentStrings.LocalizedStrings.Cr(), fontSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                            }
                        }
                        else
                        {
                            if (fontSize < 12.5f || fontSize > 14.5f)
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), upperTitle, DocumentStrings.LocalizedStrings.Lb(), DocumentStrings.LocalizedStrings.Lf(), DocumentStrings.LocalizedStrings.kB(), string.Format(DocumentStrings.LocalizedStrings.Cr(), fontSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                            }
                        }

                        // CheckTemplateBody receives the resolved formType rather than the raw
                        // title, and the break then ends the title search.
                        CheckTemplateBody(document, issues, text, topParagraphs, i, formType);
                        break;
                    }
                }

                // Suy luận loại đơn dựa trên nội dung nếu chưa tìm thấy tiêu đề rõ ràng
                if (string.IsNullOrEmpty(formType))
                {
                    // Inference takes the first matching pair in this order and stops there. Text
                    // containing both the kv() and kW() strings is treated as CB(), never Ca(). If
                    // nothing matches, formType keeps its value and the emptiness test below ends
                    // the check.
                    string inferText = text.ToUpper();
                    if (inferText.Contains(DocumentStrings.LocalizedStrings.kv()) || inferText.Contains(DocumentStrings.LocalizedStrings.LG())) formType = DocumentStrings.LocalizedStrings.CB();
                    else if (inferText.Contains(DocumentStrings.LocalizedStrings.kW()) || inferText.Contains(DocumentStrings.LocalizedStrings.Lg()) || inferText.Contains(DocumentStrings.LocalizedStrings.LH())) formType = DocumentStrings.LocalizedStrings.Ca();
                    else if (inferText.Contains(DocumentStrings.LocalizedStrings.kw()) || inferText.Contains(DocumentStrings.LocalizedStrings.Lh())) formType = DocumentStrings.LocalizedStrings.CC();
                    else if (inferText.Contains(DocumentStrings.LocalizedStrings.kX()) || inferText.Contains(DocumentStrings.LocalizedStrings.LI())) formType = DocumentStrings.LocalizedStrings.bX();
                    else if (inferText.Contains(DocumentStrings.LocalizedStrings.Jz()) || inferText.Contains(DocumentStrings.LocalizedStrings.jA())) formType = DocumentStrings.LocalizedStrings.bU();
                    else if (inferText.Contains(DocumentStrings.LocalizedStrings.kx()) || inferText.Contains(DocumentStrings.LocalizedStrings.Li())) formType = DocumentStrings.LocalizedStrings.bV();
                }

                // With no title and no inferred type nothing further runs, not even the section
                // scan, since isBaseTemplate can be true only when formType was set.
                if (string.IsNullOrEmpty(formType))
                {
                    return;
                }

                // The per-type rules search this uppercased text with ordinal Contains and with
                // regex matches, so every search string and pattern below is compared against
                // uppercase text.
                string upperText = text.ToUpper();
                // Compact mode is read once here for the per-type rules. The title checks above
                // and the spacing rule below query it again.
                bool isCompact = UserSettings.IsCompactMode();
                // True when LJ() or Lj() occurs anywhere; in compact mode, also when LK() or Lk()
                // occurs. Only the bu() and bv() branches read it, and each reports an issue when
                // it is true.
                bool hasSpecialTerm = upperText.Contains(DocumentStrings.LocalizedStrings.LJ()) || upperText.Contains(DocumentStrings.LocalizedStrings.Lj()) || (isCompact && (upperText.Contains(DocumentStrings.LocalizedStrings.LK()) || upperText.Contains(DocumentStrings.LocalizedStrings.Lk())));

                // Kiểm tra theo từng loại đơn
                if (formType == DocumentStrings.LocalizedStrings.bV())
                {
                    // For bV(), compact mode requires the LL() regex to match somewhere in the
                    // uppercased text. Normal mode instead requires the kx() or LO() substring.
                    // Each mode uses its own message strings.
                    if (isCompact)
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(upperText, DocumentStrings.LocalizedStrings.LL()))
                        {
                            // Failures of a form-level presence test are filed under CW() rather
                            // than bN(), as are the other top-level presence tests in these
                            // branches.
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.Ll(), DocumentStrings.LocalizedStrings.LM(), DocumentStrings.LocalizedStrings.Lm(), DocumentStrings.LocalizedStrings.LN(), DocumentStrings.LocalizedStrings.Ln(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    else
                    {
                        if (!upperText.Contains(DocumentStrings.LocalizedStrings.kx()) && !upperText.Contains(DocumentStrings.LocalizedStrings.LO()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.Ll(), DocumentStrings.LocalizedStrings.LM(), DocumentStrings.LocalizedStrings.Lo(), DocumentStrings.LocalizedStrings.LP(), DocumentStrings.LocalizedStrings.Lp(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                }
                else if (formType == DocumentStrings.LocalizedStrings.bU())
                {
                    // For bU(), compact mode checks the LQ() regex and then separately requires
                    // LK() or Lk().
                    if (isCompact)
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(upperText, DocumentStrings.LocalizedStrings.LQ()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.Lq(), DocumentStrings.LocalizedStrings.LM(), DocumentStrings.LocalizedStrings.LR(), DocumentStrings.LocalizedStrings.Lr(), DocumentStrings.LocalizedStrings.LS(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        if (!upperText.Contains(DocumentStrings.LocalizedStrings.LK()) && !upperText.Contains(DocumentStrings.LocalizedStrings.Lk()))
                        {
                            // This issue names bU() directly as its subject and uses the DG() text
                            // shared by many detail issues.
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bU(), DocumentStrings.LocalizedStrings.Ls(), DocumentStrings.LocalizedStrings.LT(), DocumentStrings.LocalizedStrings.Lt(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    else
                    {
                        // Normal mode requires Jz() or LU(). For the required term it accepts any
                        // of LK(), Lk(), LJ() or Lj(), a wider set than compact mode accepts.
                        if (!upperText.Contains(DocumentStrings.LocalizedStrings.Jz()) && !upperText.Contains(DocumentStrings.LocalizedStrings.LU()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.Lq(), DocumentStrings.LocalizedStrings.LM(), DocumentStrings.LocalizedStrings.Lu(), DocumentStrings.LocalizedStrings.LV(), DocumentStrings.LocalizedStrings.Lv(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // Example: a normal-mode bU() form whose text contains only the LJ()
                        // string passes this test. The same text in compact mode fails the
                        // LK()/Lk() test above.
                        bool hasRequiredTerm = upperText.Contains(DocumentStrings.LocalizedStrings.LK()) || upperText.Contains(DocumentStrings.LocalizedStrings.Lk()) || upperText.Contains(DocumentStrings.LocalizedStrings.LJ()) || upperText.Contains(DocumentStrings.LocalizedStrings.Lj());
                        if (!hasRequiredTerm)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bU(), DocumentStrings.LocalizedStrings.Ls(), DocumentStrings.LocalizedStrings.LW(), DocumentStrings.LocalizedStrings.Lw(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                }
                else if (formType == DocumentStrings.LocalizedStrings.CB())
                {
                    // For CB(), the mode-dependent presence test comes first. Checks that run in
                    // both modes follow: two detail groups, a bold test on certain paragraphs, and
                    // a third detail group.
                    if (isCompact)
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(upperText, DocumentStrings.LocalizedStrings.LX()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.Lx(), DocumentStrings.LocalizedStrings.LY(), DocumentStrings.LocalizedStrings.Ly(), DocumentStrings.LocalizedStrings.LZ(), DocumentStrings.LocalizedStrings.Lz(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    else
                    {
                        // Normal mode accepts kv() or lA(). kv() is also one of the strings that
                        // infer CB() when no title was found.
                        if (!upperText.Contains(DocumentStrings.LocalizedStrings.kv()) && !upperText.Contains(DocumentStrings.LocalizedStrings.lA()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.Lx(), DocumentStrings.LocalizedStrings.LY(), DocumentStrings.LocalizedStrings.la(), DocumentStrings.LocalizedStrings.lB(), DocumentStrings.LocalizedStrings.lb(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    // && binds tighter than ||, so any one of lC(), lc() or lD() satisfies this
                    // test, while ld() counts only together with lE(). Text holding ld() without
                    // lE() and none of the others is reported.
                    bool hasDetail1 = upperText.Contains(DocumentStrings.LocalizedStrings.lC()) || upperText.Contains(DocumentStrings.LocalizedStrings.lc()) || upperText.Contains(DocumentStrings.LocalizedStrings.lD()) || upperText.Contains(DocumentStrings.LocalizedStrings.ld()) && upperText.Contains(DocumentStrings.LocalizedStrings.lE());
                    if (!hasDetail1)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.CB(), DocumentStrings.LocalizedStrings.le(), DocumentStrings.LocalizedStrings.lF(), DocumentStrings.LocalizedStrings.lf(), DocumentStrings.LocalizedStrings.lG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    // Any one of six strings satisfies the second detail test. The bX() form below
                    // reuses the same group.
                    bool hasDetail2 = upperText.Contains(DocumentStrings.LocalizedStrings.lg()) || upperText.Contains(DocumentStrings.LocalizedStrings.lH()) || upperText.Contains(DocumentStrings.LocalizedStrings.lh()) || upperText.Contains(DocumentStrings.LocalizedStrings.lI()) || upperText.Contains(DocumentStrings.LocalizedStrings.li()) || upperText.Contains(DocumentStrings.LocalizedStrings.lJ());
                    if (!hasDetail2)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.CB(), DocumentStrings.LocalizedStrings.lj(), DocumentStrings.LocalizedStrings.lK(), DocumentStrings.LocalizedStrings.lk(), DocumentStrings.LocalizedStrings.lL(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    // Scans every paragraph of the document, not just the first 35, for ones that
                    // begin with ll(), lM() or lm(), ignoring case. The first such paragraph with
                    // no bold at all produces a single issue quoting up to 20 characters, and the
                    // loop stops there.
                    foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in ((Microsoft.Office.Interop.Word._Document)document).Paragraphs)
                    {
                        // Uses the same CleanText-then-Trim step as the title loop, so leading
                        // spaces do not hide a prefix.
                        string paragraphText = CleanText(paragraph.Range.Text).Trim();
                        if (paragraphText.StartsWith(DocumentStrings.LocalizedStrings.ll(), System.StringComparison.OrdinalIgnoreCase) ||
                            paragraphText.StartsWith(DocumentStrings.LocalizedStrings.lM(), System.StringComparison.OrdinalIgnoreCase) ||
                            paragraphText.StartsWith(DocumentStrings.LocalizedStrings.lm(), System.StringComparison.OrdinalIgnoreCase))
                        {
                            if (paragraph.Range.Font.Bold == 0)
                            {
                                string excerpt = paragraphText.Length > 20 ? paragraphText.Substring(0, 20) : paragraphText;
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), excerpt, DocumentStrings.LocalizedStrings.lN(), DocumentStrings.LocalizedStrings.ln(), DocumentStrings.LocalizedStrings.Jr(), DocumentStrings.LocalizedStrings.cT(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                break;
                            }
                        }
                    }

                    // Third CB() detail group: lO(), lo() or LJ(). LJ() is also one of the
                    // hasSpecialTerm strings.
                    bool hasDetail3 = upperText.Contains(DocumentStrings.LocalizedStrings.lO()) || upperText.Contains(DocumentStrings.LocalizedStrings.lo()) || upperText.Contains(DocumentStrings.LocalizedStrings.LJ());
                    if (!hasDetail3)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.CB(), DocumentStrings.LocalizedStrings.lP(), DocumentStrings.LocalizedStrings.lp(), DocumentStrings.LocalizedStrings.lQ(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                }
                else if (formType == DocumentStrings.LocalizedStrings.Ca())
                {
                    // For Ca(), compact mode passes if either the lq() or the lR() regex matches.
                    // Normal mode passes if any of kW(), Lg() or lU() occurs.
                    if (isCompact)
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(upperText, DocumentStrings.LocalizedStrings.lq()) && !System.Text.RegularExpressions.Regex.IsMatch(upperText, DocumentStrings.LocalizedStrings.lR()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.lr(), DocumentStrings.LocalizedStrings.lS(), DocumentStrings.LocalizedStrings.ls(), DocumentStrings.LocalizedStrings.lT(), DocumentStrings.LocalizedStrings.lt(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    else
                    {
                        if (!upperText.Contains(DocumentStrings.LocalizedStrings.kW()) && !upperText.Contains(DocumentStrings.LocalizedStrings.Lg()) && !upperText.Contains(DocumentStrings.LocalizedStrings.lU()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.lr(), DocumentStrings.LocalizedStrings.lS(), DocumentStrings.LocalizedStrings.lu(), DocumentStrings.LocalizedStrings.lV(), DocumentStrings.LocalizedStrings.lv(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    // Searches only the first 30 paragraphs for the header. Paragraphs is 1-based,
                    // so i runs from 1 to limit; a document with 12 paragraphs is searched through
                    // all 12.
                    Microsoft.Office.Interop.Word.Paragraph headerParagraph = null;
                    int limit = System.Math.Min(((Microsoft.Office.Interop.Word._Document)document).Paragraphs.Count, 30);
                    for (int i = 1; i <= limit; i++)
                    {
                        Microsoft.Office.Interop.Word.Paragraph candidate = ((Microsoft.Office.Interop.Word._Document)document).Paragraphs[i];
                        string candidateText = CleanText(candidate.Range.Text).Trim();
                        // The header is the first paragraph whose cleaned, trimmed text ends with
                        // lW() or lw(), ignoring case.
                        if (candidateText.EndsWith(DocumentStrings.LocalizedStrings.lW(), System.StringComparison.OrdinalIgnoreCase) || candidateText.EndsWith(DocumentStrings.LocalizedStrings.lw(), System.StringComparison.OrdinalIgnoreCase))
                        {
                            headerParagraph = candidate;
                            break;
                        }
                    }

                    // When no header is found in range, one issue is added with Ca() as its
                    // subject.
                    if (headerParagraph == null)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.Ca(), DocumentStrings.LocalizedStrings.lX(), DocumentStrings.LocalizedStrings.lx(), DocumentStrings.LocalizedStrings.lY(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    else
                    {
                        // The header text is read and cleaned again, because the search kept only
                        // the paragraph.
                        string headerText = CleanText(headerParagraph.Range.Text).Trim();
                        string upperHeader = headerText.ToUpper();
                        // A found header is flagged once if it has any letter that is not
                        // uppercase or no bold at all. The issue shows the expected uppercase text
                        // and an excerpt of up to 30 characters.
                        if (headerText != upperHeader || headerParagraph.Range.Font.Bold == 0)
                        {
                            string excerpt = headerText.Length > 30 ? headerText.Substring(0, 30) : headerText;
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), excerpt, DocumentStrings.LocalizedStrings.ly(), DocumentStrings.LocalizedStrings.lZ(), upperHeader, excerpt, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    // Unlike the other branches, Ca() reports when LJ() or Lj() is present, not
                    // when it is absent.
                    if (upperText.Contains(DocumentStrings.LocalizedStrings.LJ()) || upperText.Contains(DocumentStrings.LocalizedStrings.Lj()))
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.Ca(), DocumentStrings.LocalizedStrings.lz(), DocumentStrings.LocalizedStrings.MA(), DocumentStrings.LocalizedStrings.Ma(), DocumentStrings.LocalizedStrings.MB(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                }
                else if (formType == DocumentStrings.LocalizedStrings.CC())
                {
                    // For CC(), the mode-dependent test is the Mb() regex in compact mode, or kw()
                    // or Me() otherwise. Three detail groups follow, each needing at least one of
                    // four strings and each adding its own issue when it has none.
                    if (isCompact)
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(upperText, DocumentStrings.LocalizedStrings.Mb()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.MC(), DocumentStrings.LocalizedStrings.Mc(), DocumentStrings.LocalizedStrings.MD(), DocumentStrings.LocalizedStrings.Md(), DocumentStrings.LocalizedStrings.ME(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    else
                    {
                        if (!upperText.Contains(DocumentStrings.LocalizedStrings.kw()) && !upperText.Contains(DocumentStrings.LocalizedStrings.Me()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.MC(), DocumentStrings.LocalizedStrings.Mc(), DocumentStrings.LocalizedStrings.MF(), DocumentStrings.LocalizedStrings.Mf(), DocumentStrings.LocalizedStrings.MG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    bool hasDetail1 = upperText.Contains(DocumentStrings.LocalizedStrings.Mg()) || upperText.Contains(DocumentStrings.LocalizedStrings.MH()) || upperText.Contains(DocumentStrings.LocalizedStrings.Mh()) || upperText.Contains(DocumentStrings.LocalizedStrings.MI());
                    if (!hasDetail1)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.CC(), DocumentStrings.LocalizedStrings.Mi(), DocumentStrings.LocalizedStrings.MJ(), DocumentStrings.LocalizedStrings.Mj(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    bool hasDetail2 = upperText.Contains(DocumentStrings.LocalizedStrings.MK()) || upperText.Contains(DocumentStrings.LocalizedStrings.Mk()) || upperText.Contains(DocumentStrings.LocalizedStrings.ML()) || upperText.Contains(DocumentStrings.LocalizedStrings.Ml());
                    if (!hasDetail2)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.CC(), DocumentStrings.LocalizedStrings.MM(), DocumentStrings.LocalizedStrings.Mm(), DocumentStrings.LocalizedStrings.MN(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    bool hasDetail3 = upperText.Contains(DocumentStrings.LocalizedStrings.Mn()) || upperText.Contains(DocumentStrings.LocalizedStrings.MO()) || upperText.Contains(DocumentStrings.LocalizedStrings.Mo()) || upperText.Contains(DocumentStrings.LocalizedStrings.MP());
                    if (!hasDetail3)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.CC(), DocumentStrings.LocalizedStrings.Mp(), DocumentStrings.LocalizedStrings.MQ(), DocumentStrings.LocalizedStrings.Mq(), DocumentStrings.LocalizedStrings.MR(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                }
                else if (formType == DocumentStrings.LocalizedStrings.bX())
                {
                    // bX() has no mode-dependent test. In this first detail group && binds
                    // tighter, so Mr(), MS() or lD() alone suffices, while lC() counts only
                    // together with Ms().
                    bool hasDetail1 = upperText.Contains(DocumentStrings.LocalizedStrings.Mr()) || upperText.Contains(DocumentStrings.LocalizedStrings.MS()) || upperText.Contains(DocumentStrings.LocalizedStrings.lD()) || upperText.Contains(DocumentStrings.LocalizedStrings.lC()) && upperText.Contains(DocumentStrings.LocalizedStrings.Ms());
                    if (!hasDetail1)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bX(), DocumentStrings.LocalizedStrings.MT(), DocumentStrings.LocalizedStrings.Mt(), DocumentStrings.LocalizedStrings.MU(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    // Same six-string group as the second CB() detail, reported with the Mu() code
                    // and MV() message and the shared lk() text.
                    bool hasDetail2 = upperText.Contains(DocumentStrings.LocalizedStrings.lg()) || upperText.Contains(DocumentStrings.LocalizedStrings.lH()) || upperText.Contains(DocumentStrings.LocalizedStrings.lh()) || upperText.Contains(DocumentStrings.LocalizedStrings.lI()) || upperText.Contains(DocumentStrings.LocalizedStrings.li()) || upperText.Contains(DocumentStrings.LocalizedStrings.lJ());
                    if (!hasDetail2)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bX(), DocumentStrings.LocalizedStrings.Mu(), DocumentStrings.LocalizedStrings.MV(), DocumentStrings.LocalizedStrings.lk(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    // The remaining detail groups are tested independently, so a text missing all
                    // of them gets one issue per group.
                    bool hasDetail3 = upperText.Contains(DocumentStrings.LocalizedStrings.Mv()) || upperText.Contains(DocumentStrings.LocalizedStrings.MW()) || upperText.Contains(DocumentStrings.LocalizedStrings.Mw()) || upperText.Contains(DocumentStrings.LocalizedStrings.MX());
                    if (!hasDetail3)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bX(), DocumentStrings.LocalizedStrings.Mx(), DocumentStrings.LocalizedStrings.MY(), DocumentStrings.LocalizedStrings.My(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    bool hasDetail4 = upperText.Contains(DocumentStrings.LocalizedStrings.MZ()) || upperText.Contains(DocumentStrings.LocalizedStrings.Mz()) || upperText.Contains(DocumentStrings.LocalizedStrings.mA()) || upperText.Contains(DocumentStrings.LocalizedStrings.ma()) || upperText.Contains(DocumentStrings.LocalizedStrings.mB()) || upperText.Contains(DocumentStrings.LocalizedStrings.mb());
                    if (!hasDetail4)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bX(), DocumentStrings.LocalizedStrings.mC(), DocumentStrings.LocalizedStrings.mc(), DocumentStrings.LocalizedStrings.mD(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    bool hasDetail5 = upperText.Contains(DocumentStrings.LocalizedStrings.md()) || upperText.Contains(DocumentStrings.LocalizedStrings.mE()) || upperText.Contains(DocumentStrings.LocalizedStrings.me()) || upperText.Contains(DocumentStrings.LocalizedStrings.mF());
                    if (!hasDetail5)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bX(), DocumentStrings.LocalizedStrings.mf(), DocumentStrings.LocalizedStrings.mG(), DocumentStrings.LocalizedStrings.mg(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    // This group's issue carries mk() in the slot where the other detail issues
                    // pass DG().
                    bool hasDetail6 = upperText.Contains(DocumentStrings.LocalizedStrings.mH()) || upperText.Contains(DocumentStrings.LocalizedStrings.mh()) || upperText.Contains(DocumentStrings.LocalizedStrings.mI()) || upperText.Contains(DocumentStrings.LocalizedStrings.mi());
                    if (!hasDetail6)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bX(), DocumentStrings.LocalizedStrings.mJ(), DocumentStrings.LocalizedStrings.mj(), DocumentStrings.LocalizedStrings.mK(), DocumentStrings.LocalizedStrings.mk(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    // Both marker groups must be present: at least one of mL() or ml(), and at
                    // least one of mM(), mm(), mN() or mn(). If either group is missing, a single
                    // issue is added and the table check is skipped.
                    bool hasFirstMarker = upperText.Contains(DocumentStrings.LocalizedStrings.mL()) || upperText.Contains(DocumentStrings.LocalizedStrings.ml());
                    bool hasSecondMarker = upperText.Contains(DocumentStrings.LocalizedStrings.mM()) || upperText.Contains(DocumentStrings.LocalizedStrings.mm()) || upperText.Contains(DocumentStrings.LocalizedStrings.mN()) || upperText.Contains(DocumentStrings.LocalizedStrings.mn());
                    if (!hasFirstMarker || !hasSecondMarker)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bX(), DocumentStrings.LocalizedStrings.mO(), DocumentStrings.LocalizedStrings.mo(), DocumentStrings.LocalizedStrings.mP(), DocumentStrings.LocalizedStrings.mp(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    else
                    {
                        // Tables are visited from last to first. Only the first visited table
                        // whose text contains mQ(), mq(), mR() or mr() is inspected, because the
                        // break after its cell loop ends the search.
                        for (int i = ((Microsoft.Office.Interop.Word._Document)document).Tables.Count; i >= 1; i--)
                        {
                            Microsoft.Office.Interop.Word.Table table = ((Microsoft.Office.Interop.Word._Document)document).Tables[i];
                            // A failure while reading one table skips that table and moves on to
                            // the next one toward the start of the document.
                            try
                            {
                                string tableText = table.Range.Text;
                                if (tableText.IndexOf(DocumentStrings.LocalizedStrings.mQ(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.mq(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.mR(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.mr(), System.StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    // Rows and columns are 1-based, and every row is walked across
                                    // the table's overall column count.
                                    for (int row = 1; row <= table.Rows.Count; row++)
                                    {
                                        for (int column = 1; column <= table.Columns.Count; column++)
                                        {
                                            try
                                            {
                                                // In tables with merged cells some row and column
                                                // pairs do not exist, and Cell throws for them. The
                                                // catch below skips just that position.
                                                Microsoft.Office.Interop.Word.Cell cell = table.Cell(row, column);
                                                // Each paragraph in the cell is compared whole
                                                // against the marker strings after cleaning and
                                                // trimming. A paragraph that is only a marker
                                                // qualifies; a longer phrase that contains one does
                                                // not.
                                                foreach (Microsoft.Office.Interop.Word.Paragraph cellParagraph in cell.Range.Paragraphs)
                                                {
                                                    string cellText = CleanText(cellParagraph.Range.Text).Trim();
                                                    string upperCellText = cellText.ToUpper();
                                                    if (upperCellText == DocumentStrings.LocalizedStrings.mL() || upperCellText == DocumentStrings.LocalizedStrings.mM() || upperCellText == DocumentStrings.LocalizedStrings.mm() || upperCellText == DocumentStrings.LocalizedStrings.mN() || upperCellText == DocumentStrings.LocalizedStrings.ml())
                                                    {
                                                        // A marker paragraph is reported when it has a
                                                        // letter that is not uppercase or no bold at all.
                                                        // The message is assembled from ms(), the uppercased
                                                        // marker and mT(), and the break limits each cell to
                                                        // one issue.
                                                        if (cellText != upperCellText || cellParagraph.Range.Font.Bold == 0)
                                                        {
                                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), cellText, DocumentStrings.LocalizedStrings.mS(), DocumentStrings.LocalizedStrings.ms() + upperCellText + DocumentStrings.LocalizedStrings.mT(), upperCellText + DocumentStrings.LocalizedStrings.mt(), cellText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                    // Reached once the first matching table has been fully
                                    // inspected, whether or not any issue was found in it.
                                    break;
                                }
                            }
                            catch { }
                        }
                    }
                }
                else if (formType == DocumentStrings.LocalizedStrings.bu())
                {
                    // For bu(), compact mode requires the mU() regex, and normal mode requires
                    // mw() or mX(). In either mode hasSpecialTerm adds a further issue, so a
                    // compact document containing LK() is reported here while a normal-mode one is
                    // not.
                    if (isCompact)
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(upperText, DocumentStrings.LocalizedStrings.mU()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.mu(), DocumentStrings.LocalizedStrings.LM(), DocumentStrings.LocalizedStrings.mV(), DocumentStrings.LocalizedStrings.mv(), DocumentStrings.LocalizedStrings.mW(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    else
                    {
                        if (!upperText.Contains(DocumentStrings.LocalizedStrings.mw()) && !upperText.Contains(DocumentStrings.LocalizedStrings.mX()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.mu(), DocumentStrings.LocalizedStrings.LM(), DocumentStrings.LocalizedStrings.mx(), DocumentStrings.LocalizedStrings.mY(), DocumentStrings.LocalizedStrings.my(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    if (hasSpecialTerm)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bu(), DocumentStrings.LocalizedStrings.mZ(), DocumentStrings.LocalizedStrings.mz(), DocumentStrings.LocalizedStrings.NA(), DocumentStrings.LocalizedStrings.MB(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                }
                else if (formType == DocumentStrings.LocalizedStrings.bv())
                {
                    // bv() has the same shape as bu(), with its own regex Na() and substrings ND()
                    // and Nd(). Its special-term issue shares the mZ() code and NA() text.
                    if (isCompact)
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(upperText, DocumentStrings.LocalizedStrings.Na()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.NB(), DocumentStrings.LocalizedStrings.LM(), DocumentStrings.LocalizedStrings.Nb(), DocumentStrings.LocalizedStrings.NC(), DocumentStrings.LocalizedStrings.Nc(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    else
                    {
                        if (!upperText.Contains(DocumentStrings.LocalizedStrings.ND()) && !upperText.Contains(DocumentStrings.LocalizedStrings.Nd()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.NB(), DocumentStrings.LocalizedStrings.LM(), DocumentStrings.LocalizedStrings.NE(), DocumentStrings.LocalizedStrings.Ne(), DocumentStrings.LocalizedStrings.NF(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    if (hasSpecialTerm)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bv(), DocumentStrings.LocalizedStrings.mZ(), DocumentStrings.LocalizedStrings.Nf(), DocumentStrings.LocalizedStrings.NA(), DocumentStrings.LocalizedStrings.MB(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                }

                // Section scan for the bt() title only. It bounds a region of the document, checks
                // clause and label formatting inside it, then gives its paragraphs roles to check
                // spacing and a blank line.
                if (isBaseTemplate)
                {
                    // By default the region runs to the end of the document's content.
                    int sectionEnd = ((Microsoft.Office.Interop.Word._Document)document).Content.End;
                    try
                    {
                        // The first table that starts after character position 250 and whose text
                        // contains any of the listed strings, ignoring case, cuts the region at
                        // that table's start. Tables starting at or before 250 never end it. If
                        // enumeration throws, the region keeps the end it had before the failure.
                        foreach (Microsoft.Office.Interop.Word.Table table in ((Microsoft.Office.Interop.Word._Document)document).Tables)
                        {
                            // Range.Start is a character offset from the start of the document, so
                            // this compares a position, not a table index.
                            if (table.Range.Start > 250)
                            {
                                string tableText = table.Range.Text;
                                if (tableText.IndexOf(DocumentStrings.LocalizedStrings.GM(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.BI(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.Bh(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.BK(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.fC(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.fB(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.fb(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.cL(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.cl(), System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    tableText.IndexOf(DocumentStrings.LocalizedStrings.cM(), System.StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    // Breaking here keeps the earliest qualifying table, in
                                    // enumeration order, as the boundary.
                                    sectionEnd = table.Range.Start;
                                    break;
                                }
                            }
                        }
                    }
                    catch { }

                    // Built once with IgnoreCase and reused by both passes. Group 1 of a match
                    // feeds the prefix test below.
                    System.Text.RegularExpressions.Regex clausePattern = new System.Text.RegularExpressions.Regex(DocumentStrings.LocalizedStrings.NG(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // Turns true at the first paragraph starting with Fw(), FW(), HC() or Hc().
                    // Once it is set, a paragraph beginning with any of the stop prefixes ends
                    // this pass.
                    bool markerFound = false;
                    int titleCount = 0;
                    foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in ((Microsoft.Office.Interop.Word._Document)document).Paragraphs)
                    {
                        // Paragraphs come in document order, so the first one at or past
                        // sectionEnd ends the pass.
                        if (paragraph.Range.Start >= sectionEnd) break;

                        string paragraphText = CleanText(paragraph.Range.Text).Trim();
                        // Empty paragraphs are skipped in both passes, so they neither stop the
                        // scan nor receive a role.
                        if (string.IsNullOrEmpty(paragraphText)) continue;
                        string upperParagraph = paragraphText.ToUpper();

                        // The stop test runs before the marker test, so the paragraph that sets
                        // markerFound cannot end the pass itself.
                        if (markerFound && (upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.BG()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.bY()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.bx()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.L()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.Ng()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.by()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.NH())))
                        {
                            break;
                        }

                        if (paragraphText.StartsWith(DocumentStrings.LocalizedStrings.Fw(), System.StringComparison.OrdinalIgnoreCase) ||
                            paragraphText.StartsWith(DocumentStrings.LocalizedStrings.FW(), System.StringComparison.OrdinalIgnoreCase) ||
                            paragraphText.StartsWith(DocumentStrings.LocalizedStrings.HC(), System.StringComparison.OrdinalIgnoreCase) ||
                            paragraphText.StartsWith(DocumentStrings.LocalizedStrings.Hc(), System.StringComparison.OrdinalIgnoreCase))
                        {
                            // Within this pass markerFound only ever changes from false to true.
                            markerFound = true;
                        }

                        if (paragraphText.Equals(DocumentStrings.LocalizedStrings.bt(), System.StringComparison.OrdinalIgnoreCase))
                        {
                            titleCount++;
                        }

                        // Each paragraph that matches the clause pattern gets indent, prefix, bold
                        // and italic checks. The reported spans start at the paragraph start and
                        // run for match.Length characters.
                        System.Text.RegularExpressions.Match match = clausePattern.Match(paragraphText);
                        if (match.Success)
                        {
                            // FirstLineIndent is in points and is converted to centimetres. The
                            // accepted window is 0.98 to 1.28 inclusive: an indent of 1.1 times
                            // PointsPerCentimetre gives 1.1 and passes, while 1.3 times is
                            // reported, with the value formatted through Ni().
                            float indentCm = paragraph.FirstLineIndent / WordDocumentFormatter.PointsPerCentimetre;
                            if (indentCm < 0.98f || indentCm > 1.28f)
                            {
                                // Issues from this pass carry NJ() or NO() and real start and end
                                // positions, so the reported span is the numbered prefix rather
                                // than -1.
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), paragraphText.Length > 15 ? paragraphText.Substring(0, 15) : paragraphText, DocumentStrings.LocalizedStrings.Nh(), DocumentStrings.LocalizedStrings.NI(), DocumentStrings.LocalizedStrings.GZ(), string.Format(DocumentStrings.LocalizedStrings.Ni(), indentCm), DocumentStrings.LocalizedStrings.NJ(), paragraph.Range.Start, paragraph.Range.Start + match.Length));
                            }

                            // Reports a clause whose text starts with GE(), then the captured
                            // group, then Ba(). This StartsWith is culture-sensitive and
                            // case-sensitive, unlike the regex.
                            if (paragraphText.StartsWith(DocumentStrings.LocalizedStrings.GE() + match.Groups[1].Value + DocumentStrings.LocalizedStrings.Ba()))
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), paragraphText.Length > 15 ? paragraphText.Substring(0, 15) : paragraphText, DocumentStrings.LocalizedStrings.Nj(), DocumentStrings.LocalizedStrings.NK(), DocumentStrings.LocalizedStrings.Nk(), paragraphText, DocumentStrings.LocalizedStrings.NJ(), paragraph.Range.Start, paragraph.Range.Start + match.Length));
                            }

                            try
                            {
                                // Builds a range over the first match.Length characters of the
                                // paragraph to read their font. If the range or a font read
                                // throws, the catch skips only these two checks.
                                Microsoft.Office.Interop.Word.Range numberRange = ((Microsoft.Office.Interop.Word._Document)document).Range(paragraph.Range.Start, paragraph.Range.Start + match.Length);
                                // Bold == 0 flags a number with no bold at all. Italic != 0 flags
                                // both fully and partly italic numbers, since mixed italic reads
                                // as wdUndefined.
                                if (numberRange.Font.Bold == 0)
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), paragraphText.Length > 15 ? paragraphText.Substring(0, 15) : paragraphText, DocumentStrings.LocalizedStrings.NL(), DocumentStrings.LocalizedStrings.Nl(), DocumentStrings.LocalizedStrings.cs(), DocumentStrings.LocalizedStrings.cT(), DocumentStrings.LocalizedStrings.NJ(), paragraph.Range.Start, paragraph.Range.Start + match.Length));
                                }
                                if (numberRange.Font.Italic != 0)
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), paragraphText.Length > 15 ? paragraphText.Substring(0, 15) : paragraphText, DocumentStrings.LocalizedStrings.NL(), DocumentStrings.LocalizedStrings.NM(), DocumentStrings.LocalizedStrings.KI(), DocumentStrings.LocalizedStrings.Dp(), DocumentStrings.LocalizedStrings.NJ(), paragraph.Range.Start, paragraph.Range.Start + match.Length));
                                }
                            }
                            catch { }
                        }

                        // The label check uses the static Regex.Match with Nm() and no options.
                        // Only the length of group 1 is used, measured from the paragraph start,
                        // and any italic in that span is reported with an excerpt of up to 10
                        // characters.
                        System.Text.RegularExpressions.Match labelMatch = System.Text.RegularExpressions.Regex.Match(paragraphText, DocumentStrings.LocalizedStrings.Nm());
                        if (labelMatch.Success)
                        {
                            try
                            {
                                Microsoft.Office.Interop.Word.Range labelRange = ((Microsoft.Office.Interop.Word._Document)document).Range(paragraph.Range.Start, paragraph.Range.Start + labelMatch.Groups[1].Length);
                                if (labelRange.Font.Italic != 0)
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), paragraphText.Length > 10 ? paragraphText.Substring(0, 10) : paragraphText, DocumentStrings.LocalizedStrings.NN(), DocumentStrings.LocalizedStrings.Nn(), DocumentStrings.LocalizedStrings.KI(), DocumentStrings.LocalizedStrings.Dp(), DocumentStrings.LocalizedStrings.NO(), paragraph.Range.Start, paragraph.Range.Start + labelMatch.Groups[1].Length));
                                }
                            }
                            catch { }
                        }
                    }

                    // A second pass over the same region assigns roles: the first exact bt()
                    // title, a subtitle after it, an intro, the first and last marker paragraphs,
                    // a closing paragraph and clause paragraphs. The else-if chain gives each
                    // paragraph at most one role, tested in this order.
                    Microsoft.Office.Interop.Word.Paragraph titleParagraph = null, subtitleParagraph = null, introParagraph = null, firstMarkerParagraph = null, lastMarkerParagraph = null, closingParagraph = null;
                    System.Collections.Generic.List<Microsoft.Office.Interop.Word.Paragraph> clauseParagraphs = new System.Collections.Generic.List<Microsoft.Office.Interop.Word.Paragraph>();

                    foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in ((Microsoft.Office.Interop.Word._Document)document).Paragraphs)
                    {
                        if (paragraph.Range.Start >= sectionEnd) break;

                        string paragraphText = CleanText(paragraph.Range.Text).Trim();
                        if (string.IsNullOrEmpty(paragraphText)) continue;
                        string upperParagraph = paragraphText.ToUpper();

                        // markerFound carries the value left by the first pass. If that pass saw a
                        // marker, this stop test applies from the first paragraph of this pass,
                        // not only after the marker.
                        if (markerFound && (upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.BG()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.bY()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.bx()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.L()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.Ng()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.by()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.NH())))
                        {
                            break;
                        }

                        // Only the first paragraph equal to bt() becomes the title; later equal
                        // ones fall through to the other branches.
                        if (upperParagraph == DocumentStrings.LocalizedStrings.bt() && titleParagraph == null)
                        {
                            titleParagraph = paragraph;
                        }
                        else if (titleParagraph != null && subtitleParagraph == null && !upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.Bd()) && !upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.No()) && !upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.CI()) && !upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.Cg()) && !upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.cm()) && !upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.BI()) && !upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.BK()) && !upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.Bh()) && !upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.BJ()))
                        {
                            // The subtitle is the first non-empty paragraph after the title that
                            // starts with none of the listed prefixes. A paragraph that does start
                            // with one of them is not taken as the subtitle and may become the
                            // intro instead.
                            subtitleParagraph = paragraph;
                        }
                        else if (introParagraph == null && (upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.CI()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.Cg()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.cm()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.BI()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.BK()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.Bh()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.BJ()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.r()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.NP()) || upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.Np())))
                        {
                            // The intro is the first paragraph starting with any of the listed
                            // prefixes. It can be found before the title, because this branch does
                            // not check titleParagraph.
                            introParagraph = paragraph;
                        }
                        else if (paragraphText.TrimStart('-', '–', '—', ' ', '\t').StartsWith(DocumentStrings.LocalizedStrings.Fw(), System.StringComparison.OrdinalIgnoreCase) ||
                                 paragraphText.TrimStart('-', '–', '—', ' ', '\t').StartsWith(DocumentStrings.LocalizedStrings.HC(), System.StringComparison.OrdinalIgnoreCase) ||
                                 paragraphText.TrimStart('-', '–', '—', ' ', '\t').StartsWith(DocumentStrings.LocalizedStrings.Hc(), System.StringComparison.OrdinalIgnoreCase))
                        {
                            // Marker paragraphs are recognized after stripping leading hyphens, en
                            // and em dashes, spaces and tabs. The first one sets
                            // firstMarkerParagraph, and every one updates lastMarkerParagraph.
                            if (firstMarkerParagraph == null)
                            {
                                firstMarkerParagraph = paragraph;
                            }
                            // With a single marker paragraph, that paragraph is both first and
                            // last.
                            lastMarkerParagraph = paragraph;
                        }
                        else if (upperParagraph.StartsWith(DocumentStrings.LocalizedStrings.Bm()) || (upperParagraph == DocumentStrings.LocalizedStrings.bt() && markerFound == true))
                        {
                            // Each later match overwrites closingParagraph, so the last paragraph
                            // that starts with Bm(), or equals bt() once markerFound is set, is
                            // the one kept.
                            closingParagraph = paragraph;
                        }
                        else if (clausePattern.IsMatch(paragraphText))
                        {
                            // Clause paragraphs are collected in order; the spacing rule uses only
                            // the first two.
                            clauseParagraphs.Add(paragraph);
                        }
                    }

                    // Counts adjacent role pairs in which the space after the first and the space
                    // before the second are both under 2.5 points. A pair with a missing role is
                    // skipped. Six pairs are tested, so the count ranges from 0 to 6.
                    int tightSpacingCount = 0;
                    if (titleParagraph != null && subtitleParagraph != null &&
                        titleParagraph.SpaceAfter < 2.5f && subtitleParagraph.SpaceBefore < 2.5f) tightSpacingCount++;
                    if (subtitleParagraph != null && introParagraph != null &&
                        subtitleParagraph.SpaceAfter < 2.5f && introParagraph.SpaceBefore < 2.5f) tightSpacingCount++;
                    if (introParagraph != null && firstMarkerParagraph != null &&
                        introParagraph.SpaceAfter < 2.5f && firstMarkerParagraph.SpaceBefore < 2.5f) tightSpacingCount++;
                    if (lastMarkerParagraph != null && closingParagraph != null &&
                        lastMarkerParagraph.SpaceAfter < 2.5f && closingParagraph.SpaceBefore < 2.5f) tightSpacingCount++;
                    // This pair compares the closing paragraph with the first clause paragraph, in
                    // that order.
                    if (closingParagraph != null && clauseParagraphs.Count > 0 &&
                        closingParagraph.SpaceAfter < 2.5f && clauseParagraphs[0].SpaceBefore < 2.5f) tightSpacingCount++;
                    if (clauseParagraphs.Count >= 2 &&
                        clauseParagraphs[0].SpaceAfter < 2.5f && clauseParagraphs[1].SpaceBefore < 2.5f) tightSpacingCount++;

                    // Two or more tight pairs raise a single issue, and only in compact mode.
                    // Example: a title and subtitle with 0 points on both sides, plus an intro
                    // with SpaceAfter 0 and a first marker with SpaceBefore 2, give a count of 2
                    // and one issue.
                    if (tightSpacingCount >= 2 && UserSettings.IsCompactMode())
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), DocumentStrings.LocalizedStrings.NQ(), DocumentStrings.LocalizedStrings.Nq(), DocumentStrings.LocalizedStrings.NR(), DocumentStrings.LocalizedStrings.Nr(), DocumentStrings.LocalizedStrings.NS(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }

                    // Needs both the intro and the first marker. It counts empty paragraphs that
                    // start strictly after the intro's start and before the first marker's start.
                    if (introParagraph != null && firstMarkerParagraph != null)
                    {
                        int blankCount = 0;
                        // Enumeration begins at the document's first paragraph and passes over
                        // everything up to the intro before counting.
                        foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in ((Microsoft.Office.Interop.Word._Document)document).Paragraphs)
                        {
                            if (paragraph.Range.Start > introParagraph.Range.Start)
                            {
                                // Paragraphs come in document order, so the count ends as soon as
                                // the first marker is reached.
                                if (paragraph.Range.Start >= firstMarkerParagraph.Range.Start) break;
                                string paragraphText = CleanText(paragraph.Range.Text).Trim();
                                if (string.IsNullOrEmpty(paragraphText))
                                {
                                    blankCount++;
                                }
                            }
                        }

                        // When no blank paragraph lies between them, the issue spans from the
                        // intro's start to the end of the first marker paragraph.
                        if (blankCount == 0)
                        {
                            string introText = CleanText(introParagraph.Range.Text).Trim();
                            // Excerpts here keep up to 25 characters of the intro text.
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), introText.Length > 25 ? introText.Substring(0, 25) : introText, DocumentStrings.LocalizedStrings.Ns(), DocumentStrings.LocalizedStrings.NT(), DocumentStrings.LocalizedStrings.kP(), DocumentStrings.LocalizedStrings.Nt(), DocumentStrings.LocalizedStrings.NU(), introParagraph.Range.Start, firstMarkerParagraph.Range.End));
                        }
                        else
                        {
                            // With at least one blank paragraph, an intro SpaceAfter above 3
                            // points is reported. For example, one blank line and SpaceAfter 6
                            // produce an issue showing 6 through the kr() format string, while
                            // exactly 3 passes.
                            if (introParagraph.SpaceAfter > 3f)
                            {
                                string introText = CleanText(introParagraph.Range.Text).Trim();
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), introText.Length > 25 ? introText.Substring(0, 25) : introText, DocumentStrings.LocalizedStrings.Ns(), DocumentStrings.LocalizedStrings.Nu(), DocumentStrings.LocalizedStrings.kR(), string.Format(DocumentStrings.LocalizedStrings.kr(), introParagraph.SpaceAfter), DocumentStrings.LocalizedStrings.NU(), introParagraph.Range.Start, introParagraph.Range.End));
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
