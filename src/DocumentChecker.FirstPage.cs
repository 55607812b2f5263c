/*
 * Checks the first page of a Word document against formatting rules and adds each finding as a
 * RecordInfo to a list the caller passes in. AnalyzeFontSize turns a range's font size into a
 * FormatRule by comparing the size, rounded to half points, with an expected size.
 * CollectTermIssues scans one paragraph's text for wrong spellings and skips any text already
 * recorded as "Bỏ sót". HasCoverSection decides from keywords whether header checks apply.
 * CheckFirstPageLayout searches the first table, then the first 25 paragraphs, for the
 * organization name and document number. It hands the ranges it finds to CheckHeadingFormat,
 * FindTitleParagraph, CollectFormatIssues and CheckParagraphFormat. Most Word calls sit inside
 * try/catch, so a COM error silently drops a check instead of stopping the run.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;


namespace DocumentFormatting
{

    /// <summary>
    /// Lớp kiểm tra thể thức văn bản
    ///  - Phát hiện cỡ chữ từ nội dung văn bản
    ///  - Kiểm tra tên tổ chức, số văn bản, địa danh và ngày ban hành
    /// </summary>
    public partial class DocumentChecker
    {
        /// <summary>
        /// Hàm xác định cỡ chữ hiện tại của văn bản
        /// </summary>
        /// <param name="range"> Đối tượng Range để làm việc</param>
        /// <param name="expectedSize"> Cỡ chữ yêu cầu</param>
        /// <param name="location"> Vị trí phát hiện</param>
        /// <param name="source"> Nguồn của cỡ chữ yêu cầu</param>
        /// <returns></returns>
        public static FormatRule AnalyzeFontSize(Range range, float expectedSize, string location = "", string source = "Cấu hình cá nhân")
        {
            // Ratio keeps the expected size, Prefix the size text shown to the user, Weights the
            // detected sizes, IsStrict whether the size matches, and IsEnabled whether the size is
            // uniform. Label is filled only when a mismatch is reported.
            FormatRule rule = new FormatRule();
            rule.Ratio = expectedSize; // Lưu cỡ chữ yêu cầu
            rule.Suffix = $"Font đã chọn trong cấu hình cá nhân: {expectedSize}pt ({source})";

            rule.Weights = new List<float>(); // Khởi tạo danh sách cỡ chữ phát hiện được

            // With no range there is nothing to measure, so the rule reports a match at the
            // expected size and Weights stays empty.
            if (range == null)
            {
                rule.IsEnabled = true; // Giả định phần văn bản là chính xác
                rule.IsStrict = true; // Đánh dấu là chính xác
                rule.Prefix = $"{expectedSize}pt";
                return rule;
            }

            try
            {
                // Word returns a very large undefined value when a range mixes sizes; the upper
                // bound of 100 rejects it, and control moves on to the per-character pass.
                float size = range.Font.Size;

                if (size > 0 && size < 100) // Kiểm tra có cỡ chữ thống nhất không
                {
                    // Font được áp dụng cho toàn bộ đoạn văn bản
                    float rounded = (float)Math.Round(size * 2f) / 2f;
                    rule.Weights.Add(rounded);
                    rule.IsEnabled = true;
                    rule.Prefix = $"{rounded}pt";
                    // Rounded sizes are multiples of 0.5. So when expectedSize is also a multiple
                    // of 0.5, the 0.4 tolerance passes only an exact match: 13.5 against 14 fails.
                    rule.IsStrict = Math.Abs(rounded - expectedSize) <= 0.4f;

                    if (!rule.IsStrict)
                    {
                        // The location prefix is added only when location is non-empty, and the
                        // range text is trimmed before it is quoted.
                        rule.Label = $"Phát hiện {((!string.IsNullOrEmpty(location)) ? (location + ": ") : "")}Font chữ '{((range.Text != null) ? range.Text.Trim() : "")}' có font {rounded}pt. Nên đổi thành {expectedSize}pt theo {source}.";
                    }

                    return rule;
                }

                // Nếu toàn bộ đoạn không có font thống nhất, xét qua từng ký tự
                Dictionary<float, int> sizeCounts = new Dictionary<float, int>();
                // Every character visited is counted, including the ones skipped below, so only
                // the first 100 characters of the range are examined.
                int characterCount = 0;

                foreach (Range character in range.Characters)
                {
                    characterCount++;
                    if (characterCount > 100) // Giới hạn số ký tự phân tích (tối đa 100)
                    {
                        break;
                    }

                    string characterText = character.Text;
                    // Only letters and digits count. Spaces, punctuation and paragraph marks in
                    // another size therefore cannot produce a "nhiều fonts" result.
                    if (string.IsNullOrEmpty(characterText) || !char.IsLetterOrDigit(characterText[0]))
                    {
                        // Bỏ qua ký tự đặc biệt
                        continue;
                    }

                    float characterSize = character.Font.Size;
                    if (characterSize > 0 && characterSize < 100) // Kiểm tra có cỡ chữ hợp lệ không
                    {
                        float roundedCharacterSize = (float)Math.Round(characterSize * 2f) / 2f;
                        // Each distinct rounded size becomes a key. The keys alone become the
                        // detected sizes below.
                        if (!sizeCounts.ContainsKey(roundedCharacterSize))
                        {
                            sizeCounts[roundedCharacterSize] = 0;
                        }

                        sizeCounts[roundedCharacterSize]++;
                    }
                }

                // Nếu không phát hiện được cỡ chữ
                if (sizeCounts.Count == 0)
                {
                    // Không phát hiện được, sử dụng cỡ chữ mặc định
                    rule.IsEnabled = true; // Giả định phần văn bản là chính xác
                    // Reached when every examined character was skipped or had a size outside
                    // 0–100. The rule then reads as a match, the same as for a null range.
                    rule.IsStrict = true; // Đánh dấu là chính xác
                    rule.Prefix = $"{expectedSize}pt";
                    return rule;
                }

                // Sorting gives a stable order in the message, for example sizes 14 and 13 produce
                // the Prefix "13pt, 14pt (nhiều fonts)".
                List<float> sizes = new List<float>(sizeCounts.Keys);
                sizes.Sort(); // Sắp xếp theo thứ tự tăng dần
                rule.Weights = sizes;  // Lưu danh sách cỡ chữ phát hiện được

                // Kiểm tra xem có nhiều hơn một cỡ chữ được phát hiện hay không
                if (sizes.Count == 1)
                {
                    // Chỉ có 1 cỡ chữ
                    float singleSize = sizes[0];
                    // Same outcome as the uniform-range branch, except the size here comes only
                    // from letters and digits.
                    rule.IsEnabled = true; // Giả định phần văn bản là chính xác
                    rule.Prefix = $"{singleSize}pt";
                    rule.IsStrict = Math.Abs(singleSize - expectedSize) <= 0.4f; // Đánh dấu là có đúng cỡ chữ không
                    if (!rule.IsStrict)
                    {
                        rule.Label = $"Phát hiện {((!string.IsNullOrEmpty(location)) ? (location + ": ") : "")}Font chữ '{((range.Text != null) ? range.Text.Trim() : "")}' có font {singleSize}pt. Nên đổi thành {expectedSize}pt theo {source}.";
                    }
                }
                else
                {
                    // Có nhiều hơn một cỡ chữ được phát hiện (không chính xác)
                    rule.IsEnabled = false; // Phần văn bản không thống nhất
                    // Two or more sizes always fail, even when one of them equals expectedSize.
                    // The Label is always set on this path.
                    rule.IsStrict = false; // Đánh dấu là không đúng cỡ chữ
                    List<string> parts = new List<string>();
                    foreach (float detectedSize in sizes)
                    {
                        parts.Add($"{detectedSize}pt");
                    }

                    // The Prefix lists the detected sizes in ascending order, separated by commas.
                    rule.Prefix = string.Join(", ", parts) + " (nhiều fonts)";
                    rule.Label = $"Phát hiện {((!string.IsNullOrEmpty(location)) ? (location + ": ") : "")}Font chữ '{((range.Text != null) ? range.Text.Trim() : "")}' có {rule.Prefix}. Nên thống nhất font {expectedSize}pt theo {source}.";
                }

                return rule;
            }
            catch
            {
                // Any COM failure while reading sizes is reported as a match at the expected size.
                // A broken range therefore never yields a font complaint.
                rule.IsEnabled = true; // Giả định phần văn bản là chính xác
                rule.IsStrict = true; // Đánh dấu là chính xác
                rule.Prefix = $"{expectedSize}pt";
                return rule;
            }
        }


        /// <summary>
        /// Hàm phát hiện các thuật ngữ viết chưa đúng trong văn bản
        /// </summary>
        /// <param name="text"> văn bản cần phát hiện </param>
        /// <param name="paragraph"> đoạn văn bản cần phát hiện</param>
        /// <param name="results"> danh sách kết quả phát hiện </param>
        public static void CollectTermIssues(string text, Paragraph paragraph, List<RecordInfo> results)
        {
            // Returns with no records when there is no text, paragraph or list to work with.
            if (string.IsNullOrEmpty(text) || paragraph == null || results == null)
            {
                return;
            }

            // The lowered copy serves the cheap Contains pre-check for default corrections and the
            // test for the short word. Regex matching elsewhere runs on the original text.
            string lowerText = text.ToLower();

            // Phát hiện theo Dictionary
            Dictionary<string, string> aliasMap = GlossaryStore.GetAliasMap();
            // Each alias-map key is a text to search for, and its value is the suggested
            // replacement passed to MatchCase.
            if (aliasMap != null && aliasMap.Count > 0)
            {
                foreach (KeyValuePair<string, string> entry in aliasMap)
                {
                    string key = entry.Key.Trim();
                    string value = entry.Value.Trim();
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    {
                        // The key is split on spaces and each word is escaped. Characters such as
                        // "." or "(" in a glossary entry are then matched literally.
                        string[] words = key.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < words.Length; i++)
                        {
                            words[i] = Regex.Escape(words[i]);
                        }

                        // For a key "v v", the pattern becomes (?<!\r|\n)\bv[\s\.]*v\b, which
                        // matches "v v", "v.v" and "vv". No RegexOptions are passed, so this match
                        // is case-sensitive.
                        string pattern = "(?<!\\r|\\n)\\b" + string.Join("[\\s\\.]*", words) + "\\b"; // [\s\.]* cho phép có khoảng trắng hoặc dấu chấm giữa các từ
                        MatchCollection matches = Regex.Matches(text, pattern);
                        foreach (Match found in matches)
                        {
                            string original = found.Value;
                            // The suggestion is compared ignoring case, so a match that differs
                            // from it only in letter case produces no record.
                            string corrected = ComponentManager.MatchCase(original, value);
                            if (!string.Equals(original, corrected, StringComparison.OrdinalIgnoreCase))
                            {
                                bool exists = false;
                                // A linear scan over every record already in the list, including
                                // records from earlier paragraphs. The same wrong text is
                                // therefore reported once per list, not once per paragraph.
                                foreach (RecordInfo record in results)
                                {
                                    if (record.Label() == "Bỏ sót" && string.Equals(record.Comment(), original, StringComparison.OrdinalIgnoreCase))
                                    {
                                        exists = true;
                                        break;
                                    }
                                }

                                if (!exists)
                                {
                                    // Start and end come from the whole paragraph range, not from
                                    // the position of the match inside it.
                                    results.Add(new RecordInfo("Thể thức", original, "Bỏ sót", $"'{original}': Nên đổi thành '{corrected}'.", corrected, original, "", paragraph.Range.Start, paragraph.Range.End));
                                }
                            }
                        }
                    }
                }
            }

            // Case-insensitive match on spelling variants of the seal phrase. Only the first match
            // in the text is considered.
            Match markMatch = Regex.Match(text, "d[aấầ]u m[aậ]t nh[aấầậóỏớợpử]?|đ[^\\.\\,\\:\\;]*D[aấâầ]u m[aậ]t", RegexOptions.IgnoreCase);
            if (markMatch.Success)
            {
                string markText = markMatch.Value;
                // Same duplicate rule as above: the phrase is skipped if a "Bỏ sót" record already
                // has this text as its comment.
                string markCorrected = ComponentManager.MatchCase(markText, "Dấu mật");

                bool markExists = false;
                foreach (RecordInfo record in results)
                {
                    if (record.Label() == "Bỏ sót" && string.Equals(record.Comment(), markText, StringComparison.OrdinalIgnoreCase))
                    {
                        markExists = true;
                        break;
                    }
                }

                if (!markExists)
                {
                    results.Add(new RecordInfo("Thể thức", markText, "Bỏ sót", $"'{markText}': Nên đổi thành '{markCorrected}'.", markCorrected, markText, "", paragraph.Range.Start, paragraph.Range.End));
                }
            }

            // DefaultCorrections is a second map with the same key-to-replacement role as the
            // glossary alias map, and is handled the same way.
            if (ComponentManager.DefaultCorrections != null && ComponentManager.DefaultCorrections.Count > 0)
            {
                foreach (KeyValuePair<string, string> correction in ComponentManager.DefaultCorrections)
                {
                    // The lowered Contains test skips building a regex for keys that cannot
                    // appear. The regex that follows is still case-sensitive, so passing this test
                    // does not guarantee a match.
                    if (lowerText.Contains(correction.Key.ToLower()))
                    {
                        string[] correctionWords = correction.Key.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < correctionWords.Length; j++)
                        {
                            correctionWords[j] = Regex.Escape(correctionWords[j]);
                        }

                        // Same word-by-word pattern as the glossary pass: dots or whitespace may
                        // sit between the words.
                        string correctionPattern = "(?<!\\r|\\n)\\b" + string.Join("[\\s\\.]*", correctionWords) + "\\b";
                        MatchCollection correctionMatches = Regex.Matches(text, correctionPattern);
                        foreach (Match correctionMatch in correctionMatches)
                        {
                            string original = correctionMatch.Value;
                            string corrected = ComponentManager.MatchCase(original, correction.Value);
                            if (!string.Equals(original, corrected, StringComparison.OrdinalIgnoreCase))
                            {
                                bool exists = false;
                                foreach (RecordInfo record in results)
                                {
                                    if (record.Label() == "Bỏ sót" && string.Equals(record.Comment(), original, StringComparison.OrdinalIgnoreCase))
                                    {
                                        exists = true;
                                        break;
                                    }
                                }

                                if (!exists)
                                {
                                    results.Add(new RecordInfo("Thể thức", original, "Bỏ sót", $"'{original}': Nên đổi thành '{corrected}'.", corrected, original, "", paragraph.Range.Start, paragraph.Range.End));
                                }
                            }
                        }
                    }
                }
            }


            // Only a whole word "đen" or "đe" matches, so "đến" itself, longer words such as "đem"
            // and text across words are not reported. The check is skipped for any paragraph
            // containing "đề nghị" or "đén".
            if (Regex.IsMatch(lowerText, "\\bđ(en|e)\\b"))
            {
                // Paragraphs containing either of these phrases skip the short-word check
                // completely, even if a separate bare "đen" occurs elsewhere in them.
                if (!lowerText.Contains("đề nghị") && !lowerText.Contains("đén"))
                {
                    bool toExists = false;
                    foreach (RecordInfo record in results)
                    {
                        // Suppression here is broader than in the other passes. Any "Bỏ sót"
                        // record whose comment contains "đến" blocks a new one, so the list holds
                        // at most one such record.
                        if (record.Label() == "Bỏ sót" && record.Comment().IndexOf("đến", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            toExists = true;
                            break;
                        }
                    }

                    if (!toExists)
                    {
                        // The match is re-run on the original text with IgnoreCase to recover the
                        // writer's casing. The lowered test above guarantees that a match exists.
                        Match toMatch = Regex.Match(text, "\\bđ(en|e)\\b", RegexOptions.IgnoreCase);
                        string toText = toMatch.Value;
                        // The replacement follows the casing: "ĐEN" (all upper) → "ĐẾN", "Đen"
                        // (capital first letter) → "Đến", and "đe" → "đến".
                        string toCorrected = ((toText.ToUpper() != toText) ? (char.IsUpper(toText[0]) ? "Đến" : "đến") : "ĐẾN");
                        results.Add(new RecordInfo("Thể thức", toText, "Bỏ sót", $"'{toText}': Nên đổi thành '{toCorrected}'.", toCorrected, toText, "", paragraph.Range.Start, paragraph.Range.End));
                    }
                }
            }

        }


        /// <summary>
        /// Hàm xác định văn bản có phần tên tổ chức ban hành hoặc ký số cần kiểm tra hay không
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static bool HasCoverSection(Document document)
        {
            // Compact mode returns true before the null check, so it returns true even for a null
            // document.
            if (UserSettings.IsCompactMode())
            {
                return true;
            }

            if (document == null)
            {
                return false;
            }

            // Three sources are checked in order, and the first keyword hit returns true: the
            // first table, the first 25 paragraphs, then the last table.
            try
            {
                // Kiểm tra bảng ở đầu văn bản
                if (document.Tables != null && document.Tables.Count >= 1)
                {
                    Table firstTable = document.Tables[1];
                    // Start is a character offset, so the first table counts only if it begins
                    // within the first 1500 characters of the document.
                    if (firstTable.Range.Start < 1500)
                    {
                        // Text is cleaned and upper-cased before the keyword tests. The plain
                        // "BAN" test is a substring test, so it also accepts any longer word
                        // containing those letters.
                        string headerText = CleanText(firstTable.Range.Text ?? "").ToUpper();
                        if (headerText.Contains("TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM"))
                        {
                            return true;
                        }

                        if (headerText.Contains("CÔNG TY") || headerText.Contains("CÔNG TY"))
                        {
                            return true;
                        }

                        if (headerText.Contains("NORRODOR") || headerText.Contains("NORRODOR"))
                        {
                            return true;
                        }

                        if (headerText.Contains("CHI NHÁNH") || headerText.Contains("CHI NHÁNH") || headerText.Contains("CHI NHÁNH"))
                        {
                            return true;
                        }

                        if (headerText.Contains("TRUNG TÂM") || headerText.Contains("TRUNG TÂM"))
                        {
                            return true;
                        }

                        if (headerText.Contains("BAN"))
                        {
                            return true;
                        }

                        if (headerText.Contains("TIỂU BAN") || headerText.Contains("TIỂU BAN") || headerText.Contains("BAN HÀNH") || headerText.Contains("BAN HÀNH") || headerText.Contains("BAN CHẤP HÀNH") || headerText.Contains("BAN CHẤP HÀNH"))
                        {
                            return true;
                        }
                    }
                }

                // Paragraph indexes in Word start at 1. The same keyword tests run on each of at
                // most 25 leading paragraphs.
                int paragraphLimit = Math.Min(document.Paragraphs.Count, 25);
                for (int i = 1; i <= paragraphLimit; i++)
                {
                    string paragraphText = CleanText(document.Paragraphs[i].Range.Text ?? "").ToUpper();
                    if (paragraphText.Contains("TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM"))
                    {
                        return true;
                    }

                    if (paragraphText.Contains("CÔNG TY") || paragraphText.Contains("CÔNG TY"))
                    {
                        return true;
                    }

                    if (paragraphText.Contains("NORRODOR") || paragraphText.Contains("NORRODOR"))
                    {
                        return true;
                    }

                    if (paragraphText.Contains("CHI NHÁNH") || paragraphText.Contains("CHI NHÁNH") || paragraphText.Contains("CHI NHÁNH"))
                    {
                        return true;
                    }

                    if (paragraphText.Contains("TRUNG TÂM") || paragraphText.Contains("TRUNG TÂM"))
                    {
                        return true;
                    }

                    if (paragraphText.Contains("BAN"))
                    {
                        return true;
                    }

                    if (paragraphText.Contains("TIỂU BAN") || paragraphText.Contains("TIỂU BAN") || paragraphText.Contains("BAN HÀNH") || paragraphText.Contains("BAN HÀNH") || paragraphText.Contains("BAN CHẤP HÀNH") || paragraphText.Contains("BAN CHẤP HÀNH"))
                    {
                        return true;
                    }
                }

                // Kiểm tra phần ký số ở bảng cuối văn bản
                if (document.Tables != null && document.Tables.Count >= 2)
                {
                    // The last table is read only when there are at least two tables. It must
                    // contain both a signing keyword and an organization keyword to count.
                    Table lastTable = document.Tables[document.Tables.Count];
                    string footerText = CleanText(lastTable.Range.Text ?? "").ToUpper();
                    if (footerText.Contains("ký số") || footerText.Contains("chữ ký số") || footerText.Contains("ký bởi") || footerText.Contains("ký đúng") || footerText.Contains("KÝ SỐ"))
                    {
                        if (footerText.Contains("CÔNG TY") || footerText.Contains("công") || footerText.Contains("norrodor") || footerText.Contains("NORRODOR"))
                        {
                            return true;
                        }
                    }
                }

            }
            catch
            {
            }

            // Reached when no keyword matched or a Word call threw, because the empty catch falls
            // through to false.
            return false;
        }

        /// <summary>
        /// Hàm kiểm tra tên tổ chức ban hành
        /// </summary>
        /// <param name="range"></param>
        /// <param name="text"></param>
        /// <param name="results"></param>
        /// <param name="document"></param>
        private static void CheckHeadingFormat(Range range, string text, List<RecordInfo> results, Document document)
        {
            try
            {
                // An empty heading text yields no records; the try around the body also swallows
                // any COM error.
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                // Tiết 2b.1: Tên tổ chức
                string organizationName = CleanText(text).Trim();
                // The name is compared exactly after cleaning and trimming, so a line that has
                // extra words around the name is reported.
                if (organizationName != "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM")
                {
                    results.Add(new RecordInfo("Thể thức", organizationName, "Tiết 2b.1", "Tên tổ chức ban hành phải đầy đủ.", "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM", organizationName, "", range.Start, range.End));
                }

                // Uses the same 13.5–14.5 window as the date line in FindTitleParagraph.
                float size = GetFontSize(range, 14f);
                // Only sizes from 13.5 to 14.5 inclusive pass.
                if (size < 13.5f || size > 14.5f)
                {
                    results.Add(new RecordInfo("Thể thức", "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM", "Tiết 2b.1", "Cỡ chữ tiêu ngữ là 14.", "Cỡ chữ 14", $"Cỡ chữ hiện tại: {size}", "", range.Start, range.End));
                }

                // Only a range with no bold at all reads 0. A mixed range returns Word's undefined
                // value and is not reported.
                if (range.Font.Bold == 0)
                {
                    results.Add(new RecordInfo("Thể thức", "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM", "Tiết 2b.1", "Tên tổ chức ban hành phải in đậm.", "In đậm", "Không in đậm", "", range.Start, range.End));
                }

            }
            catch
            {
            }
        }

    
        /// <summary>
        /// Hàm kiểm tra bảng header đầu văn bản: bố cục, tên tổ chức, địa danh và ngày ban hành, số văn bản
        /// </summary>
        /// <param name="document"></param>
        /// <param name="results"></param>
        /// <param name="option"></param>
        private static void CheckFirstPageLayout(Document document, List<RecordInfo> results, bool option)
        {
            try
            {
                // Bỏ qua nếu phần đầu văn bản đã bắt đầu bằng số, trích yếu hoặc ngày ban hành
                for (int i = 1; i <= Math.Min(document.Paragraphs.Count, 5); i++)
                {
                    string leadingText = CleanText(document.Paragraphs[i].Range.Text).Trim();
                    if (leadingText.StartsWith("Số:", StringComparison.OrdinalIgnoreCase) || leadingText.StartsWith("So:", StringComparison.OrdinalIgnoreCase) || leadingText.Contains("V/v") || leadingText.Contains("v/v") || leadingText.Contains("Về việc") || leadingText.Contains("Ngày ban hành") || leadingText.Contains("Ngày tháng năm"))
                    {
                        return;
                    }
                }

                // These flags decide whether the paragraph fallback runs and whether the final "Bỏ
                // sót" records are added.
                bool hasOrganization = false; // Tiết 2b.1: Tên tổ chức
                bool hasDocumentNumber = false; // Tiết 2b.2: Mã văn bản

                // Kiểm tra bảng header đầu văn bản
                if (document.Tables.Count >= 1)
                {
                    Table table = document.Tables[1];
                    if (table.Columns.Count >= 2)
                    {
                        try
                        {
                            // The layout check runs only for tables with at least two columns, and
                            // reads page setup from the section holding the table.
                            Section section = table.Range.Sections[1];
                            bool isLandscape = section.PageSetup.Orientation == WdOrientation.wdOrientLandscape || section.PageSetup.PageWidth > section.PageSetup.PageHeight;
                            // The usable width appears only in the message text. Below 300pt it is
                            // replaced by a fixed width chosen by orientation.
                            float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                            if (usableWidth < 300f)
                            {
                                usableWidth = ((!isLandscape) ? 453.54f : 700.16f);
                            }

                            float firstCellWidth = table.Cell(1, 1).Width;
                            float secondCellWidth = table.Cell(1, 2).Width;
                            float totalWidth = firstCellWidth + secondCellWidth;
                            if (isLandscape)
                            {
                                // A landscape table is reported when its first two cells total
                                // under 550pt or the second cell is more than 30pt from
                                // 388.34705pt. Dividing by 28.35 converts points to centimetres,
                                // for example 550pt → 19.4cm.
                                if (totalWidth < 550f || Math.Abs(secondCellWidth - 388.34705f) > 30f)
                                {
                                    results.Add(new RecordInfo("Protect", "layout", "layout", "Vị trí header có thể bị thay đổi trong văn bản chạy", $"Kỳ vọng: Tổng độ rộng > 550pt, Độ rộng cell 2: 388.3pt (±30pt), vùng soạn thảo {usableWidth / 28.35f:F1}cm", $"Vị trí hiện tại: Tổng độ rộng = {totalWidth / 28.35f:F1}cm, " +
                                                     $"cell2={secondCellWidth / 28.35f:F1}cm", "Không phải bảng header", -1, -1));
                                }
                            }
                            else if (totalWidth > 550f)
                            {
                                // Portrait tables are reported only when the first two cells total
                                // over 550pt. These layout records use the "Protect" category and
                                // position -1.
                                results.Add(new RecordInfo("Protect", "layout", "layout", "Vị trí header có thể bị thay đổi trong văn bản dọc", $"Kỳ vọng: Tổng độ rộng < 550pt, vùng soạn thảo {usableWidth / 28.35f:F1}cm", $"Thực tế hiện tại: Tổng độ rộng = {totalWidth / 28.35f:F1}cm ", "Không phải bảng header", -1, -1));
                            }
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        // Each non-empty paragraph of the top-right cell is scanned. A paragraph
                        // containing the organization name is passed with its own range to
                        // CheckHeadingFormat.
                        Cell headerCell = table.Cell(1, 2);
                        foreach (Paragraph cellParagraph in headerCell.Range.Paragraphs)
                        {
                            string cellLine = CleanText(cellParagraph.Range.Text).Trim();
                            if (string.IsNullOrEmpty(cellLine))
                            {
                                continue;
                            }

                            string upperCellLine = cellLine.ToUpper();
                            if (upperCellLine.Contains("TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM"))
                            {
                                hasOrganization = true;
                                CheckHeadingFormat(cellParagraph.Range, cellLine, results, document);
                            }

                            // A subject marker found in this cell is reported under Tiết 2b.4.
                            if (upperCellLine.Contains("V/V") || upperCellLine.Contains("v/v") || upperCellLine.Contains("VỀ VIỆC") || upperCellLine.Contains("v/v") && upperCellLine.Contains("THÔNG TIN"))
                            {
                                results.Add(new RecordInfo("Thể thức", cellLine, "Tiết 2b.4", "Bảng header phải bao gồm tên cơ quan.", "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM", cellLine, "", -1, -1));
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        // The place-and-date line is searched in row 2 of the second column, or in
                        // row 1 when the table has a single row. The paragraph returned is not
                        // used here.
                        if (table.Rows.Count >= 2)
                        {
                            FindTitleParagraph(table.Cell(2, 2).Range, results);
                        }
                        else
                        {
                            FindTitleParagraph(table.Cell(1, 2).Range, results);
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        Cell firstCell = table.Cell(1, 1);
                        // The top-left cell's range goes to CollectFormatIssues. Its own try keeps
                        // a failure there from skipping the number search below.
                        CollectFormatIssues(firstCell.Range, results);
                    }
                    catch
                    {
                    }

                    try
                    {
                        // Only rows 1 and 2 of the first column are searched. The "Số:" pre-check
                        // means a cell holding only "Mã hồ sơ" is skipped.
                        for (int row = 1; row <= Math.Min(table.Rows.Count, 2); row++)
                        {
                            string cellText = CleanText(table.Cell(row, 1).Range.Text);
                            if (cellText.IndexOf("Số:", StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                continue;
                            }

                            foreach (Paragraph numberParagraph in table.Cell(row, 1).Range.Paragraphs)
                            {
                                string numberLine = CleanText(numberParagraph.Range.Text).Trim();
                                if (numberLine.StartsWith("Số:", StringComparison.OrdinalIgnoreCase) || numberLine.StartsWith("Mã hồ sơ", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The first paragraph that starts with either marker is
                                    // checked, and both loops stop. At most one number line is
                                    // checked from the table.
                                    hasDocumentNumber = true;
                                    CheckParagraphFormat(numberParagraph, results);
                                    break;
                                }
                            }

                            if (hasDocumentNumber)
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Nếu không tìm thấy trong bảng, tìm trong các đoạn đầu văn bản
                if (!hasOrganization || !hasDocumentNumber)
                {
                    // The fallback looks only for the parts the table did not supply, within the
                    // first 25 paragraphs of the document.
                    int paragraphLimit = Math.Min(document.Paragraphs.Count, 25);
                    for (int k = 1; k <= paragraphLimit; k++)
                    {
                        Paragraph candidate = document.Paragraphs[k];
                        string rawText = candidate.Range.Text ?? "";
                        string upperText = CleanText(rawText).ToUpper();
                        if (!hasOrganization && upperText.Contains("TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM"))
                        {
                            hasOrganization = true;
                            try
                            {
                                // Find runs on a duplicate so candidate.Range is not moved. On
                                // success the duplicate shrinks to the matched name, and
                                // wdFindStop keeps the search from wrapping past the end of the
                                // paragraph.
                                Range foundRange = candidate.Range.Duplicate;
                                foundRange.Find.ClearFormatting();
                                foundRange.Find.Text = "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM";
                                foundRange.Find.Forward = true;
                                foundRange.Find.Wrap = WdFindWrap.wdFindStop;
                                if (foundRange.Find.Execute())
                                {
                                    CheckHeadingFormat(foundRange, "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM", results, document);
                                }
                                else
                                {
                                    // When Find misses, for example because the raw text differs
                                    // from the cleaned text, the whole paragraph range is checked
                                    // instead.
                                    CheckHeadingFormat(candidate.Range, "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM", results, document);
                                }
                            }
                            catch
                            {
                                CheckHeadingFormat(candidate.Range, "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM", results, document);
                            }
                        }

                        // The first paragraph that matches any of these number markers, with or
                        // without a space before the colon, is checked. Only one is checked.
                        if (!hasDocumentNumber && (upperText.StartsWith("MÃ HỒ SƠ") || upperText.Contains("SỐ :") || upperText.Contains("Số텍") || upperText.Contains("SO:") || upperText.Contains("SỐ:")))
                        {
                            hasDocumentNumber = true;
                            CheckParagraphFormat(candidate, results);
                        }
                    }
                }

                // Tiết 2b: Báo cáo thiếu phần chi tiết (Tên cơ quan / Mã số tài liệu)
                if (!hasOrganization)
                {
                    // Missing parts are recorded with position -1, so they are not tied to any
                    // place in the document.
                    results.Add(new RecordInfo("Thể thức", "", "Tiết 2b", "Bỏ sót", "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM", "Chưa phát hiện Tên tổ chức (Tiết 2b). Lưu ý thêm!", "", -1, -1));
                }

                // An exception earlier in the body jumps to the empty catch, so these missing-part
                // records are not added in that case.
                if (!hasDocumentNumber)
                {
                    results.Add(new RecordInfo("Thể thức", "", "Tiết 2b", "Bỏ sót", "Số: ..., ban hành ngày tháng", "Chưa phát hiện Mã số tài liệu (Tiết 2b). Lưu ý thêm!", "", -1, -1));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hàm tìm và kiểm tra dòng địa danh và ngày ban hành
        /// </summary>
        /// <param name="range"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        private static Paragraph FindTitleParagraph(Range range, List<RecordInfo> results)
        {
            try
            {
                // Tiết 3.2.1 và 3.2.4: Kiểm tra địa danh và ngày ban hành
                foreach (Paragraph paragraph in range.Paragraphs)
                {
                    // Only a paragraph whose lowered text contains "hà nội", "ngày" and "tháng" is
                    // examined. The first such paragraph is checked and returned.
                    string line = CleanText(paragraph.Range.Text).Trim();
                    if (string.IsNullOrEmpty(line) || !line.ToLower().Contains("hà nội") || !line.ToLower().Contains("ngày") || !line.ToLower().Contains("tháng"))
                    {
                        continue;
                    }

                    // The match runs without regard to case and stops at the first comma or
                    // period. It is reported when the matched text starts with neither exact
                    // casing, for example "hà nội" or "Hà nội".
                    Match placeMatch = Regex.Match(line, "(Hà Nội[^,\\.]*)", RegexOptions.IgnoreCase);
                    if (placeMatch.Success && !placeMatch.Value.StartsWith("Hà Nội", StringComparison.Ordinal) && !placeMatch.Value.StartsWith("HÀ NỘI", StringComparison.Ordinal))
                    {
                        results.Add(new RecordInfo("Thể thức", placeMatch.Value, "Tiết 3.2.1", "Phần địa danh: '" + placeMatch.Groups[1].Value + "'. Chữ đầu phải viết hoa tất cả.", "HÀ NỘI: " + placeMatch.Groups[1].Value, placeMatch.Value, "", -1, -1));
                    }

                    // Matches from "ngày" through "năm" and its digits. It is reported unless the
                    // year has exactly four digits at the end, so a two-digit year is flagged.
                    // Group 1 holds only the word "ngày", so only that word is quoted in the
                    // message.
                    Match dateMatch = Regex.Match(line, "(ngày|Ngày)[^,\\.]*tháng[^,\\.]*năm \\d+", RegexOptions.IgnoreCase);
                    if (dateMatch.Success && !Regex.IsMatch(dateMatch.Value, "năm \\d{4}$", RegexOptions.IgnoreCase))
                    {
                        results.Add(new RecordInfo("Thể thức", dateMatch.Value, "Tiết 3.2.4", "Ngày ban hành của văn bản phải ghi bằng chữ, bao gồm ngày (dd), tháng (mm) và năm (yyyy). Hiện tại là: '" + dateMatch.Groups[1].Value + "'. Phần năm phải được ghi đủ (bốn chữ số).", "Ngày tháng năm: " + dateMatch.Groups[1].Value, dateMatch.Value, "", -1, -1));
                    }

                    // Only a paragraph with no italic at all reads 0, so a partly italic line is
                    // not reported.
                    if (paragraph.Range.Font.Italic == 0)
                    {
                        results.Add(new RecordInfo("Thể thức", line, "Tiết 3.2.1", "Địa danh và ngày ban hành phải được viết nghiêng.", "Viết nghiêng", "Không viết nghiêng", "", paragraph.Range.Start, paragraph.Range.End));
                    }

                    // Any value other than no underline is reported, including Word's mixed result
                    // for a partly underlined line.
                    if (paragraph.Range.Font.Underline != WdUnderline.wdUnderlineNone)
                    {
                        results.Add(new RecordInfo("Thể thức", line, "Tiết 3.2.1", "Không nên sử dụng gạch chân trong văn bản này.", "Không gạch chân", "Gạch chân", "", paragraph.Range.Start, paragraph.Range.End));
                    }

                    float size = GetFontSize(paragraph.Range, 14f);
                    if (size < 13.5f || size > 14.5f)
                    {
                        results.Add(new RecordInfo("Thể thức", line, "Tiết x", "Cỡ chữ phần 'Hà Nội, ngày .. tháng .. năm ..' là 14.", "Cỡ chữ 14", $"Cỡ chữ hiện tại: {size}", "", paragraph.Range.Start, paragraph.Range.End));
                    }

                    // Only right or centered alignment passes. Justified text is also reported,
                    // although the message calls it left-aligned.
                    if (paragraph.Alignment != WdParagraphAlignment.wdAlignParagraphRight && paragraph.Alignment != WdParagraphAlignment.wdAlignParagraphCenter)
                    {
                        results.Add(new RecordInfo("Thể thức", line, "Tiết x", "Nên canh phải hoặc giữa cho phần 'Hà Nội, ngày .. tháng .. năm ..'.", "Canh phải hoặc giữa", "Canh trái", "", paragraph.Range.Start, paragraph.Range.End));
                    }

                    return paragraph;
                }
            }
            catch
            {
            }

            // Null means no paragraph in the range matched, or a Word call threw before one was
            // found.
            return null;
        }
    }
}
