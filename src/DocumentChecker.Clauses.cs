/*
 * Decides whether a text is a clause heading, and splits clause text into a clause, a separator
 * character and the remainder. All match strings come from DocumentStrings.LocalizedStrings and
 * are compared after CleanText. IsClauseHeading first rejects on the text's own content, then
 * scans the document's opening paragraphs, and only then looks for accept markers. TryParseClause
 * ignores the document: it tries a regular expression first and falls back to a backward scan for
 * '.' or ';'.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using System.Drawing;
using System.Web.Script.Serialization;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Any exception inside the body, including from Word interop, makes the result false.
        /// </summary>
        public static bool IsClauseHeading(Document document, string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text)) return false;

                // Text holding either reject marker, or matching the FM pattern, is never a
                // heading, whatever the document contains.
                if (text.IndexOf(DocumentStrings.LocalizedStrings.Bm(), StringComparison.OrdinalIgnoreCase) >= 0 || 
                    text.IndexOf(DocumentStrings.LocalizedStrings.BN(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                    Regex.IsMatch(text, DocumentStrings.LocalizedStrings.FM())) return false;

                string[] keywords = new string[] { 
                    DocumentStrings.LocalizedStrings.bt(), DocumentStrings.LocalizedStrings.CD(), DocumentStrings.LocalizedStrings.bv(), DocumentStrings.LocalizedStrings.bx(), DocumentStrings.LocalizedStrings.bY(), 
                    DocumentStrings.LocalizedStrings.bu(), DocumentStrings.LocalizedStrings.by(), DocumentStrings.LocalizedStrings.bZ(), DocumentStrings.LocalizedStrings.bW(), DocumentStrings.LocalizedStrings.bw(), 
                    DocumentStrings.LocalizedStrings.bz(), DocumentStrings.LocalizedStrings.CA(), DocumentStrings.LocalizedStrings.bV(), DocumentStrings.LocalizedStrings.bX(), DocumentStrings.LocalizedStrings.bU(), 
                    DocumentStrings.LocalizedStrings.Fm(), DocumentStrings.LocalizedStrings.Ca(), DocumentStrings.LocalizedStrings.CB(), DocumentStrings.LocalizedStrings.CC(), DocumentStrings.LocalizedStrings.Cc(), 
                    DocumentStrings.LocalizedStrings.FN(), DocumentStrings.LocalizedStrings.Fn(), DocumentStrings.LocalizedStrings.FO(), DocumentStrings.LocalizedStrings.Fo(), DocumentStrings.LocalizedStrings.FP(),
                    DocumentStrings.LocalizedStrings.Fp(), DocumentStrings.LocalizedStrings.Cd(), DocumentStrings.LocalizedStrings.FQ(), DocumentStrings.LocalizedStrings.Fq(), DocumentStrings.LocalizedStrings.FR(),
                    DocumentStrings.LocalizedStrings.CE()
                };

                // The scan below never reads text, so a matching paragraph near the start of the
                // document makes every call for that document return false.
                int count = 0;
                foreach (Paragraph paragraph in document.Paragraphs)
                {
                    count++;
                    // Only paragraphs 1 to 35 are examined; the 36th paragraph breaks out of the
                    // loop.
                    if (count > 35) break;

                    // If reading the tables throws, the paragraph is still examined rather than
                    // skipped.
                    try { if (paragraph.Range.Tables.Count > 0) continue; } catch { }
                    
                    // The line is upper-cased while the keywords are compared with plain,
                    // case-sensitive ==, StartsWith and EndsWith.
                    String line = CleanText(paragraph.Range.Text).Trim().ToUpper();
                    if (string.IsNullOrEmpty(line)) continue;

                    foreach (var keyword in keywords)
                    {
                        // A line that is exactly a keyword, or a keyword followed by Ba, rejects
                        // at once.
                        if (line == keyword || line.StartsWith(keyword + DocumentStrings.LocalizedStrings.Ba())) return false;

                        // Keyword plus B counts only when none of the listed prefixes, endings or
                        // inner strings appear.
                        if (line.StartsWith(keyword + DocumentStrings.LocalizedStrings.B()) && 
                            !line.StartsWith(keyword + DocumentStrings.LocalizedStrings.Fr()) && !line.StartsWith(keyword + DocumentStrings.LocalizedStrings.FS()) && 
                            !line.StartsWith(keyword + DocumentStrings.LocalizedStrings.Fs()) && !line.EndsWith(DocumentStrings.LocalizedStrings.bL()) && 
                            !line.EndsWith(DocumentStrings.LocalizedStrings.bl()) && !line.Contains(DocumentStrings.LocalizedStrings.FT()) && 
                            !line.Contains(DocumentStrings.LocalizedStrings.Ft()) && !line.Contains(DocumentStrings.LocalizedStrings.FU()) && 
                            !line.Contains(DocumentStrings.LocalizedStrings.Fu()))
                        {
                            // Short lines reject on their own. For a keyword of 8 characters, a
                            // line of 68 rejects, but one of 69 rejects only if bold or centred.
                            // Bold is nonzero for mixed formatting too, so partly bold lines also
                            // reject.
                            if (line.Length <= keyword.Length + 60 || paragraph.Range.Font.Bold != 0 || paragraph.Alignment == WdParagraphAlignment.wdAlignParagraphCenter)
                                return false;
                        }
                    }
                }

                // Reached only when no paragraph rejected. Any one of these four markers in text
                // makes it a heading.
                if (text.IndexOf(DocumentStrings.LocalizedStrings.FV(), StringComparison.OrdinalIgnoreCase) >= 0 || 
                    text.IndexOf(DocumentStrings.LocalizedStrings.Fv(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                    text.IndexOf(DocumentStrings.LocalizedStrings.CF(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                    text.IndexOf(DocumentStrings.LocalizedStrings.FW(), StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            catch { }
            // Also returned when nothing matched and when an exception was swallowed.
            return false;
        }

        public static bool TryParseClause(string text, out string clause, out char separator, out string rest)
        {
            // On failure, clause holds the raw, uncleaned input, and separator stays '\0'.
            clause = text ?? DocumentStrings.LocalizedStrings.A(); separator = '\0'; rest = DocumentStrings.LocalizedStrings.A();
            if (string.IsNullOrEmpty(text)) return false;

            // Three strings are replaced by A() before trimming, so the regex and the scan work on
            // this reduced form.
            string cleaned = CleanText(text).Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.A()).Trim();
            // Without the leading Fw prefix, neither parsing path is tried.
            if (!cleaned.StartsWith(DocumentStrings.LocalizedStrings.Fw(), StringComparison.OrdinalIgnoreCase)) return false;

            Match m = Regex.Match(cleaned, DocumentStrings.LocalizedStrings.FX(), RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string captured = m.Groups[DocumentStrings.LocalizedStrings.Fx()].Value.Trim();
                // A capture ending in FY, Fy or FZ is refused and handed on to the fallback scan.
                if (!captured.EndsWith(DocumentStrings.LocalizedStrings.FY(), StringComparison.OrdinalIgnoreCase) && 
                    !captured.EndsWith(DocumentStrings.LocalizedStrings.Fy(), StringComparison.OrdinalIgnoreCase) &&
                    !captured.EndsWith(DocumentStrings.LocalizedStrings.FZ(), StringComparison.OrdinalIgnoreCase))
                {
                    clause = captured; separator = m.Groups[DocumentStrings.LocalizedStrings.Fz()].Value[0];
                    // rest starts at the sum of the Fx and Fz group lengths, counted from the
                    // start of cleaned.
                    rest = cleaned.Substring(m.Groups[DocumentStrings.LocalizedStrings.Fx()].Length + m.Groups[DocumentStrings.LocalizedStrings.Fz()].Length).Trim();
                    return true;
                }
            }

            // The fallback only applies when cleaned ends with Ba.
            if (cleaned.EndsWith(DocumentStrings.LocalizedStrings.Ba()))
            {
                int li = -1; char lc = '\0';
                // The final character is skipped, and the scan stops at index 6, so a separator in
                // the first six characters is never found.
                for (int i = cleaned.Length - 2; i >= 6; i--)
                {
                    if (cleaned[i] == '.' || cleaned[i] == ';')
                    {
                        // A '.' or ';' right after FY is passed over, and the scan moves on to an
                        // earlier one.
                        if (i < 2 || !cleaned.Substring(i - 2, 2).Equals(DocumentStrings.LocalizedStrings.FY(), StringComparison.OrdinalIgnoreCase))
                        {
                            li = i; lc = cleaned[i]; break;
                        }
                    }
                }
                // Example: for a cleaned length of 20 with ';' at index 10, clause is characters 0
                // to 9, and rest starts at index 11. Both are trimmed.
                if (li > 0) { clause = cleaned.Substring(0, li).Trim(); separator = lc; rest = cleaned.Substring(li + 1).Trim(); return true; }
            }
            // Reached when there is no Fw prefix, the regex fails, and there is no Ba ending or no
            // usable separator.
            return false;
        }
    }
}
