/*
 * Checks paragraphs whose lowercased text starts with a marker and adds formatting issues to the
 * caller's list, but only for document types containing one of two markers. Each matching
 * paragraph is checked for a case-sensitive prefix, centering, a contained substring and bold. The
 * first non-empty paragraph among the next three is flagged unless it is already all upper case.
 * An exception ends the scan quietly and keeps the issues already added.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;

namespace DocumentFormatting {
  public partial class DocumentChecker {
    private static void ScanDocument(Microsoft.Office.Interop.Word.Document document, List<RecordInfo> issues, string documentType) {
      try {
        // A null or empty type, or one containing neither marker in any letter case, adds no
        // issues.
        if (string.IsNullOrEmpty(documentType) || documentType.IndexOf(DocumentStrings.LocalizedStrings.k(), StringComparison.OrdinalIgnoreCase) < 0 && documentType.IndexOf(DocumentStrings.LocalizedStrings.L(), StringComparison.OrdinalIgnoreCase) < 0)
          return;
        // Copying the paragraphs into a list lets the lookahead below reach later paragraphs by
        // index.
        List<Microsoft.Office.Interop.Word.Paragraph> paragraphs = new List<Microsoft.Office.Interop.Word.Paragraph>();
        foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in document.Paragraphs)
          paragraphs.Add(paragraph);
        for (int index = 0; index < paragraphs.Count; ++index) {
          Microsoft.Office.Interop.Word.Paragraph current = paragraphs[index];
          string text = CleanText(current.Range.Text).Trim();
          if (!string.IsNullOrEmpty(text)) {
            string lowerText = text.ToLower();
            if (lowerText.StartsWith(DocumentStrings.LocalizedStrings.KN())) {
              // This test is case-sensitive on the original text, unlike the lowercased prefix
              // test above.
              if (text.StartsWith(DocumentStrings.LocalizedStrings.L()))
                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), text.Length > 20 ? text.Substring(0, 20) : text, DocumentStrings.LocalizedStrings.Kn(), DocumentStrings.LocalizedStrings.KO(), DocumentStrings.LocalizedStrings.k(), text, DocumentStrings.LocalizedStrings.A(), -1, -1));
              if (current.Alignment != WdParagraphAlignment.wdAlignParagraphCenter)
                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.Ko(), DocumentStrings.LocalizedStrings.KP(), DocumentStrings.LocalizedStrings.jo(), DocumentStrings.LocalizedStrings.Kg(), DocumentStrings.LocalizedStrings.A(), -1, -1));
              if (text.Contains(DocumentStrings.LocalizedStrings.Ba()))
                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.Kp(), DocumentStrings.LocalizedStrings.KQ(), DocumentStrings.LocalizedStrings.Kq(), text, DocumentStrings.LocalizedStrings.A(), -1, -1));
              // Only a result of 0 is flagged, so a range that is partly bold is not reported.
              if (current.Range.Font.Bold == 0)
                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), text.Length > 25 ? text.Substring(0, 25) : text, DocumentStrings.LocalizedStrings.KR(), DocumentStrings.LocalizedStrings.Kr(), DocumentStrings.LocalizedStrings.Jr(), DocumentStrings.LocalizedStrings.cT(), DocumentStrings.LocalizedStrings.A(), -1, -1));
              // The upper bound stops at the last paragraph: with 7 paragraphs and index 5, only
              // index 6 is checked.
              for (int next = index + 1; next <= Math.Min(index + 3, paragraphs.Count - 1); ++next) {
                Microsoft.Office.Interop.Word.Paragraph following = paragraphs[next];
                string followingText = CleanText(following.Range.Text).Trim();
                if (!string.IsNullOrEmpty(followingText)) {
                  // Text equal to its upper-case form ends the lookahead with no issue. Any other
                  // text gets one issue, so at most one following paragraph is judged.
                  if (!(followingText != followingText.ToUpper()))
                    break;
                  issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), followingText.Length > 30 ? followingText.Substring(0, 30) : followingText, DocumentStrings.LocalizedStrings.KS(), DocumentStrings.LocalizedStrings.Ks(), DocumentStrings.LocalizedStrings.KT(), followingText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                  break;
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
