/*
 * Scans a Word document's paragraphs and appends formatting and wording records to a
 * caller-supplied list, returning nothing. A setup phase works out which table ranges to skip, a
 * late table used as a lower cut-off (signatureTable), the last paragraph holding content, and
 * header lines among the first 30 paragraphs together with the lines that follow them. A single
 * main loop over a snapshot of all paragraphs then runs text checks on each paragraph. Long or
 * body-like paragraphs also get layout checks whose thresholds depend on strict mode, and the loop
 * collects list items along the way. After the loop, the collected items get marker, italic and
 * ending-punctuation checks under one of three rule sets. Exceptions are caught rather than
 * thrown, either locally or by a catch-all around the whole body.
 */
namespace DocumentFormatting {
    public partial class DocumentChecker {
        /// <summary>
        /// Appends records to issues and returns nothing. isExcluded is a predicate on character
        /// positions; when null, one is built from the ranges of tables that IsTargetTable rejects.
        /// heading is passed only to IsClauseHeading, which picks the list rule set. The whole body
        /// sits in a catch-all, so an exception from any Word call ends the scan early and leaves
        /// the records already added in issues.
        /// </summary>
        private static void CollectFormattingIssues(Microsoft.Office.Interop.Word.Document document, System.Collections.Generic.List<RecordInfo> issues, System.Func<int, bool> isExcluded = null, string heading = null) {
            try {
                // A caller-supplied predicate is used as is, and the tables are then not consulted
                // for exclusion at all.
                if (isExcluded == null) {
                    var excludedRanges = new System.Collections.Generic.List<System.Tuple<int, int>>();
                    // If reading the tables fails partway, the ranges gathered before the failure
                    // are kept and the remaining tables are simply not excluded.
                    try {
                        // Word collections are 1-based, so the loop runs from 1 to Count
                        // inclusive.
                        for (int tableIndex = 1; tableIndex <= document.Tables.Count; tableIndex++) {
                            var table = document.Tables[tableIndex];
                            if (!IsTargetTable(table)) {
                                // Each range is stored as a pair of integer character positions,
                                // so the predicate below tests against these copies without
                                // calling into Word again.
                                excludedRanges.Add(System.Tuple.Create(table.Range.Start, table.Range.End));
                            }
                        }
                    } catch {
                    }
                    // The predicate scans every stored span on each call, and it is called for
                    // paragraphs in several loops below, so its cost grows with the number of
                    // tables times the number of paragraphs.
                    isExcluded = position => {
                        foreach (var span in excludedRanges) {
                            // The upper bound is exclusive, so a paragraph starting exactly at a
                            // table's End is not treated as inside that table.
                            if (position >= span.Item1 && position < span.Item2) {
                                return true;
                            }
                        }
                        return false;
                    };
                }
                // Filled during the main loop with paragraphs whose text starts with Fw() once
                // leading dashes and blanks are removed; these paragraphs are checked only after
                // the loop ends.
                var listItems = new System.Collections.Generic.List<Microsoft.Office.Interop.Word.Paragraph>();
                int endingCount = 0;
                // Stays null when no table qualifies. Every later use tests for null before it
                // reads the table's range.
                Microsoft.Office.Interop.Word.Table signatureTable = null;
                // Walks the tables from the last one backwards and stops at the first match, so
                // when several tables qualify, the one nearest the document end wins. A candidate
                // must be rejected by IsTargetTable, have at least two columns, and its cleaned,
                // upper-cased text must contain one of nine strings. A table that throws while it
                // is being read is skipped.
                for (int index = document.Tables.Count; index >= 1; index--) {
                    var candidate = document.Tables[index];
                    if (!IsTargetTable(candidate)) {
                        try {
                            if (candidate.Columns.Count >= 2) {
                                string tableText = CleanText(candidate.Range.Text).ToUpper();
                                if (tableText.Contains(DocumentStrings.LocalizedStrings.BI()) || tableText.Contains(DocumentStrings.LocalizedStrings.Cj()) || tableText.Contains(DocumentStrings.LocalizedStrings.Bh()) || tableText.Contains(DocumentStrings.LocalizedStrings.Bj()) || tableText.Contains(DocumentStrings.LocalizedStrings.fA()) || tableText.Contains(DocumentStrings.LocalizedStrings.fa()) || tableText.Contains(DocumentStrings.LocalizedStrings.fB()) || tableText.Contains(DocumentStrings.LocalizedStrings.fb()) || tableText.Contains(DocumentStrings.LocalizedStrings.fC())) {
                                    signatureTable = candidate;
                                    break;
                                }
                            }
                        } catch {
                        }
                    }
                }
                // Paragraphs that start at contentEnd minus 10 or later are ignored in the content
                // search and the main loop. With contentEnd at 500, a paragraph starting at 490 is
                // skipped and one starting at 489 is kept.
                int contentEnd = GetContentEnd(document);
                // The snapshot gives indexed access for the backward search, the header window and
                // the forward look-ups. It also holds the same objects that the main loop later
                // passes to IndexOf.
                var paragraphs = new System.Collections.Generic.List<Microsoft.Office.Interop.Word.Paragraph>();
                foreach (Microsoft.Office.Interop.Word.Paragraph documentParagraph in document.Paragraphs) {
                    paragraphs.Add(documentParagraph);
                }
                Microsoft.Office.Interop.Word.Paragraph lastContent = null;
                // Searches backwards for the last paragraph with real content. It must start
                // before the near-end cut-off, must not be excluded, must lie before
                // signatureTable when that exists, and must still have text after three strings
                // are removed and the rest is trimmed.
                for (int lastIndex = paragraphs.Count - 1; lastIndex >= 0; lastIndex--) {
                    var candidateParagraph = paragraphs[lastIndex];
                    var candidateRange = candidateParagraph.Range;
                    if (candidateRange.Start < contentEnd - 10) {
                        if (isExcluded(candidateRange.Start)) {
                            continue;
                        }
                        // A paragraph at or after the start of signatureTable never counts as the
                        // last content, so text below that table does not move the end.
                        if (!(signatureTable != null && candidateRange.Start >= signatureTable.Range.Start)) {
                            // A null Text is replaced with A() first, so Trim and the Length test
                            // never receive null.
                            string candidateText = candidateRange.Text != null ? candidateRange.Text.Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.A()).Trim() : DocumentStrings.LocalizedStrings.A();
                            if (candidateText.Length > 0) {
                                lastContent = candidateParagraph;
                                break;
                            }
                        }
                    }
                }
                // -1 means no content paragraph was found. Paragraph starts are never negative, so
                // the last-paragraph test in the ending check then never matches.
                int lastContentStart = lastContent != null ? lastContent.Range.Start : -1;
                // Holds the start positions of header lines and their followers. Any paragraph
                // whose start is in this set is exempt from the layout checks.
                var headerStarts = new System.Collections.Generic.HashSet<int>();
                // Only the first 30 paragraphs are examined, or all of them when there are fewer.
                // Excluded and blank paragraphs are passed over but still count toward the 30.
                for (int headIndex = 0; headIndex < System.Math.Min(paragraphs.Count, 30); headIndex++) {
                    var headParagraph = paragraphs[headIndex];
                    var headRange = headParagraph.Range;
                    if (isExcluded(headRange.Start)) {
                        continue;
                    }
                    string headText = CleanText(headRange.Text).Trim();
                    if (string.IsNullOrEmpty(headText)) {
                        continue;
                    }
                    string headUpper = headText.ToUpper();
                    // A header line either equals one of twenty strings or starts with Bm(). The
                    // comparison is made on the trimmed, upper-cased text.
                    bool isHeaderLine = headUpper == DocumentStrings.LocalizedStrings.bt() || headUpper.StartsWith(DocumentStrings.LocalizedStrings.Bm()) || headUpper == DocumentStrings.LocalizedStrings.CD() || headUpper == DocumentStrings.LocalizedStrings.bU() || headUpper == DocumentStrings.LocalizedStrings.bV() || headUpper == DocumentStrings.LocalizedStrings.bu() || headUpper == DocumentStrings.LocalizedStrings.bv() || headUpper == DocumentStrings.LocalizedStrings.bW() || headUpper == DocumentStrings.LocalizedStrings.bw() || headUpper == DocumentStrings.LocalizedStrings.bX() || headUpper == DocumentStrings.LocalizedStrings.bx() || headUpper == DocumentStrings.LocalizedStrings.bY() || headUpper == DocumentStrings.LocalizedStrings.by() || headUpper == DocumentStrings.LocalizedStrings.bZ() || headUpper == DocumentStrings.LocalizedStrings.bz() || headUpper == DocumentStrings.LocalizedStrings.Cd() || headUpper == DocumentStrings.LocalizedStrings.Fp() || headUpper == DocumentStrings.LocalizedStrings.CC() || headUpper == DocumentStrings.LocalizedStrings.CB() || headUpper == DocumentStrings.LocalizedStrings.Fn() || headUpper == DocumentStrings.LocalizedStrings.Ca();
                    if (isHeaderLine) {
                        headerStarts.Add(headRange.Start);
                        int followCount = 0;
                        // Also marks up to two non-empty paragraphs among the next five as header
                        // followers. For a header at index 3 it looks at indices 4 to 8. It stops
                        // early once a follower starts with fc() or fD(). Followers are not passed
                        // through isExcluded.
                        for (int followIndex = headIndex + 1; followIndex <= System.Math.Min(headIndex + 5, paragraphs.Count - 1); followIndex++) {
                            var follower = paragraphs[followIndex];
                            string followText = CleanText(follower.Range.Text).Trim();
                            if (string.IsNullOrEmpty(followText)) {
                                continue;
                            }
                            headerStarts.Add(follower.Range.Start);
                            followCount++;
                            if (followText.StartsWith(DocumentStrings.LocalizedStrings.fc()) || followText.StartsWith(DocumentStrings.LocalizedStrings.fD()) || followCount >= 2) {
                                break;
                            }
                        }
                    }
                }
                // Each of these four flags lets its kind of spacing record be added at most once
                // per call, however many paragraphs break the rule.
                bool spacingReported = false;
                bool legacySpacingReported = false;
                bool tightSpacingReported = false;
                bool legacyTightSpacingReported = false;
                // Counts consecutive qualifying paragraphs with tight spacing, and is reset by one
                // that has more room.
                int tightCount = 0;
                // Once set, this flag stays set, so no further list items are collected for the
                // rest of the scan.
                bool listEnded = false;
                foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in paragraphs) {
                    var range = paragraph.Range;
                    // Uses the same cut-off as the content search, so both agree on which
                    // paragraphs count.
                    if (range.Start >= contentEnd - 10) {
                        continue;
                    }
                    if (isExcluded(range.Start)) {
                        continue;
                    }
                    // rawText is kept for the fs() test further down. Every other check uses the
                    // cleaned text.
                    string rawText = paragraph.Range.Text;
                    if (string.IsNullOrEmpty(rawText)) {
                        continue;
                    }
                    string text = CleanText(rawText);
                    // A paragraph whose cleaned text is under three characters gets no checks at
                    // all, including the list, ending and punctuation checks.
                    if (text.Length < 3) {
                        continue;
                    }
                    string upper = text.ToUpper();
                    // A paragraph starting with Bm(), BN(), fd() or fE() closes the list when
                    // items have already been collected, or when it contains Ba() or starts with
                    // fe(). This runs before the list test below, so the paragraph that closes the
                    // list is never added to it.
                    if (upper == DocumentStrings.LocalizedStrings.Bm() || upper.StartsWith(DocumentStrings.LocalizedStrings.Bm()) || upper == DocumentStrings.LocalizedStrings.BN() || upper.StartsWith(DocumentStrings.LocalizedStrings.BN()) || text.StartsWith(DocumentStrings.LocalizedStrings.fd(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.fE(), System.StringComparison.OrdinalIgnoreCase)) {
                        if (listItems.Count > 0 || upper.Contains(DocumentStrings.LocalizedStrings.Ba()) || text.StartsWith(DocumentStrings.LocalizedStrings.fe(), System.StringComparison.OrdinalIgnoreCase)) {
                            listEnded = true;
                        }
                    }
                    // Leading hyphens, en and em dashes, spaces and tabs are stripped before the
                    // Fw() test, so a dash-prefixed item and a plain one are treated alike. The
                    // same stripped text feeds the exemption test later.
                    string leadTrimmed = text.TrimStart(new char[] { '-', '–', '—', ' ', '\t' });
                    if (!listEnded && leadTrimmed.StartsWith(DocumentStrings.LocalizedStrings.Fw(), System.StringComparison.OrdinalIgnoreCase)) {
                        listItems.Add(paragraph);
                    }
                    // Each of the four term checks first runs a case-insensitive IndexOf as a
                    // cheap gate, then runs its regex. Every regex match is reported unless it
                    // equals one of the two listed values. That comparison is ordinal and
                    // case-sensitive, so a match differing only in case is still reported. These
                    // records carry -1, -1 instead of a range.
                    if (text.IndexOf(DocumentStrings.LocalizedStrings.fF(), System.StringComparison.OrdinalIgnoreCase) >= 0) {
                        System.Text.RegularExpressions.MatchCollection firstTermMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.ff(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        foreach (System.Text.RegularExpressions.Match firstTermMatch in firstTermMatches) {
                            string firstTermValue = firstTermMatch.Value;
                            if (firstTermValue == DocumentStrings.LocalizedStrings.fG() || firstTermValue == DocumentStrings.LocalizedStrings.fg()) {
                                continue;
                            }
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), firstTermValue, DocumentStrings.LocalizedStrings.fH(), DocumentStrings.LocalizedStrings.fh(), DocumentStrings.LocalizedStrings.fG(), firstTermValue, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    // Follows the same gate, match and skip pattern as the check above, with its
                    // own strings. Its first skip value is also passed into the record.
                    if (text.IndexOf(DocumentStrings.LocalizedStrings.fI(), System.StringComparison.OrdinalIgnoreCase) >= 0) {
                        System.Text.RegularExpressions.MatchCollection secondTermMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.fi(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        foreach (System.Text.RegularExpressions.Match secondTermMatch in secondTermMatches) {
                            string secondTermValue = secondTermMatch.Value;
                            if (secondTermValue == DocumentStrings.LocalizedStrings.fJ() || secondTermValue == DocumentStrings.LocalizedStrings.fj()) {
                                continue;
                            }
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), secondTermValue, DocumentStrings.LocalizedStrings.fK(), DocumentStrings.LocalizedStrings.fk(), DocumentStrings.LocalizedStrings.fJ(), secondTermValue, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    if (text.IndexOf(DocumentStrings.LocalizedStrings.fL(), System.StringComparison.OrdinalIgnoreCase) >= 0) {
                        System.Text.RegularExpressions.MatchCollection thirdTermMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.fl(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        foreach (System.Text.RegularExpressions.Match thirdTermMatch in thirdTermMatches) {
                            string thirdTermValue = thirdTermMatch.Value;
                            if (thirdTermValue == DocumentStrings.LocalizedStrings.fM() || thirdTermValue == DocumentStrings.LocalizedStrings.fm()) {
                                continue;
                            }
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), thirdTermValue, DocumentStrings.LocalizedStrings.fN(), DocumentStrings.LocalizedStrings.fn(), DocumentStrings.LocalizedStrings.fM(), thirdTermValue, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    if (text.IndexOf(DocumentStrings.LocalizedStrings.fO(), System.StringComparison.OrdinalIgnoreCase) >= 0) {
                        System.Text.RegularExpressions.MatchCollection fourthTermMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.fo(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        foreach (System.Text.RegularExpressions.Match fourthTermMatch in fourthTermMatches) {
                            string fourthTermValue = fourthTermMatch.Value;
                            if (fourthTermValue == DocumentStrings.LocalizedStrings.Fh() || fourthTermValue == DocumentStrings.LocalizedStrings.fP()) {
                                continue;
                            }
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), fourthTermValue, DocumentStrings.LocalizedStrings.fp(), DocumentStrings.LocalizedStrings.fQ(), DocumentStrings.LocalizedStrings.Fh(), fourthTermValue, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }

                    try {
                        // Glossary terms are checked for every paragraph. An exception here is
                        // caught locally, so the paragraph's remaining checks still run.
                        var entries = GlossaryStore.GetRawEntries();
                        if (entries != null && entries.Count > 0) {
                            foreach (var entry in entries) {
                                if (string.IsNullOrEmpty(entry.Name())) {
                                    continue;
                                }
                                string name = entry.Name().Trim();
                                // Skips the four names already covered by the fixed term checks
                                // above, compared without regard to case.
                                if (name.Equals(DocumentStrings.LocalizedStrings.fG(), System.StringComparison.OrdinalIgnoreCase) || name.Equals(DocumentStrings.LocalizedStrings.fJ(), System.StringComparison.OrdinalIgnoreCase) || name.Equals(DocumentStrings.LocalizedStrings.fM(), System.StringComparison.OrdinalIgnoreCase) || name.Equals(DocumentStrings.LocalizedStrings.Fh(), System.StringComparison.OrdinalIgnoreCase)) {
                                    continue;
                                }
                                if (text.IndexOf(name, System.StringComparison.OrdinalIgnoreCase) >= 0) {
                                    // The name is regex-escaped so its characters match literally.
                                    // fq() is then replaced with Cu() in the escaped pattern, and
                                    // the result is wrapped in fR() and fr().
                                    string namePattern = System.Text.RegularExpressions.Regex.Escape(name).Replace(DocumentStrings.LocalizedStrings.fq(), DocumentStrings.LocalizedStrings.Cu());
                                    System.Text.RegularExpressions.MatchCollection nameMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.fR() + namePattern + DocumentStrings.LocalizedStrings.fr(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                    foreach (System.Text.RegularExpressions.Match nameMatch in nameMatches) {
                                        string found = nameMatch.Value;
                                        // A match identical to the glossary spelling is skipped,
                                        // and so is an all-uppercase match. Any other casing is
                                        // reported.
                                        if (found == name || found == found.ToUpper()) {
                                            continue;
                                        }
                                        // Suppresses a repeat record for the same name and found
                                        // text. It checks the whole issues list, including records
                                        // from earlier paragraphs and any records already there
                                        // when the method was called.
                                        bool duplicate = false;
                                        foreach (RecordInfo existing in issues) {
                                            if (existing.Label() == DocumentStrings.LocalizedStrings.fH() && existing.Description() == name && existing.Comment() == found) {
                                                duplicate = true;
                                                break;
                                            }
                                        }
                                        if (duplicate) {
                                            continue;
                                        }
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), found, DocumentStrings.LocalizedStrings.fH(), string.Format(DocumentStrings.LocalizedStrings.fS(), name), name, found, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                }
                            }
                        }
                    } catch {
                    }
                    // Tests rawText rather than the cleaned text. A matching paragraph is passed
                    // to CheckParagraph together with the same issues list.
                    if (rawText.Contains(DocumentStrings.LocalizedStrings.fs())) {
                        CheckParagraph(paragraph, issues);
                    }

                    // Only the first match of the case-sensitive ft() regex is examined. Groups 1
                    // and 2 are joined with fU() for the record, and later matches in the same
                    // paragraph are not looked at.
                    if (text.IndexOf(DocumentStrings.LocalizedStrings.fB(), System.StringComparison.OrdinalIgnoreCase) >= 0 || text.IndexOf(DocumentStrings.LocalizedStrings.fC(), System.StringComparison.OrdinalIgnoreCase) >= 0 || text.IndexOf(DocumentStrings.LocalizedStrings.fb(), System.StringComparison.OrdinalIgnoreCase) >= 0 || text.IndexOf(DocumentStrings.LocalizedStrings.fT(), System.StringComparison.OrdinalIgnoreCase) >= 0) {
                        System.Text.RegularExpressions.Match dateMatch = System.Text.RegularExpressions.Regex.Match(text, DocumentStrings.LocalizedStrings.ft(), System.Text.RegularExpressions.RegexOptions.None);
                        if (dateMatch.Success) {
                            string dateText = dateMatch.Value;
                            string firstPart = dateMatch.Groups[1].Value;
                            string secondPart = dateMatch.Groups[2].Value;
                            string dateSuggestion = firstPart + DocumentStrings.LocalizedStrings.fU() + secondPart;
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), dateText, DocumentStrings.LocalizedStrings.fu(), DocumentStrings.LocalizedStrings.fV(), dateSuggestion, dateText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    // A match adds a record built only from fixed strings, with nothing taken from
                    // the paragraph and no range, so every matching paragraph yields an identical
                    // record.
                    if (System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.fv())) {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), DocumentStrings.LocalizedStrings.fW(), DocumentStrings.LocalizedStrings.fw(), DocumentStrings.LocalizedStrings.fX(), DocumentStrings.LocalizedStrings.fx(), DocumentStrings.LocalizedStrings.fY(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    // Applies the same three removals and Trim as the content search, so the
                    // ending tests and lastContent agree on how the text ends.
                    string plainText = text.Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.A()).Trim();
                    bool hasEnding = false;
                    // Because && binds tighter than ||, the two negated tests after bl() qualify
                    // only bl(), and the two after GB() qualify only GB(). The endings bL(), fy(),
                    // fZ() and fz() count without conditions.
                    if (plainText.EndsWith(DocumentStrings.LocalizedStrings.bL()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.fy()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.fZ()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.fz()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.bl()) && !plainText.EndsWith(DocumentStrings.LocalizedStrings.GA()) && !plainText.EndsWith(DocumentStrings.LocalizedStrings.Ga()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.GB()) && !plainText.EndsWith(DocumentStrings.LocalizedStrings.Gb()) && !plainText.EndsWith(DocumentStrings.LocalizedStrings.GC())) {
                        hasEnding = true;
                    } else if (System.Text.RegularExpressions.Regex.IsMatch(plainText, DocumentStrings.LocalizedStrings.Gc())) {
                        hasEnding = true;
                    }
                    if (hasEnding) {
                        endingCount++;
                        bool nextHasMarker = false;
                        // IndexOf finds this exact object because the loop iterates the same list.
                        // The lookup is linear, so each qualifying paragraph costs one scan of the
                        // list.
                        int paragraphIndex = paragraphs.IndexOf(paragraph);
                        if (paragraphIndex >= 0) {
                            // Walks forward over later paragraphs, skipping those past the
                            // cut-off, excluded ones and blank ones. It stops at signatureTable or
                            // at a paragraph starting with one of eleven strings. nextHasMarker
                            // becomes true only if a Gd() match is found before such a stop; a
                            // paragraph that does not match does not end the search.
                            for (int nextIndex = paragraphIndex + 1; nextIndex < paragraphs.Count; nextIndex++) {
                                var nextRange = paragraphs[nextIndex].Range;
                                if (nextRange.Start >= contentEnd - 10) {
                                    continue;
                                }
                                if (isExcluded(nextRange.Start)) {
                                    continue;
                                }
                                if (signatureTable != null && nextRange.Start >= signatureTable.Range.Start) {
                                    break;
                                }
                                // A null Text becomes A() before CleanText, and the same three
                                // strings are removed as for plainText.
                                string nextText = CleanText(nextRange.Text ?? DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.A()).Trim();
                                if (string.IsNullOrEmpty(nextText)) {
                                    continue;
                                }
                                string nextUpper = nextText.ToUpper();
                                if (nextUpper.StartsWith(DocumentStrings.LocalizedStrings.fa()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.fC()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.fB()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.fb()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.fT()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.Bh()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.BI()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.BK()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.Bj()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.cm()) || nextUpper.StartsWith(DocumentStrings.LocalizedStrings.GD())) {
                                    break;
                                }
                                if (System.Text.RegularExpressions.Regex.IsMatch(nextText, DocumentStrings.LocalizedStrings.Gd())) {
                                    nextHasMarker = true;
                                    break;
                                }
                            }
                        }
                        bool hasSignatureBelow = false;
                        // Unlike the marker search, this scan applies no cut-off, exclusion or
                        // signatureTable stop. Any later paragraph starting with GE(), Ge() or
                        // GF(), ignoring case, sets the flag.
                        if (paragraphIndex >= 0) {
                            for (int laterIndex = paragraphIndex + 1; laterIndex < paragraphs.Count; laterIndex++) {
                                string laterText = CleanText(paragraphs[laterIndex].Range.Text ?? DocumentStrings.LocalizedStrings.A()).Trim();
                                if (laterText.StartsWith(DocumentStrings.LocalizedStrings.GE(), System.StringComparison.OrdinalIgnoreCase) || laterText.StartsWith(DocumentStrings.LocalizedStrings.Ge(), System.StringComparison.OrdinalIgnoreCase) || laterText.StartsWith(DocumentStrings.LocalizedStrings.GF(), System.StringComparison.OrdinalIgnoreCase)) {
                                    hasSignatureBelow = true;
                                    break;
                                }
                            }
                        }
                        string lower = text.ToLower();
                        // The lower-cased paragraph text is tested for ten phrases. The test uses
                        // text, not plainText.
                        bool hasClosingPhrase = lower.Contains(DocumentStrings.LocalizedStrings.Gf()) || lower.Contains(DocumentStrings.LocalizedStrings.GG()) || lower.Contains(DocumentStrings.LocalizedStrings.Gg()) || lower.Contains(DocumentStrings.LocalizedStrings.GH()) || lower.Contains(DocumentStrings.LocalizedStrings.Gh()) || lower.Contains(DocumentStrings.LocalizedStrings.GI()) || lower.Contains(DocumentStrings.LocalizedStrings.Gi()) || lower.Contains(DocumentStrings.LocalizedStrings.GJ()) || lower.Contains(DocumentStrings.LocalizedStrings.Gj()) || lower.Contains(DocumentStrings.LocalizedStrings.GK());
                        // The last content paragraph is always checked. Any other paragraph is
                        // checked when no Gd() marker follows it, or when no GE(), Ge() or GF()
                        // line follows and the paragraph either holds a closing phrase or sits in
                        // the last six positions of the snapshot. With 40 paragraphs, those
                        // positions are indices 34 to 39.
                        bool shouldCheckEnding = lastContentStart < 0 || paragraph.Range.Start != lastContentStart ? !nextHasMarker || !hasSignatureBelow && hasClosingPhrase || !hasSignatureBelow && paragraphIndex >= paragraphs.Count - 6 : true;
                        // A paragraph already ending with bL() is never reported. Otherwise only
                        // the endings fy(), fZ(), fz(), bl(), GB() or Gk() produce a record, so a
                        // paragraph that qualified through the Gc() regex alone, and ends with
                        // none of these, adds nothing.
                        if (shouldCheckEnding && !plainText.EndsWith(DocumentStrings.LocalizedStrings.bL())) {
                            if (plainText.EndsWith(DocumentStrings.LocalizedStrings.fy()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.fZ()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.fz()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.bl()) && !plainText.EndsWith(DocumentStrings.LocalizedStrings.bL()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.GB()) && !plainText.EndsWith(DocumentStrings.LocalizedStrings.bL()) || plainText.EndsWith(DocumentStrings.LocalizedStrings.Gk())) {
                                // This record carries -1, -1 and stores plainText, so the
                                // paragraph is identified by its text alone.
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), DocumentStrings.LocalizedStrings.bl(), DocumentStrings.LocalizedStrings.GL(), DocumentStrings.LocalizedStrings.Gl(), DocumentStrings.LocalizedStrings.bL(), plainText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                            }
                        }
                    }
                    // Exempt paragraphs skip every layout check. They are header lines and their
                    // followers found above, paragraphs passing the same Fw() test used for
                    // listItems (even after listEnded is set), and paragraphs starting with any of
                    // nine strings, ignoring case.
                    bool isExempt = headerStarts.Contains(paragraph.Range.Start) || leadTrimmed.StartsWith(DocumentStrings.LocalizedStrings.Fw(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.FV(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.Fv(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.GM(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.CF(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.FW(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.GE(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.Ge(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.GF(), System.StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.Gm(), System.StringComparison.OrdinalIgnoreCase);
                    // Evaluated afresh for every paragraph that reaches this line, so both calls
                    // run once per such paragraph.
                    bool strictMode = UserSettings.IsCompactMode() || HasCoverSection(document);
                    // Lets a paragraph of at least five characters reach the layout checks when
                    // one of three regexes matches. Only the first regex ignores case.
                    bool looksLikeBody = System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.GN(), System.Text.RegularExpressions.RegexOptions.IgnoreCase) || System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.Gn()) || System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.GO());
                    // Layout checks run for non-exempt paragraphs longer than 45 characters, or of
                    // five or more characters that look like body text. Several checks inside
                    // still require more than 45 characters.
                    if ((text.Length > 45 || looksLikeBody && text.Length >= 5) && !isExempt) {
                        if (strictMode) {
                            string trimmed = text.Trim();
                            // Font size is checked only for paragraphs over 45 characters that
                            // contain neither Go() nor GP() and are not wrapped as Gp() at the
                            // start and BW() at the end.
                            bool hasQuote = trimmed.Contains(DocumentStrings.LocalizedStrings.Go()) || trimmed.Contains(DocumentStrings.LocalizedStrings.GP());
                            bool isBracketed = trimmed.StartsWith(DocumentStrings.LocalizedStrings.Gp()) && trimmed.EndsWith(DocumentStrings.LocalizedStrings.BW());
                            if (text.Length > 45 && !hasQuote && !isBracketed) {
                                // GetFontSize receives 14f as its second argument, and a result of
                                // zero or less skips the check. Sizes from 13.5 to 15.5 inclusive
                                // pass, so 13.4 or 16 is reported.
                                float fontSize = GetFontSize(paragraph.Range, 14f);
                                if (fontSize > 0f) {
                                    if (fontSize < 13.5f || fontSize > 15.5f) {
                                        // Records from here on show at most the first 25
                                        // characters of the paragraph, so a 60-character paragraph
                                        // is shown as its first 25.
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.GQ(), DocumentStrings.LocalizedStrings.Gq(), DocumentStrings.LocalizedStrings.GR(), string.Format(DocumentStrings.LocalizedStrings.Gr(), fontSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                }
                            }
                            // Centered paragraphs skip the first-line indent check.
                            if (paragraph.Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter) {
                                // FirstLineIndent is in points, and dividing by
                                // WordDocumentFormatter.PointsPerCentimetre gives centimetres.
                                // Strict mode accepts 0.95 to 1.05 cm, so an indent of 1.1 times
                                // PointsPerCentimetre is reported. An indent of 1 pt or less,
                                // including zero or negative, is shown with GU() instead of a
                                // number.
                                float indentCm = paragraph.FirstLineIndent / WordDocumentFormatter.PointsPerCentimetre;
                                if (indentCm < 0.95f || indentCm > 1.05f) {
                                    // Unlike most records here, this one carries the paragraph's
                                    // Start and End, so it can point at a location in the
                                    // document.
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.GS(), DocumentStrings.LocalizedStrings.Gs(), DocumentStrings.LocalizedStrings.GT(), paragraph.FirstLineIndent <= 1f ? DocumentStrings.LocalizedStrings.GU() : string.Format(DocumentStrings.LocalizedStrings.Gt(), indentCm), DocumentStrings.LocalizedStrings.Gu(), paragraph.Range.Start, paragraph.Range.End));
                                }
                            }
                            if (text.Length > 45) {
                                // Strict spacing passes only with the Exactly rule at 17.5 to 22.5
                                // pt, and any other rule fails whatever its value. The first
                                // failing paragraph is reported, and the flag silences every later
                                // one.
                                bool spacingOk = paragraph.LineSpacingRule == Microsoft.Office.Interop.Word.WdLineSpacing.wdLineSpaceExactly && paragraph.LineSpacing >= 17.5f && paragraph.LineSpacing <= 22.5f;
                                if (!spacingOk && !spacingReported) {
                                    spacingReported = true;
                                    // Describes the current setting. Exactly shows the point value
                                    // and Single uses Gv(). Multiple shows LineSpacing divided by
                                    // 12, because Word stores multiple spacing in points with 12
                                    // per line, so 18 pt shows as 1.5. Any other rule falls back
                                    // to its enum name.
                                    string spacingText = paragraph.LineSpacingRule == Microsoft.Office.Interop.Word.WdLineSpacing.wdLineSpaceExactly ? string.Format(DocumentStrings.LocalizedStrings.GW(), paragraph.LineSpacing) : paragraph.LineSpacingRule == Microsoft.Office.Interop.Word.WdLineSpacing.wdLineSpaceSingle ? DocumentStrings.LocalizedStrings.Gv() : paragraph.LineSpacingRule == Microsoft.Office.Interop.Word.WdLineSpacing.wdLineSpaceMultiple ? string.Format(DocumentStrings.LocalizedStrings.GV(), paragraph.LineSpacing / 12f) : paragraph.LineSpacingRule.ToString();
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.Gw(), DocumentStrings.LocalizedStrings.GX(), DocumentStrings.LocalizedStrings.Gx(), spacingText, DocumentStrings.LocalizedStrings.Gu(), paragraph.Range.Start, paragraph.Range.End));
                                }
                            }
                        } else {
                            if (paragraph.Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter) {
                                // Non-strict mode accepts a wider indent band of 0.98 to 1.28 cm,
                                // again skipping centered paragraphs.
                                float legacyIndentCm = paragraph.FirstLineIndent / WordDocumentFormatter.PointsPerCentimetre;
                                if (legacyIndentCm < 0.98f || legacyIndentCm > 1.28f) {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.GY(), DocumentStrings.LocalizedStrings.Gy(), DocumentStrings.LocalizedStrings.GZ(), paragraph.FirstLineIndent <= 1f ? DocumentStrings.LocalizedStrings.GU() : string.Format(DocumentStrings.LocalizedStrings.Gt(), legacyIndentCm), DocumentStrings.LocalizedStrings.Gu(), paragraph.Range.Start, paragraph.Range.End));
                                }
                            }
                            // Reports Multiple spacing below 11 pt or above 18.5 pt, which is
                            // under about 0.92 or over about 1.54 lines. It also reports any
                            // Double spacing and Exactly spacing below 12 pt. This test has no
                            // 45-character requirement and, like the strict one, reports only
                            // once.
                            if (paragraph.LineSpacingRule == Microsoft.Office.Interop.Word.WdLineSpacing.wdLineSpaceMultiple && (paragraph.LineSpacing < 11f || paragraph.LineSpacing > 18.5f) || (paragraph.LineSpacingRule == Microsoft.Office.Interop.Word.WdLineSpacing.wdLineSpaceDouble || paragraph.LineSpacingRule == Microsoft.Office.Interop.Word.WdLineSpacing.wdLineSpaceExactly && paragraph.LineSpacing < 12f)) {
                                if (!legacySpacingReported) {
                                    legacySpacingReported = true;
                                    // The value shown is LineSpacing divided by 12, and the record
                                    // carries no range.
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.Gz(), DocumentStrings.LocalizedStrings.gA(), DocumentStrings.LocalizedStrings.ga(), string.Format(DocumentStrings.LocalizedStrings.gB(), paragraph.LineSpacing / 12f), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                }
                            }
                        }
                        // Only paragraphs that reach the layout checks affect tightCount. A
                        // qualifying paragraph with under 2.5 pt both before and after increments
                        // it, one with more space resets it, and skipped paragraphs leave it
                        // unchanged. The third tight paragraph in a run triggers the record.
                        if (paragraph.SpaceBefore < 2.5f && paragraph.SpaceAfter < 2.5f) {
                            tightCount++;
                            if (tightCount >= 3) {
                                // The strict and non-strict variants have separate once-only
                                // flags, so each can be reported at most once per call.
                                if (strictMode && !tightSpacingReported) {
                                    tightSpacingReported = true;
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.gb(), DocumentStrings.LocalizedStrings.gC(), DocumentStrings.LocalizedStrings.gc(), DocumentStrings.LocalizedStrings.gD(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                } else if (!strictMode && !legacyTightSpacingReported) {
                                    legacyTightSpacingReported = true;
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.gd(), DocumentStrings.LocalizedStrings.gE(), DocumentStrings.LocalizedStrings.gc(), DocumentStrings.LocalizedStrings.gD(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                }
                            }
                        } else {
                            tightCount = 0;
                        }
                        // Alignment has no once-only flag, so every qualifying paragraph that is
                        // not justified adds its own record.
                        if (paragraph.Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphJustify) {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.ge(), DocumentStrings.LocalizedStrings.gF(), DocumentStrings.LocalizedStrings.gf(), DocumentStrings.LocalizedStrings.gG(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                    if (string.IsNullOrEmpty(text) || text.Length < 2) {
                        continue;
                    }
                    // Each of the following regex checks reports every match, with a suggestion
                    // built from its groups. Here groups 1 and 2 are joined directly, so any part
                    // of the match outside both groups is left out of the suggestion.
                    var spaceBeforeMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.gg());
                    foreach (System.Text.RegularExpressions.Match spaceBeforeMatch in spaceBeforeMatches) {
                        string spaceText = spaceBeforeMatch.Value;
                        string spaceHead = spaceBeforeMatch.Groups[1].Value;
                        string spaceTail = spaceBeforeMatch.Groups[2].Value;
                        string spaceFix = spaceHead + spaceTail;
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), spaceText, DocumentStrings.LocalizedStrings.gH(), string.Format(DocumentStrings.LocalizedStrings.gh(), spaceTail, spaceText, spaceFix), spaceFix, spaceText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    // The suggestion keeps group 1 and appends gi(); the rest of the match is
                    // dropped.
                    var openMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.gI());
                    foreach (System.Text.RegularExpressions.Match openMatch in openMatches) {
                        string openText = openMatch.Value;
                        string openHead = openMatch.Groups[1].Value;
                        string openFix = openHead + DocumentStrings.LocalizedStrings.gi();
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), openText, DocumentStrings.LocalizedStrings.gH(), string.Format(DocumentStrings.LocalizedStrings.gJ(), openText, openFix), openFix, openText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    // The suggestion rebuilds the match from groups 1 and 2, then B(), then group
                    // 3.
                    var innerMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.gj());
                    foreach (System.Text.RegularExpressions.Match innerMatch in innerMatches) {
                        string innerText = innerMatch.Value;
                        string innerHead = innerMatch.Groups[1].Value;
                        string innerBody = innerMatch.Groups[2].Value;
                        string innerTail = innerMatch.Groups[3].Value;
                        string innerFix = innerHead + innerBody + DocumentStrings.LocalizedStrings.B() + innerTail;
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), innerText, DocumentStrings.LocalizedStrings.gK(), string.Format(DocumentStrings.LocalizedStrings.gk(), innerBody, innerText, innerFix), innerFix, innerText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    var bracketMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.gL());
                    foreach (System.Text.RegularExpressions.Match bracketMatch in bracketMatches) {
                        string bracketText = bracketMatch.Value;
                        string bracketOpen = bracketMatch.Groups[1].Value;
                        string bracketBody = bracketMatch.Groups[2].Value;
                        string bracketClose = bracketMatch.Groups[3].Value;
                        // A match is kept only when B() sits right after the opening group or
                        // right before the closing group; all others are skipped. The suggestion
                        // keeps both outer groups and trims the body between them.
                        if (!bracketText.StartsWith(bracketOpen + DocumentStrings.LocalizedStrings.B()) && !bracketText.EndsWith(DocumentStrings.LocalizedStrings.B() + bracketClose)) {
                            continue;
                        }
                        string bracketFix = bracketOpen + bracketBody.Trim() + bracketClose;
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), bracketText, DocumentStrings.LocalizedStrings.gl(), string.Format(DocumentStrings.LocalizedStrings.gM(), bracketText, bracketFix), bracketFix, bracketText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    var vowelMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.gm());
                    foreach (System.Text.RegularExpressions.Match vowelMatch in vowelMatches) {
                        string vowelText = vowelMatch.Value;
                        string vowelHead = vowelMatch.Groups[1].Value;
                        string vowelTail = vowelMatch.Groups[2].Value;
                        // The suggestion is group 1, gN(), group 2 and BW(), in that order.
                        string vowelFix = vowelHead + DocumentStrings.LocalizedStrings.gN() + vowelTail + DocumentStrings.LocalizedStrings.BW();
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), vowelText, DocumentStrings.LocalizedStrings.gn(), string.Format(DocumentStrings.LocalizedStrings.gO(), vowelText, vowelFix), vowelFix, vowelText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                    // This check is skipped for any paragraph containing go(), gP() or gp().
                    // Otherwise groups 1 and 2 are joined with B() between them.
                    if (!text.Contains(DocumentStrings.LocalizedStrings.go()) && !text.Contains(DocumentStrings.LocalizedStrings.gP()) && !text.Contains(DocumentStrings.LocalizedStrings.gp())) {
                        var joinMatches = System.Text.RegularExpressions.Regex.Matches(text, DocumentStrings.LocalizedStrings.gQ());
                        foreach (System.Text.RegularExpressions.Match joinMatch in joinMatches) {
                            string joinText = joinMatch.Value;
                            string joinHead = joinMatch.Groups[1].Value;
                            string joinTail = joinMatch.Groups[2].Value;
                            string joinFix = joinHead + DocumentStrings.LocalizedStrings.B() + joinTail;
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), joinText, DocumentStrings.LocalizedStrings.fw(), string.Format(DocumentStrings.LocalizedStrings.gq(), joinText, joinFix), joinFix, joinText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                    }
                }
                // The list items gathered in the loop get a second pass. IsClauseHeading picks the
                // clause rules; otherwise strict mode picks between the two remaining rule sets.
                // Every branch walks the items in document order and knows which one is last.
                if (listItems.Count > 0) {
                    bool isClause = IsClauseHeading(document, heading);
                    if (isClause) {
                        for (int itemIndex = 0; itemIndex < listItems.Count; itemIndex++) {
                            var item = listItems[itemIndex];
                            // The item text is cleaned, stripped of a() and b() and trimmed before
                            // every list test in this branch.
                            string itemText = CleanText(item.Range.Text).Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Trim();
                            // A clause item is reported when IsItalicParagraph says it is italic,
                            // and also when it starts with fD(), gT() or fc().
                            if (IsItalicParagraph(item)) {
                                string preview = itemText.Length > 25 ? itemText.Substring(0, 25) : itemText;
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), preview, DocumentStrings.LocalizedStrings.gR(), DocumentStrings.LocalizedStrings.gr(), DocumentStrings.LocalizedStrings.gS(), DocumentStrings.LocalizedStrings.gs(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                            }
                            if (itemText.StartsWith(DocumentStrings.LocalizedStrings.fD()) || itemText.StartsWith(DocumentStrings.LocalizedStrings.gT()) || itemText.StartsWith(DocumentStrings.LocalizedStrings.fc())) {
                                string markerPreview = itemText.Length > 25 ? itemText.Substring(0, 25) : itemText;
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), markerPreview, DocumentStrings.LocalizedStrings.gt(), DocumentStrings.LocalizedStrings.gU(), DocumentStrings.LocalizedStrings.gu(), markerPreview, DocumentStrings.LocalizedStrings.A(), -1, -1));
                            }
                            bool isLast = itemIndex == listItems.Count - 1;

                            // Ending punctuation is checked only when the list has more than one
                            // item, so a single clause item is never reported for its ending.
                            if (listItems.Count > 1) {
                                // When TryParseClause succeeds, only its body is examined;
                                // clauseEnd and clauseRest are not used in this branch.
                                bool parsed = TryParseClause(itemText, out string clauseBody, out char clauseEnd, out string clauseRest);
                                string content = parsed ? clauseBody.Trim() : itemText.Trim();

                                char lastChar = '\0';
                                // Finds the last meaningful character by skipping trailing
                                // whitespace, character 7 (Word's end-of-cell mark), straight
                                // quotes, and the right curly quotes U+201D and U+2019. Empty
                                // content, or content made only of these characters, leaves
                                // lastChar as '\0', which is then reported.
                                for (int charIndex = content.Length - 1; charIndex >= 0; charIndex--) {
                                    char current = content[charIndex];
                                    if (current != ' ' && current != '\t' && current != '\r' && current != '\n' && current != 7 && current != '"' && current != 8221 && current != 8217 && current != '\'') {
                                        lastChar = current;
                                        break;
                                    }
                                }

                                // Every item except the last must end with ';'.
                                if (!isLast) {
                                    if (lastChar != ';') {
                                        string tail = DocumentStrings.LocalizedStrings.A();
                                        // The record's excerpt is the gV() match when there is
                                        // one. Otherwise it is the last 15 characters of content
                                        // longer than 20 characters, or the whole content. A
                                        // 30-character content gives its last 15, and an
                                        // 18-character one is used whole.
                                        var tailMatch = System.Text.RegularExpressions.Regex.Match(content, DocumentStrings.LocalizedStrings.gV());
                                        if (tailMatch.Success) {
                                            tail = tailMatch.Value.Trim();
                                        } else {
                                            tail = content.Length > 20 ? content.Substring(content.Length - 15) : content;
                                        }
                                        // Trailing periods are removed before BB() is appended, so
                                        // an excerpt ending in '.' does not keep it.
                                        string fixedTail = tail.TrimEnd('.') + DocumentStrings.LocalizedStrings.BB();
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), tail, DocumentStrings.LocalizedStrings.gv(), DocumentStrings.LocalizedStrings.gW(), fixedTail, tail, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                } else {
                                    // The last item passes with '.', ';' or ','. The continue
                                    // statements move on to the next item, which here has the same
                                    // effect as ending this iteration.
                                    switch (lastChar) {
                                        case '.':
                                            continue;
                                        case ';':
                                            continue;
                                    }
                                    if (lastChar != ',') {
                                        // Uses the same 20/15 excerpt rule as above, and the
                                        // suggestion is the excerpt followed by gi().
                                        string endTail = content.Length > 20 ? content.Substring(content.Length - 15) : content;
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), endTail, DocumentStrings.LocalizedStrings.gv(), DocumentStrings.LocalizedStrings.gw(), endTail + DocumentStrings.LocalizedStrings.gi(), endTail, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                }
                            }
                        }
                    } else {
                        // Applies the same test as strictMode inside the main loop.
                        if (UserSettings.IsCompactMode() || HasCoverSection(document)) {
                            for (int itemIndex = 0; itemIndex < listItems.Count; itemIndex++) {
                                var item = listItems[itemIndex];
                                string itemText = CleanText(item.Range.Text).Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Trim();
                                bool isLast = itemIndex == listItems.Count - 1;
                                if (IsItalicParagraph(item)) {
                                    string preview = itemText.Length > 25 ? itemText.Substring(0, 25) : itemText;
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), preview, DocumentStrings.LocalizedStrings.gX(), DocumentStrings.LocalizedStrings.gx(), DocumentStrings.LocalizedStrings.gS(), DocumentStrings.LocalizedStrings.gs(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                }
                                // The marker test here is the reverse of the clause branch: an
                                // item is reported when it does not start with fD() or gT().
                                if (!itemText.StartsWith(DocumentStrings.LocalizedStrings.fD()) && !itemText.StartsWith(DocumentStrings.LocalizedStrings.gT())) {
                                    string markerPreview = itemText.Length > 25 ? itemText.Substring(0, 25) : itemText;
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), markerPreview, DocumentStrings.LocalizedStrings.gY(), DocumentStrings.LocalizedStrings.gy(), DocumentStrings.LocalizedStrings.gZ(), markerPreview, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                }
                                // Unlike the clause branch, there is no more-than-one-item guard,
                                // so a single item is judged by the last-item rules.
                                bool parsed = TryParseClause(itemText, out string clauseBody, out char clauseEnd, out string clauseRest);

                                if (!isLast) {
                                    // The ending is clauseEnd when parsing succeeds; otherwise it
                                    // is the raw last character of itemText, with no skipping of
                                    // quotes or marks. Empty text gives '\0', which is reported.
                                    char ending = parsed ? clauseEnd : (itemText.Length > 0 ? itemText[itemText.Length - 1] : '\0');
                                    if (ending != ';') {
                                        string tail = parsed ? clauseBody : itemText;
                                        // The excerpt keeps at most the last 25 characters, so a
                                        // 40-character tail becomes its characters 15 to 39.
                                        if (tail.Length > 25) {
                                            tail = tail.Substring(tail.Length - 25);
                                        }
                                        // The record text wraps the excerpt between HB() and Hb().
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), tail, DocumentStrings.LocalizedStrings.gz(), DocumentStrings.LocalizedStrings.HA(), DocumentStrings.LocalizedStrings.Ha(), DocumentStrings.LocalizedStrings.HB() + tail + DocumentStrings.LocalizedStrings.Hb(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                } else {
                                    char ending = parsed ? clauseEnd : (itemText.Length > 0 ? itemText[itemText.Length - 1] : '\0');

                                    bool followedByClosing = false;
                                    // Looks at the paragraph Word places right after the last
                                    // item, which is read directly and not filtered like the
                                    // snapshot. A null result or an exception leaves
                                    // followedByClosing false.
                                    try {
                                        var next = item.Next();
                                        if (next != null) {
                                            string nextText = CleanText(next.Range.Text).Trim();
                                            if (nextText.StartsWith(DocumentStrings.LocalizedStrings.HC(), System.StringComparison.OrdinalIgnoreCase) || nextText.StartsWith(DocumentStrings.LocalizedStrings.Hc(), System.StringComparison.OrdinalIgnoreCase)) {
                                                followedByClosing = true;
                                            }
                                        }
                                    } catch {
                                    }

                                    // If that next paragraph starts with HC() or Hc(), ignoring
                                    // case, the last item may end with ';' or '.'; otherwise only
                                    // '.' passes.
                                    if (followedByClosing) {
                                        if (ending != ';' && ending != '.') {
                                            string tail = parsed ? clauseBody : itemText;
                                            if (tail.Length > 25) {
                                                tail = tail.Substring(tail.Length - 25);
                                            }
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), tail, DocumentStrings.LocalizedStrings.gz(), DocumentStrings.LocalizedStrings.HD(), DocumentStrings.LocalizedStrings.Hd(), DocumentStrings.LocalizedStrings.HB() + tail + DocumentStrings.LocalizedStrings.HE(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                        }
                                    } else {
                                        if (ending != '.') {
                                            string tail = parsed ? clauseBody : itemText;
                                            if (tail.Length > 25) {
                                                tail = tail.Substring(tail.Length - 25);
                                            }
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), tail, DocumentStrings.LocalizedStrings.gz(), DocumentStrings.LocalizedStrings.He(), DocumentStrings.LocalizedStrings.HF(), DocumentStrings.LocalizedStrings.HB() + tail + DocumentStrings.LocalizedStrings.Hf(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                        }
                                    }
                                }
                            }
                        } else {
                            // The non-strict, non-clause rules follow the same structure as the
                            // strict branch with their own labels. Italic is required here rather
                            // than rejected, and the marker test matches the clause branch.
                            for (int itemIndex = 0; itemIndex < listItems.Count; itemIndex++) {
                                var item = listItems[itemIndex];
                                string itemText = CleanText(item.Range.Text).Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Trim();
                                bool isLast = itemIndex == listItems.Count - 1;
                                // Font.Italic is 0 only when no character is italic. Fully italic
                                // text gives -1 and mixed text gives wdUndefined, so only wholly
                                // non-italic items are reported.
                                if (item.Range.Font.Italic == 0) {
                                    string preview = itemText.Length > 25 ? itemText.Substring(0, 25) : itemText;
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), preview, DocumentStrings.LocalizedStrings.HG(), DocumentStrings.LocalizedStrings.Hg(), DocumentStrings.LocalizedStrings.gs(), DocumentStrings.LocalizedStrings.HH(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                }
                                // Items starting with fD(), gT() or fc() are reported, as in the
                                // clause branch.
                                if (itemText.StartsWith(DocumentStrings.LocalizedStrings.fD()) || itemText.StartsWith(DocumentStrings.LocalizedStrings.gT()) || itemText.StartsWith(DocumentStrings.LocalizedStrings.fc())) {
                                    string markerPreview = itemText.Length > 25 ? itemText.Substring(0, 25) : itemText;
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), markerPreview, DocumentStrings.LocalizedStrings.gt(), DocumentStrings.LocalizedStrings.Hh(), DocumentStrings.LocalizedStrings.gu(), markerPreview, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                }
                                bool parsed = TryParseClause(itemText, out string clauseBody, out char clauseEnd, out string clauseRest);

                                if (!isLast) {
                                    // Non-last items must end with ';', with the ending character
                                    // taken the same way as in the strict branch.
                                    char ending = parsed ? clauseEnd : (itemText.Length > 0 ? itemText[itemText.Length - 1] : '\0');
                                    if (ending != ';') {
                                        string tail = parsed ? clauseBody : itemText;
                                        if (tail.Length > 25) {
                                            tail = tail.Substring(tail.Length - 25);
                                        }
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), tail, DocumentStrings.LocalizedStrings.HI(), DocumentStrings.LocalizedStrings.Hi(), DocumentStrings.LocalizedStrings.HJ(), DocumentStrings.LocalizedStrings.HB() + tail + DocumentStrings.LocalizedStrings.Hb(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                } else {
                                    char ending = parsed ? clauseEnd : (itemText.Length > 0 ? itemText[itemText.Length - 1] : '\0');

                                    // The allowed ending for the last item depends on the
                                    // paragraph after it, exactly as in the strict branch.
                                    bool followedByClosing = false;
                                    try {
                                        var next = item.Next();
                                        if (next != null) {
                                            string nextText = CleanText(next.Range.Text).Trim();
                                            if (nextText.StartsWith(DocumentStrings.LocalizedStrings.HC(), System.StringComparison.OrdinalIgnoreCase) || nextText.StartsWith(DocumentStrings.LocalizedStrings.Hc(), System.StringComparison.OrdinalIgnoreCase)) {
                                                followedByClosing = true;
                                            }
                                        }
                                    } catch {
                                    }

                                    if (followedByClosing) {
                                        if (ending != ';' && ending != '.') {
                                            string tail = parsed ? clauseBody : itemText;
                                            if (tail.Length > 25) {
                                                tail = tail.Substring(tail.Length - 25);
                                            }
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), tail, DocumentStrings.LocalizedStrings.HI(), DocumentStrings.LocalizedStrings.HD(), DocumentStrings.LocalizedStrings.Hj(), DocumentStrings.LocalizedStrings.HB() + tail + DocumentStrings.LocalizedStrings.HE(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                        }
                                    } else {
                                        if (ending != '.') {
                                            string tail = parsed ? clauseBody : itemText;
                                            if (tail.Length > 25) {
                                                tail = tail.Substring(tail.Length - 25);
                                            }
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), tail, DocumentStrings.LocalizedStrings.HI(), DocumentStrings.LocalizedStrings.He(), DocumentStrings.LocalizedStrings.HK(), DocumentStrings.LocalizedStrings.HB() + tail + DocumentStrings.LocalizedStrings.Hf(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            } catch {
            }
        }
    }
}
