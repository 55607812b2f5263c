/*
 * Scans the text of a Word document line by line and appends suggested corrections to a shared
 * list of RecordInfo issues, without changing the document. First it normalizes the whole text and
 * narrows the alias, default, correction, member and type dictionaries to entries that occur
 * somewhere in it. Then each line passes through ordered stages: dictionary find/replace, regex
 * rules, member and type replacements, spacing, quote, operator, number and call patterns, and a
 * per-word spell check. One set of string keys, shared by all stages and lines, stops the same
 * finding from being reported twice. A per-line list of claimed character ranges lets most later
 * stages skip text that an earlier stage already reported.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using System.Text;
using System.Linq;
using System.Diagnostics;
using Word = Microsoft.Office.Interop.Word;
using System.Runtime.CompilerServices;
using Res = DocumentStrings.LocalizedStrings;


namespace DocumentFormatting
{
    public partial class ComponentManager
    {
        /// <summary>
        /// Adds new RecordInfo entries to issues in place and returns nothing; entries already in
        /// the list are kept and used as a skip list. Progress, when a callback is given, is
        /// reported only in the 30 to 90 band, so the caller owns the rest of the scale. Any
        /// exception ends the scan silently through the empty catch at the end, and every issue
        /// added before that point stays in the list.
        /// </summary>
        private static void FindTermIssues(Document document, List<RecordInfo> issues, bool strictMode, Action<string> log, Action<int, string> progress = null)
        {
            // A null document or list means there is nothing to read from or nothing to write to,
            // so the method returns before touching Word.
            if (document == null || issues == null) return;
            try
            {
                // The whole body is read once through COM, and every later step works on this
                // string snapshot; no Word ranges are touched after this.
                string text = document.Content.Text; // Lấy toàn bộ nội dung
                // Texts shorter than 10 characters are not scanned at all, so very short documents
                // never produce issues here.
                if (string.IsNullOrEmpty(text) || text.Length < 10) return;

                // Chuẩn hóa văn bản Unicode NFC
                text = text.Normalize(NormalizationForm.FormC);
                // Thay các ký tự khoảng trắng đặc biệt bằng dấu cách thường
                text = text.Replace('\u00A0', ' ').Replace('\u200B', ' ').Replace('\uFEFF', ' ');

                // lowerText is used only to pre-filter dictionary entries with Contains; the
                // per-line regex matching works on the original-case text.
                string lowerText = text.ToLower(); // Lowercase để tra cứu
                // seenKeys holds seeded term keys, per-position keys from each stage and per-word
                // keys, all compared without case, so two keys that differ only in letter case
                // count as one.
                HashSet<string> seenKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // HashSet tránh trùng

                // Thêm các từ đã có trong danh sách lỗi vào HashSet để tránh sinh hàng trùng
                foreach (var issue in issues)
                {
                    // Each existing issue with a non-empty Comment() seeds a key made from the
                    // Res.xW() prefix and the lowercased comment; stages A, B and D later skip any
                    // matched text whose key is already here, so terms listed before this call are
                    // not reported again anywhere in the document.
                    if (!string.IsNullOrEmpty(issue.Comment()))
                        seenKeys.Add(Res.xW() + issue.Comment().ToLower());
                }

                // --- Lấy Từ điển ---
                Dictionary<string, string> aliasMap = GlossaryStore.GetAliasMap();

                // --- Danh sách Find/Replace ---
                List<KeyValuePair<string, string>> findReplace = new List<KeyValuePair<string, string>>();

                // NGUỒN 1: Từ điển bí danh
                if (aliasMap != null && aliasMap.Count > 0)
                {
                    // This is a plain substring test on the whole document, so a key found inside
                    // a longer word still passes; whether it really matches is decided later by
                    // the per-line regex.
                    foreach (var entry in aliasMap)
                    {
                        if (lowerText.Contains(entry.Key.ToLower()))
                            findReplace.Add(new KeyValuePair<string, string>(entry.Key, entry.Value));
                    }
                }

                // NGUỒN 2: Từ điển mặc định
                foreach (var manualEntry in DefaultCorrections)
                {
                    // Default entries go through the same whole-document substring filter as the
                    // aliases, so pairs that cannot match anywhere are never tried on individual
                    // lines.
                    if (lowerText.Contains(manualEntry.Key.ToLower()))
                        findReplace.Add(manualEntry);
                }

                // NGUỒN 3: Từ điển sửa lỗi
                // Bỏ qua các từ đã có trong từ điển mặc định
                if (Corrections.Count > 0)
                {
                    // Keys that DefaultCorrections also contains, under its own comparer, are left
                    // out so the default pair is the only one tried for that key; after this loop
                    // findReplace is sorted with CompareByKeyLengthDescending.
                    foreach (var correctionEntry in Corrections)
                    {
                        if (!DefaultCorrections.ContainsKey(correctionEntry.Key) && lowerText.Contains(correctionEntry.Key.ToLower()))
                            findReplace.Add(correctionEntry);
                    }
                }

                // Sắp xếp danh sách Find
                findReplace.Sort(CompareByKeyLengthDescending);

                // Các mục thay thế theo thành viên
                List<KeyValuePair<string, string>> memberReplacements = new List<KeyValuePair<string, string>>();
                // Member keys are tested against the original text with OrdinalIgnoreCase, and
                // this list is not sorted, so part C walks it in MemberMap's enumeration order.
                foreach (var memberEntry in MemberMap)
                {
                    string memberKey = memberEntry.Key;
                    if (text.IndexOf(memberKey, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        memberReplacements.Add(memberEntry);
                    }
                }

                // Các mục thay thế theo kiểu
                List<KeyValuePair<string, string>> typeReplacements = new List<KeyValuePair<string, string>>();
                foreach (var typeEntry in TypeMap)
                {
                    if (text.IndexOf(typeEntry.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        typeReplacements.Add(typeEntry);
                    }
                }

                // Type pairs are sorted with CompareKeysByLength, a different comparer from the
                // one used for findReplace; in part D this order decides which of two overlapping
                // keys claims a range first.
                typeReplacements.Sort(CompareKeysByLength);

                // Tách nội dung thành các dòng (Paragraphs)
                string[] lines = text.Split(new[] { '\r', '\n', '\a' }, StringSplitOptions.RemoveEmptyEntries);
                // Lines come from splitting on CR, LF and the \a character that Word puts at the
                // end of table cells, with empty pieces dropped, so lineIndex is 1-based and
                // counts only non-empty pieces; it is not a paragraph number. It goes into keys
                // and progress text.
                int lineIndex = 0;
                int lineCount = lines.Length; // Tổng số dòng
                // The stopwatch starts after dictionary preparation, so the 60-second limit
                // measures only the line loop.
                Stopwatch stopwatch = Stopwatch.StartNew(); // Đồng hồ bấm giờ
                // The timeout question is asked at most once per call; after any answer it is not
                // shown again.
                bool timeoutAsked = false; // Đã hỏi người dùng khi quá lâu
                // Once set, skip mode stays on for the rest of the scan.
                bool skipMode = false; // Chỉ xử lý một phần số dòng nếu người dùng chọn No

                // --- Vòng lặp chính
                foreach (string line in lines)
                {
                    lineIndex++;
                    // The elapsed time is checked only at the start of each line, so one slow line
                    // can run well past 60 seconds before the prompt appears.
                    if (!timeoutAsked && stopwatch.ElapsedMilliseconds > 60000)
                    { // > 60s
                        timeoutAsked = true;
                        int percent = (int)((double)lineIndex / Math.Max(1, lineCount) * 100);
                        DialogResult answer = MessageBox.Show(
                            string.Format(Res.xw(), lineIndex, lineCount, percent),
                            Res.xX(),
                            MessageBoxButtons.YesNoCancel,
                            MessageBoxIcon.Question
                        );
                        // Cancel stops the scan and keeps the issues found so far. No turns on
                        // skip mode, after which only lines whose index divides by 3 (3, 6, 9, …)
                        // are checked, and skipped lines also send no progress. Yes continues
                        // normally.
                        if (answer == DialogResult.Cancel) break;
                        else if (answer == DialogResult.No) skipMode = true;
                    }

                    // Throttle UI update
                    if (skipMode && lineIndex % 3 != 0) continue;
                    // Progress is sent on even lines and on the last line. In skip mode the index
                    // must also divide by 3, so progress arrives only on multiples of 6 and
                    // possibly the final line.
                    if (progress != null && (lineIndex % 2 == 0 || lineIndex == lineCount))
                    {
                        int progressValue = 30 + (int)((double)lineIndex / Math.Max(1, lineCount) * 60);
                        progress(progressValue, string.Format(Res.xx(), lineIndex, lineCount));
                    }

                    // Each line gets the same space replacement and NFC normalization as the whole
                    // text, plus Trim, so match indexes below refer to this trimmed string.
                    string cleaned = line.Replace('\u00A0', ' ').Replace('\u200B', ' ').Replace('\uFEFF', ' ').Trim().Normalize(NormalizationForm.FormC);
                    // Lines with fewer than 3 characters after trimming are skipped but still
                    // count in lineIndex.
                    if (cleaned.Length < 3) continue;
                    // A line containing Res.E() ends the scan of the whole rest of the document
                    // (break), while a Res.cZ() line below only skips itself (continue).
                    if (cleaned.IndexOf(Res.E(), StringComparison.OrdinalIgnoreCase) >= 0) break;

                    if (cleaned.IndexOf(Res.cZ(), StringComparison.OrdinalIgnoreCase) >= 0) continue;

                    // Danh sách vùng đã xử lý (tránh lồng)
                    List<int[]> handledRanges = new List<int[]>();

                    // PHẦN A: NORMAL DICTIONARY (Find/Replace)
                    if (findReplace.Count > 0)
                    {
                        // Pairs run in the order set by the sort, and each reported match claims
                        // its range, so an earlier pair wins any overlap and later pairs lose
                        // matches inside that span.
                        foreach (var pair in findReplace)
                        {
                            string findText = pair.Key;
                            string replaceText = pair.Value;
                            // Pairs whose find and replace text differ only in case can never
                            // produce a report, so they are skipped before any regex is built.
                            if (string.Equals(findText, replaceText, StringComparison.OrdinalIgnoreCase)) continue;

                            // Chuyển từ thành Regex an toàn
                            string[] words = findText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            // Each space-separated word of the key is escaped so regex
                            // metacharacters in dictionary entries match literally. The words are
                            // joined with Res.Cu() and wrapped in Res.CU() and Res.CV(), so runs
                            // of spaces in the key have no effect on the pattern.
                            for (int i = 0; i < words.Length; i++)
                            {
                                words[i] = Regex.Escape(words[i]);
                            }
                            string pattern = Res.CU() + string.Join(Res.Cu(), words) + Res.CV();
                            // No RegexOptions are passed, unlike the rule loop, so any
                            // case-insensitivity here must come from the pattern itself.
                            var matches = Regex.Matches(cleaned, pattern);

                            foreach (Match match in matches)
                            {
                                int start = match.Index;
                                int end = match.Index + match.Length;

                                // Check overlap
                                bool overlaps = false;
                                foreach (var range in handledRanges)
                                {
                                    // Ranges are half-open [start, end). With a claimed range [4,
                                    // 9), a match over 8 to 12 overlaps because 8 < 9 and 12 > 4,
                                    // while one over 9 to 12 does not.
                                    if (start < range[1] && end > range[0]) { overlaps = true; break; }
                                }
                                if (overlaps) continue;

                                string found = match.Value;
                                // The replacement is passed through MatchCase with the matched
                                // text, so the suggestion is shaped by the casing of the text
                                // actually found.
                                string replacement = MatchCase(found, replaceText);

                                // A suggestion that differs from the match only in case is not
                                // reported.
                                if (string.Equals(found, replacement, StringComparison.OrdinalIgnoreCase)) continue;

                                // The key joins a prefix, the line index, the lowercased match and
                                // its index, so the same term at two positions or on two lines
                                // gives separate issues, while a repeat at the same spot is
                                // ignored.
                                string key = Res.xY() + lineIndex + Res.Pw() + found.ToLower() + Res.Pw() + match.Index;
                                // This whole-document check runs before the per-position key, so a
                                // term seeded from the existing issues is skipped on every line.
                                if (seenKeys.Contains(Res.xW() + found.ToLower())) continue; // Bỏ qua nếu đã xử lý từ này

                                if (!seenKeys.Contains(key))
                                {
                                    seenKeys.Add(key);
                                    // Claiming the range here is what lets later pairs and later
                                    // stages see this span as taken.
                                    handledRanges.Add(new int[] { start, end });

                                    // ContainsKey uses aliasMap's own comparer on the matched
                                    // text, so whether the alias wording is chosen depends on how
                                    // that dictionary compares case.
                                    bool fromAliasMap = aliasMap != null && aliasMap.ContainsKey(found);
                                    string description = fromAliasMap ? string.Format(Res.xZ(), found, replacement) : string.Format(Res.xy(), found, replacement);
                                    // All stages build RecordInfo the same way; only the third
                                    // argument, the description and the replacement change, and
                                    // the two trailing -1 values are passed by every stage.
                                    issues.Add(new RecordInfo(Res.bN(), found, Res.Px(), description, replacement, found, Res.A(), -1, -1));
                                }
                            }
                        }
                    }

                    // PHẦN B: TÌM LỖI THEO QUY TẮC
                    PatternRule<string, string, string>[] rules = {
                        new PatternRule<string, string, string>(Res.xz(), Res.pC(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Ya(), Res.Ub(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YB(), Res.qN(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yb(), Res.qN(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YC(), Res.qM(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yc(), Res.qM(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YD(), Res.Yd(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YE(), Res.Ye(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YF(), Res.Ye(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yf(), Res.UB(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YG(), Res.Qb(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yg(), Res.Qb(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YH(), Res.qO(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yh(), Res.YI(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yi(), Res.nD(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YJ(), Res.nD(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yj(), Res.pE(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YK(), Res.Yk(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YL(), Res.qP(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yl(), Res.qQ(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YM(), Res.Ym(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YN(), Res.Yn(), Res.YA()),
                        new PatternRule<string, string, string>(Res.YO(), Res.qX(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yo(), Res.YP(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yp(), Res.YQ(), Res.YA()),
                        new PatternRule<string, string, string>(Res.Yq(), Res.YR(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.YS(), Res.YR(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.Ys(), Res.Gh(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.YT(), Res.Yt(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.YU(), Res.pD(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.YV(), Res.Yv(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.YW(), Res.Yw(), Res.YX()),
                        new PatternRule<string, string, string>(Res.Yx(), Res.YY(), Res.Yy()),
                        new PatternRule<string, string, string>(Res.YZ(), Res.Qh(), Res.Yz()),
                        new PatternRule<string, string, string>(Res.yA(), Res.ya(), Res.Yz()),
                        new PatternRule<string, string, string>(Res.yB(), Res.yb(), Res.Yz()),
                        new PatternRule<string, string, string>(Res.yC(), Res.yc(), Res.Yz()),
                        new PatternRule<string, string, string>(Res.yD(), Res.yd(), Res.yE()),
                        new PatternRule<string, string, string>(Res.ye(), Res.QL(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yF(), Res.QL(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yf(), Res.yG(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yg(), Res.qh(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yH(), Res.qh(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yh(), Res.QP(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yI(), Res.QQ(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yi(), Res.QR(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yJ(), Res.QR(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yj(), Res.pv(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yK(), Res.pv(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yk(), Res.QS(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yL(), Res.QS(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yl(), Res.QT(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yM(), Res.QT(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.ym(), Res.yN(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yn(), Res.yO(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yo(), Res.yP(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yp(), Res.yQ(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yq(), Res.yR(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yr(), Res.yR(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yS(), Res.ys(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yT(), Res.yt(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yU(), Res.yu(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.yV(), Res.yu(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yv(), Res.yW(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yw(), Res.yX(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yx(), Res.yY(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yy(), Res.yZ(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.yz(), Res.ZA(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.Za(), Res.ZB(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.Cx(), Res.CY(), Res.Yr()),
                        new PatternRule<string, string, string>(Res.Zb(), Res.CY(), Res.Yu()),
                        new PatternRule<string, string, string>(Res.ZC(), Res.Zc(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zd(), Res.ZE(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Ze(), Res.ZF(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zf(), Res.ZG(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zg(), Res.ZH(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zh(), Res.ZI(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zi(), Res.ZJ(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zj(), Res.ZK(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zk(), Res.ZL(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zl(), Res.ZM(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zm(), Res.ZN(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zn(), Res.ZO(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zo(), Res.ZP(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zp(), Res.ZQ(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zq(), Res.ZR(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zr(), Res.ZS(), Res.ZD()),
                        new PatternRule<string, string, string>(Res.Zs(), Res.ZT(), Res.ZD())
                    };

                    // --- CHẠY REGEX THEO QUY TẮC ---
                    foreach (var rule in rules)
                    {
                        // The rules array is rebuilt for every line and matched with IgnoreCase;
                        // its order is the priority, because each reported match claims its range
                        // before the next rule runs.
                        var matches = Regex.Matches(cleaned, rule.Pattern(), RegexOptions.IgnoreCase);
                        foreach (Match match in matches)
                        {
                            int start = match.Index, end = match.Index + match.Length;
                            bool overlaps = false;
                            foreach (var range in handledRanges) { if (start < range[1] && end > range[0]) { overlaps = true; break; } }
                            if (overlaps) continue;

                            string found = match.Value;
                            string replacementTemplate = rule.Replacement();
                            // Each capture group g replaces the token Res.Zt() followed by g in
                            // the template. A group that did not take part in the match puts in an
                            // empty string, and tokens with no matching group stay as written.
                            for (int g = 1; g < match.Groups.Count; g++)
                            {
                                string token = Res.Zt() + g;
                                if (replacementTemplate.Contains(token)) replacementTemplate = replacementTemplate.Replace(token, match.Groups[g].Value);
                            }

                            // Case matching comes after group substitution, so the captured text
                            // is reshaped together with the rest of the template.
                            string replacement = MatchCase(found, replacementTemplate);
                            if (string.Equals(found, replacement, StringComparison.OrdinalIgnoreCase)) continue;

                            // Rule keys use their own Res.ZU() prefix, so a rule match at the same
                            // position as a dictionary match still gets a distinct key; the shared
                            // range list is what stops the overlap.
                            string key = Res.ZU() + lineIndex + Res.Pw() + found.ToLower() + Res.Pw() + match.Index;
                            if (seenKeys.Contains(Res.xW() + found.ToLower())) continue;

                            if (!seenKeys.Contains(key))
                            {
                                seenKeys.Add(key);
                                handledRanges.Add(new int[] { start, end });
                                // rule.Description() is formatted with the matched text as {0} and
                                // the replacement as {1}.
                                issues.Add(new RecordInfo(Res.bN(), found, Res.Px(), string.Format(rule.Description(), found, replacement), replacement, found, Res.A(), -1, -1));
                            }
                        }
                    }

                    // PHẦN C: THAY THẾ THEO THÀNH VIÊN
                    if (memberReplacements.Count > 0)
                    {
                        // Member matches have no overlap check, claim no range, skip the
                        // seeded-term check and report memberValue as given without MatchCase, so
                        // the same text can be reported here and also by another stage or another
                        // member entry.
                        foreach (var pair in memberReplacements)
                        {
                            string memberName = pair.Key;
                            string memberValue = pair.Value;
                            string pattern = Res.ZW() + Regex.Escape(memberName) + Res.CV(); // Check Word Boundary
                            var matches = Regex.Matches(cleaned, pattern);
                            foreach (Match match in matches)
                            {
                                string found = match.Value;
                                // Unlike other stages this key keeps found in its original case,
                                // but seenKeys ignores case, so the effect is the same.
                                string key = Res.Zw() + lineIndex + Res.Pw() + found + Res.Pw() + match.Index;
                                if (!seenKeys.Contains(key))
                                {
                                    seenKeys.Add(key);
                                    issues.Add(new RecordInfo(Res.bN(), found, Res.PY(), string.Format(Res.ZX(), found), memberValue, found, Res.A(), -1, -1));
                                }
                            }
                        }
                    }

                    // PHẦN D: THAY THẾ THEO KIỂU
                    if (typeReplacements.Count > 0)
                    {
                        // Part D repeats part A's pattern building and checks for type pairs;
                        // running after parts A to C, it only reports text those stages did not
                        // claim.
                        foreach (var pair in typeReplacements)
                        {
                            string findText = pair.Key;
                            string replaceText = pair.Value;
                            if (string.Equals(findText, replaceText, StringComparison.OrdinalIgnoreCase)) continue;

                            string[] words = findText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < words.Length; i++) words[i] = Regex.Escape(words[i]);
                            string pattern = Res.CU() + string.Join(Res.Cu(), words) + Res.CV();
                            var matches = Regex.Matches(cleaned, pattern);
                            foreach (Match match in matches)
                            {
                                int start = match.Index, end = match.Index + match.Length;
                                bool overlaps = false;
                                foreach (var range in handledRanges) { if (start < range[1] && end > range[0]) { overlaps = true; break; } }
                                if (overlaps) continue;

                                string found = match.Value;
                                string replacement = MatchCase(found, replaceText);
                                if (string.Equals(found, replacement, StringComparison.OrdinalIgnoreCase)) continue;

                                // Type keys use the Res.Zx() prefix, which part F also looks for
                                // when it decides whether a word on this line was already
                                // reported.
                                string key = Res.Zx() + lineIndex + Res.Pw() + found.ToLower() + Res.Pw() + match.Index;
                                if (seenKeys.Contains(Res.xW() + found.ToLower())) continue;

                                if (!seenKeys.Contains(key))
                                {
                                    seenKeys.Add(key);
                                    handledRanges.Add(new int[] { start, end });
                                    issues.Add(new RecordInfo(Res.bN(), found, Res.Py(), string.Format(Res.ZY(), found, replacement), replacement, found, Res.A(), -1, -1));
                                }
                            }
                        }
                    }

                    // PHẦN E: LỖI VỊ TRÍ DẤU CÁCH
                    var spacingMatches = Regex.Matches(cleaned, Res.Zy());
                    // For each Res.Zy() match the fix joins groups 1 and 2 and drops whatever the
                    // pattern matched between them.
                    foreach (Match match in spacingMatches)
                    {
                        int start = match.Index, end = match.Index + match.Length;
                        bool overlaps = false;
                        foreach (var range in handledRanges) { if (start < range[1] && end > range[0]) { overlaps = true; break; } }
                        if (overlaps) continue;
                        string found = match.Value;
                        string firstPart = match.Groups[1].Value;
                        string secondPart = match.Groups[2].Value;
                        string corrected = firstPart + secondPart;
                        string key = Res.ZZ() + lineIndex + Res.Pw() + found.ToLower() + Res.Pw() + match.Index;
                        if (!seenKeys.Contains(key))
                        {
                            seenKeys.Add(key);
                            handledRanges.Add(new int[] { start, end });
                            issues.Add(new RecordInfo(Res.bN(), found, Res.nU(), string.Format(Res.Zz(), secondPart, found, corrected), corrected, found, Res.A(), -1, -1));
                        }
                    }
                    // The second spacing pattern keeps group 1 and appends the fixed text
                    // Res.gi(), replacing the rest of the match.
                    var keywordSpacingMatches = Regex.Matches(cleaned, Res.zA());
                    foreach (Match match in keywordSpacingMatches)
                    {
                        int start = match.Index, end = match.Index + match.Length;
                        bool overlaps = false; foreach (var range in handledRanges) { if (start < range[1] && end > range[0]) { overlaps = true; break; } }
                        if (overlaps) continue;
                        string found = match.Value;
                        string leading = match.Groups[1].Value;
                        string corrected = leading + Res.gi();
                        string key = Res.za() + lineIndex + Res.Pw() + found.ToLower() + Res.Pw() + match.Index;
                        if (!seenKeys.Contains(key))
                        {
                            seenKeys.Add(key); handledRanges.Add(new int[] { start, end });
                            issues.Add(new RecordInfo(Res.bN(), found, Res.nU(), string.Format(Res.zB(), found, corrected), corrected, found, Res.A(), -1, -1));
                        }
                    }

                    var quoteMatches = Regex.Matches(cleaned, Res.gL());
                    foreach (Match match in quoteMatches)
                    {
                        string found = match.Value;
                        string opening = match.Groups[1].Value;
                        string inner = match.Groups[2].Value;
                        string closing = match.Groups[3].Value;

                        // Only matches with Res.B() right after the opening group or right before
                        // the closing group are reported; other quote matches are ignored without
                        // claiming a range.
                        bool spaceAfterOpening = found.StartsWith(opening + Res.B());
                        bool spaceBeforeClosing = found.EndsWith(Res.B() + closing);
                        if (spaceAfterOpening || spaceBeforeClosing)
                        {
                            int start = match.Index, end = match.Index + match.Length;
                            bool overlaps = false;
                            foreach (var range in handledRanges) { if (start < range[1] && end > range[0]) { overlaps = true; break; } }
                            if (overlaps) continue;
                            // The fix trims whitespace at both ends of the inner text, e.g. an
                            // inner part " text " becomes "text" between the same opening and
                            // closing.
                            string original = found;
                            // Bỏ khoảng trắng thừa ở hai đầu phần bên trong
                            string corrected = opening + inner.Trim() + closing;
                            string key = Res.zb() + lineIndex + Res.Pw() + original.ToLower() + Res.Pw() + match.Index;
                            if (!seenKeys.Contains(key))
                            {
                                seenKeys.Add(key); handledRanges.Add(new int[] { start, end });
                                issues.Add(new RecordInfo(Res.bN(), original, Res.zC(), string.Format(Res.zc(), original, corrected), corrected, original, Res.A(), -1, -1));
                            }
                        }
                    }
                    var operatorMatches = Regex.Matches(cleaned, Res.zD());
                    foreach (Match match in operatorMatches)
                    {
                        // The Res.go() test covers the whole line, not just the match, so when the
                        // line contains it, no operator match on that line is reported.
                        if (!cleaned.Contains(Res.go()))
                        {
                            int start = match.Index, end = match.Index + match.Length;
                            bool overlaps = false;
                            foreach (var range in handledRanges) { if (start < range[1] && end > range[0]) { overlaps = true; break; } }
                            if (overlaps) continue;
                            string found = match.Value;
                            string left = match.Groups[1].Value;
                            string right = match.Groups[2].Value;
                            // The fix puts Res.B() between the two captured sides and drops
                            // anything else the pattern matched between them.
                            string corrected = left + Res.B() + right;
                            string key = Res.zd() + lineIndex + Res.Pw() + found.ToLower() + Res.Pw() + match.Index;
                            if (!seenKeys.Contains(key))
                            {
                                seenKeys.Add(key);
                                handledRanges.Add(new int[] { start, end });
                                issues.Add(new RecordInfo(Res.bN(), found, Res.OB(), string.Format(Res.zE(), found, corrected), corrected, found, Res.A(), -1, -1));
                            }
                        }
                    }

                    var numberMatches = Regex.Matches(cleaned, Res.ze());
                    foreach (Match match in numberMatches)
                    {
                        int start = match.Index, end = match.Index + match.Length;
                        bool overlaps = false; foreach (var range in handledRanges) { if (start < range[1] && end > range[0]) { overlaps = true; break; } }
                        if (overlaps) continue;
                        string found = match.Value;
                        string firstPart = match.Groups[1].Value;
                        string operatorPart = match.Groups[2].Value;
                        string numberPart = match.Groups[3].Value;
                        // The fix keeps group 1 and the operator, then inserts Res.B() before the
                        // number group.
                        string corrected = firstPart + operatorPart + Res.B() + numberPart;
                        string key = Res.zF() + lineIndex + Res.Pw() + found.ToLower() + Res.Pw() + match.Index;
                        if (!seenKeys.Contains(key))
                        {
                            seenKeys.Add(key);
                            handledRanges.Add(new int[] { start, end });
                            issues.Add(new RecordInfo(Res.bN(), found, Res.zf(), string.Format(Res.zG(), operatorPart, found, corrected), corrected, found, Res.A(), -1, -1));
                        }
                    }

                    var callMatches = Regex.Matches(cleaned, Res.zg());
                    foreach (Match match in callMatches)
                    {
                        int start = match.Index, end = match.Index + match.Length;
                        bool overlaps = false; foreach (var range in handledRanges) { if (start < range[1] && end > range[0]) { overlaps = true; break; } }
                        if (overlaps) continue;
                        string found = match.Value;
                        string name = match.Groups[1].Value;
                        string argument = match.Groups[2].Value;
                        // The fix rebuilds the call as the name, Res.gN(), the argument and
                        // Res.BW(), dropping any other text the match held.
                        string corrected = name + Res.gN() + argument + Res.BW();
                        string key = Res.zH() + lineIndex + Res.Pw() + found.ToLower() + Res.Pw() + match.Index;
                        if (!seenKeys.Contains(key))
                        {
                            seenKeys.Add(key); handledRanges.Add(new int[] { start, end });
                            issues.Add(new RecordInfo(Res.bN(), found, Res.zh(), string.Format(Res.zI(), found, corrected), corrected, found, Res.A(), -1, -1));
                        }
                    }

                    // PHẦN F: KIỂM TRA TỪNG TỪ

                    var wordMatches = Regex.Matches(cleaned, Res.Zu());
                    // The loop uses an index instead of foreach so it can read the neighbouring
                    // matches that CorrectWord takes as context.
                    for (int wordIndex = 0; wordIndex < wordMatches.Count; wordIndex++)
                    {
                        Match match = wordMatches[wordIndex];
                        string word = match.Value.Normalize(NormalizationForm.FormC);
                        string lowerWord = word.ToLower();
                        // The neighbours are raw match values without NFC normalization, and they
                        // are null at the first and last word of the line.
                        string previousWord = wordIndex > 0 ? wordMatches[wordIndex - 1].Value : null;
                        string nextWord = wordIndex + 1 < wordMatches.Count ? wordMatches[wordIndex + 1].Value : null;

                        // A word goes on only if it is longer than one character, does not start
                        // with a digit, is not a known name, keyword or excluded word, contains
                        // none of the three Res tokens and does not match Res.Wj().
                        if (lowerWord.Length > 1 && !char.IsDigit(lowerWord[0]) && !KnownNames.Contains(lowerWord)
                            && !GlossaryStore.IsKeyword(lowerWord) && !IsExcludedWord(word)
                            && !word.Contains(Res.fD()) && !word.Contains(Res.Pw()) && !word.Contains(Res.ef())
                            && !Regex.IsMatch(word, Res.Wj()))
                        { // Filter Symbols
                            // Words equal to their upper-case form and at least 2 characters long
                            // are skipped; this also covers words that have no cased letters.
                            if (!(word == word.ToUpper() && word.Length >= 2))
                            {
                                // Check overlap
                                bool contained = false;
                                // This is a containment test, not an overlap test: a word only
                                // partly inside a claimed range is still checked.
                                foreach (var range in handledRanges) { if (match.Index >= range[0] && match.Index + match.Length <= range[1]) { contained = true; break; } }
                                if (contained) continue;

                                // Bỏ qua nếu từ đã được xử lý trên dòng này
                                bool duplicate = false;
                                // Every key in seenKeys is scanned for each word, so the cost
                                // grows with the number of findings. The test is a substring test,
                                // so a reported "catalog" on this line also suppresses the word
                                // "cat".
                                foreach (string seenKey in seenKeys)
                                {
                                    if (seenKey.StartsWith(Res.xY() + lineIndex + Res.Pw()) || seenKey.StartsWith(Res.ZU() + lineIndex + Res.Pw()) || seenKey.StartsWith(Res.zi() + lineIndex + Res.Pw()) || seenKey.StartsWith(Res.zJ() + lineIndex + Res.Pw()) || seenKey.StartsWith(Res.Zx() + lineIndex + Res.Pw()))
                                    {
                                        if (seenKey.Contains(lowerWord)) { duplicate = true; break; }
                                    }
                                }
                                if (duplicate) continue;//trùng rồi thì bỏ qua

                                // TrySuggestCorrection decides whether the word is flagged and
                                // gives the reason shown in the description; CorrectWord then
                                // builds the suggestion from the word and its neighbours.
                                if (TrySuggestCorrection(word, out string reason))
                                {
                                    string suggestion = CorrectWord(word, previousWord, nextWord); // Gợi ý sửa
                                    // When the suggestion equals the word apart from case,
                                    // continue skips the word-list check below as well.
                                    if (string.Equals(suggestion, word, StringComparison.OrdinalIgnoreCase)) continue;
                                    // This key has no line index, so the same word at the same
                                    // column on another line collides with it; in that case no
                                    // issue is added and the word falls through to the word-list
                                    // check.
                                    string localKey = Res.zj() + lowerWord + Res.Pw() + match.Index;
                                    if (!seenKeys.Contains(localKey))
                                    {
                                        seenKeys.Add(localKey);
                                        issues.Add(new RecordInfo(Res.bN(), word, Res.PZ(), string.Format(Res.zK(), reason, word, suggestion), suggestion, word, Res.A(), -1, -1));
                                        // After a spelling issue is added, the word-list check is
                                        // skipped so one word gives at most one report from this
                                        // stage.
                                        continue;
                                    }
                                }
                                // Words missing from LoadWordList() get a second chance at a
                                // suggestion, after the same symbol, all-caps and exclusion
                                // filters as above.
                                if (!LoadWordList().Contains(lowerWord) && !word.Contains(Res.fD()) && !word.Contains(Res.Pw()) && !word.Contains(Res.ef()) && !Regex.IsMatch(word, Res.Wj()))
                                {
                                    if (!(word == word.ToUpper() && word.Length >= 2))
                                    {
                                        if (!IsExcludedWord(word))
                                        {
                                            // Only words that match Res.WG() are passed to
                                            // CorrectWord on this path; others missing from the
                                            // word list are not reported.
                                            if (Regex.IsMatch(lowerWord, Res.WG()))
                                            {
                                                string globalSuggestion = CorrectWord(word, previousWord, nextWord);
                                                if (!string.Equals(globalSuggestion, word, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // The Res.zk() prefix keeps these keys apart from
                                                    // the spelling keys above, so one word at one
                                                    // position can get at most one issue from each path.
                                                    string globalKey = Res.zk() + lowerWord + Res.Pw() + match.Index;
                                                    if (!seenKeys.Contains(globalKey))
                                                    {
                                                        seenKeys.Add(globalKey);
                                                        issues.Add(new RecordInfo(Res.bN(), word, Res.Pz(), string.Format(Res.zL(), word, globalSuggestion), globalSuggestion, word, Res.A(), -1, -1));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { } // Nuốt lỗi
        }
    }
}
