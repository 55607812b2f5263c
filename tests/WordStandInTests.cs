/*
 * Builds .docx files with the Open XML SDK, opens them through the Word interop types, runs
 * DocumentFormatter commands and checks paragraph text, list type, alignment and the saved
 * package. Docx writes a package whose body comes from a callback that may first add parts to the
 * main part. Para makes plain or list-numbered paragraphs for it. Each test deletes the files it
 * wrote.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormatting;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Word = Microsoft.Office.Interop.Word;

namespace DALNELOR.Tests
{
    /// <summary>DocumentFormatter's commands on .docx files: list numbers to text, centring pictures, template documents.</summary>
    public class WordStandInTests
    {
        /// <summary>
        /// A fresh GUID name per call keeps files from different tests apart in the shared temp
        /// folder.
        /// </summary>
        private static string Temp() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");

        /// <summary>Writes a .docx whose body holds the given blocks; more parts are added by the caller's action.</summary>
        private static string Docx(Func<MainDocumentPart, W.Body> body)
        {
            string path = Temp();
            // The package is written out when the using block ends, before the path is returned
            // for Word to open.
            using (var pkg = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = pkg.AddMainDocumentPart();
                // body(main) runs before the Document is set, so the callback can add numbering or
                // image parts that the body refers to.
                main.Document = new W.Document(body(main));
            }
            return path;
        }

        /// <summary>A paragraph of text, numbered at the given level of list 1 when level is given.</summary>
        private static W.Paragraph Para(string text, int? level = null)
        {
            var p = new W.Paragraph(new W.Run(new W.Text(text)));
            // Numbering id 1 matches the NumberingInstance that the list test defines.
            if (level != null)
                p.PrependChild(new W.ParagraphProperties(new W.NumberingProperties(new W.NumberingLevelReference { Val = level }, new W.NumberingId { Val = 1 })));
            return p;
        }

        /// <summary>
        /// Each text keeps its trailing paragraph mark "\r".
        /// </summary>
        private static string[] Texts(Word.Document doc) => doc.Paragraphs.Cast<Word.Paragraph>().Select(p => p.Range.Text).ToArray();

        [Fact]
        public void ListNumbersBecomeTextCountedAsShownAndTheListIsGone()
        {
            // Each level starts counting at 1.
            W.Level Level(int ilvl, string format, string text) => new W.Level(new W.StartNumberingValue { Val = 1 },
                new W.NumberingFormat { Val = (W.NumberFormatValues)Enum.Parse(typeof(W.NumberFormatValues), format, true) }, new W.LevelText { Val = text }) { LevelIndex = ilvl };
            string path = Docx(main =>
            {
                // Abstract list 0 has a decimal level "%1." and a lower-letter level "%1.%2)", and
                // instance 1 points to it.
                main.AddNewPart<NumberingDefinitionsPart>().Numbering = new W.Numbering(
                    new W.AbstractNum(Level(0, "Decimal", "%1."), Level(1, "LowerLetter", "%1.%2)")) { AbstractNumberId = 0 },
                    new W.NumberingInstance(new W.AbstractNumId { Val = 0 }) { NumberID = 1 });
                // Expected numbering: "Một" gets 1 and "Hai" gets 2. "Ý" at level 1 under 2 gives
                // "2.a)", and "Ba" continues at 3; "Mở đầu" stays unnumbered.
                return new W.Body(Para("Mở đầu"), Para("Một", 0), Para("Hai", 0), Para("Ý", 1), Para("Ba", 0));
            });
            var doc = new Word.Application().Documents.Open(path);
            Assert.Equal(Word.WdListType.wdListSimpleNumbering, doc.Paragraphs[2].Range.ListFormat.ListType);

            using (new Dialogs()) DocumentFormatter.ConvertListNumbersToText(doc.Application, doc);
            // Each number becomes text followed by a tab before the paragraph's own text.
            Assert.Equal(new[] { "Mở đầu\r", "1.\tMột\r", "2.\tHai\r", "2.a)\tÝ\r", "3.\tBa\r" }, Texts(doc));
            Assert.All(doc.Paragraphs.Cast<Word.Paragraph>(), p => Assert.Equal(Word.WdListType.wdListNoNumbering, p.Range.ListFormat.ListType));
            File.Delete(path);
        }

        [Fact]
        public void CenteringPicturesCentresTheirParagraphAndThePictureSurvivesSaveAndReopen()
        {
            byte[] png;
            // The bytes of a 2×2 PNG are kept to compare with the image after the round trip.
            using (var bmp = new Bitmap(2, 2))
            using (var ms = new MemoryStream()) { bmp.Save(ms, ImageFormat.Png); png = ms.ToArray(); }
            string path = Docx(main =>
            {
                var image = main.AddImagePart(ImagePartType.Png);
                using (var ms = new MemoryStream(png)) image.FeedData(ms);
                // An inline picture 254000 EMU on each side, which is 20 points at 12700 EMU per
                // point, whose blip refers to the image part by its relationship id.
                var drawing = new W.Drawing("<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\""
                    + " xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\""
                    + " xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
                    + "<wp:inline><wp:extent cx=\"254000\" cy=\"254000\"/><wp:docPr id=\"1\" name=\"Hình 1\"/><a:graphic>"
                    + "<a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic><pic:nvPicPr><pic:cNvPr id=\"1\" name=\"h.png\"/><pic:cNvPicPr/></pic:nvPicPr>"
                    + "<pic:blipFill><a:blip r:embed=\"" + main.GetIdOfPart(image) + "\"/></pic:blipFill><pic:spPr/></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>");
                return new W.Body(Para("Hình dưới đây"), new W.Paragraph(new W.Run(drawing)), Para("Chú thích"));
            });
            var doc = new Word.Application().Documents.Open(path);

            using (new Dialogs()) DocumentFormatter.CenterInlineShapes(doc, doc.Application);
            string saved = Temp();
            // The document is saved and reopened so the checks see what was written to the file.
            doc.SaveAs2(saved);
            var reopened = doc.Application.Documents.Open(saved);
            Assert.Equal(1, reopened.InlineShapes.Count);
            Assert.Equal(new[] { Word.WdParagraphAlignment.wdAlignParagraphLeft, Word.WdParagraphAlignment.wdAlignParagraphCenter, Word.WdParagraphAlignment.wdAlignParagraphLeft },
                reopened.Paragraphs.Cast<Word.Paragraph>().Select(p => p.Alignment).ToArray());
            // The picture sits at the start of the centred second paragraph.
            Assert.Equal(reopened.Paragraphs[2].Range.Start, reopened.InlineShapes[1].Range.Start);
            using (var pkg = WordprocessingDocument.Open(saved, false))
            using (var ms = new MemoryStream())
            {
                // The single image part still holds exactly the original PNG bytes.
                pkg.MainDocumentPart.ImageParts.Single().GetStream().CopyTo(ms);
                Assert.Equal(png, ms.ToArray());
            }
            File.Delete(path);
            File.Delete(saved);
        }

        [Fact]
        public void TemplateDocumentOpensAsANewDocumentHoldingTheTemplatesParagraphs()
        {
            // The template folder sits beside the formatter's assembly, under the name given by
            // TemplateFolderName.
            string folder = Path.Combine(Path.GetDirectoryName(typeof(DocumentFormatter).Assembly.Location), DocumentStrings.LocalizedStrings.TemplateFolderName());
            // Records whether the test created the folder, so cleanup removes the folder only in
            // that case.
            bool made = !Directory.Exists(folder);
            Directory.CreateDirectory(folder);
            string name = Guid.NewGuid().ToString("N") + ".docx";
            File.Move(Docx(main => new W.Body(Para("Kính gửi:"), Para("Nội dung"))), Path.Combine(folder, name));
            var app = new Word.Application();
            // One document is already open, so the test can check that a second one becomes
            // active.
            var open = app.Documents.Add();
            try
            {
                using (new Dialogs()) DocumentFormatter.OpenTemplateDocument(app, name);
                Assert.Equal(2, app.Documents.Count);
                Assert.NotSame(open, app.ActiveDocument);
                // An empty path means an unsaved new document rather than the template file
                // itself.
                Assert.Equal("", app.ActiveDocument.Path);
                Assert.Equal(new[] { "Kính gửi:\r", "Nội dung\r" }, Texts(app.ActiveDocument));
            }
            finally
            {
                File.Delete(Path.Combine(folder, name));
                if (made) Directory.Delete(folder);
            }
        }
    }
}
