// Stand-in for Word's object model (Microsoft.Office.Interop.Word): reads and writes .docx files
// through DocumentFormat.OpenXml, carrying what the in-memory document holds (Model.cs): runs and
// their fonts and shading, paragraphs and their formats and numbering, tables, sections with page
// setup, headers and footers, fields, inline pictures and floating lines. Other drawings and
// paragraph borders and shading are not carried; a loaded style's formatting is applied to the
// characters, and a saved style is only a name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using D = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    internal static class DocxFile
    {
        private const string Wns = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private static readonly string[] Highlights = { "none", "black", "blue", "cyan", "green", "magenta", "red", "yellow", "white", "darkBlue", "darkCyan", "darkGreen", "darkMagenta", "darkRed", "darkYellow", "darkGray", "lightGray" };
        private static readonly string[] Underlines = { "none", "single", "words", "double", "dotted" };
        private static readonly string[] Aligns = { "left", "center", "right", "both", "distribute" };
        private static readonly string[] LineStyles = { "nil", "single", "dotted", "dashSmallGap", "dashed", "dotDash", "dotDotDash", "double", "triple" };
        private static readonly string[] Starts = { "", "", "nextPage", "continuous", "evenPage", "oddPage" };
        private static readonly int[] LineWidths = { 2, 4, 6, 8, 12, 18, 24, 36, 48 };
        private static readonly string[] BorderNames = { "top", "left", "bottom", "right", "insideH", "insideV" };
        private static readonly string[] HorizontalFrom = { "margin", "page", "column", "character" };
        private static readonly string[] VerticalFrom = { "margin", "page", "paragraph", "line" };
        private const float Emu = 12700f;

        public static void Load(Document doc, string path)
        {
            using (var pkg = WordprocessingDocument.Open(path, false))
            {
                var r = new Reader(doc, pkg.MainDocumentPart);
                var body = pkg.MainDocumentPart.Document.Body;
                r.ReadStory(body, doc.Main, pkg.MainDocumentPart);
                var sect = body.GetFirstChild<W.SectionProperties>();
                doc.LastSection = r.Section(sect ?? new W.SectionProperties());
                var vars = pkg.MainDocumentPart.DocumentSettingsPart?.Settings?.GetFirstChild<W.DocumentVariables>();
                foreach (var v in vars?.Elements<W.DocumentVariable>() ?? Enumerable.Empty<W.DocumentVariable>())
                    doc.Variables.Add(v.Name?.Value, v.Val?.Value);
            }
        }

        public static void Save(Document doc, string path)
        {
            using (var pkg = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = pkg.AddMainDocumentPart();
                var w = new Writer(main);
                var body = new W.Body();
                w.Blocks(doc.Main, body, 0, doc.Main.Length, false);
                body.Append(w.Section(doc.LastSection));
                main.Document = new W.Document(body);
                main.Document.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                main.AddNewPart<StyleDefinitionsPart>().Styles = w.Styles();
                var numbering = w.Numbering();
                if (numbering.HasChildren) main.AddNewPart<NumberingDefinitionsPart>().Numbering = numbering;
                if (doc._variables.Count > 0)
                    main.AddNewPart<DocumentSettingsPart>().Settings = new W.Settings(new W.DocumentVariables(
                        doc._variables.Select(v => new W.DocumentVariable { Name = v.Name, Val = v.Value })));
                main.Document.Save();
            }
        }

        // ---- values ----
        private static string A(OpenXmlElement e, string name = "val") => e?.GetAttributes().FirstOrDefault(a => a.LocalName == name).Value;
        private static float N(string s) => float.TryParse(s?.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;
        private static int On(OpenXmlElement e) => A(e) is string v && (v == "0" || v == "false" || v == "off") ? 0 : -1;
        private static string Tw(float pt) => ((int)Math.Round(pt * 20)).ToString(CultureInfo.InvariantCulture);
        private static int Swap(int c) => ((c & 0xFF) << 16) | (c & 0xFF00) | ((c >> 16) & 0xFF);
        private static int Bgr(string hex) =>
            hex != null && hex != "auto" && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int c) ? Swap(c) : (int)WdColor.wdColorAutomatic;
        private static string Hex(int c) => c < 0 || c > 0xFFFFFF ? "auto" : Swap(c).ToString("X6");
        private static int Index(string[] names, string v, int fallback) { int i = Array.IndexOf(names, v); return i < 0 ? fallback : i; }

        private static T El<T>(params (string n, object v)[] attrs) where T : OpenXmlElement, new()
        {
            var e = new T();
            foreach (var a in attrs)
                if (a.v != null) e.SetAttribute(new OpenXmlAttribute("w", a.n, Wns, Convert.ToString(a.v, CultureInfo.InvariantCulture)));
            return e;
        }

        private sealed class Reader
        {
            private readonly Document _doc;
            private readonly MainDocumentPart _main;
            private readonly Dictionary<string, W.Style> _styles = new Dictionary<string, W.Style>();
            private readonly DocumentFormat.OpenXml.Drawing.FontScheme _fonts;
            private readonly CharFormat _baseF = new CharFormat { Size = 10f };
            private readonly ParaFormat _baseP = new ParaFormat();
            private readonly string _defaultPara;
            private readonly Dictionary<string, Story> _hf = new Dictionary<string, Story>();
            private readonly Dictionary<string, Story> _parts = new Dictionary<string, Story>();
            private readonly Dictionary<string, ListInstance> _lists = new Dictionary<string, ListInstance>();
            private readonly Dictionary<ListLevel, OpenXmlElement> _levelFormats = new Dictionary<ListLevel, OpenXmlElement>();
            // The story being read: its part (for image relationships), its shapes, its open fields.
            private OpenXmlPart _part;
            private List<ShapeModel> _shapes;
            private List<(FieldModel Model, bool Result)> _fields = new List<(FieldModel, bool)>();

            public Reader(Document doc, MainDocumentPart main)
            {
                _doc = doc;
                _main = main;
                _fonts = main.ThemePart?.Theme?.ThemeElements?.FontScheme;
                Numbering(main.NumberingDefinitionsPart?.Numbering);
                var styles = main.StyleDefinitionsPart?.Styles;
                if (styles == null) return;
                foreach (var s in styles.Elements<W.Style>()) if (s.StyleId?.Value != null) _styles[s.StyleId.Value] = s;
                Run(styles.DocDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle, _baseF);
                Para(styles.DocDefaults?.ParagraphPropertiesDefault?.ParagraphPropertiesBaseStyle, _baseP);
                _defaultPara = styles.Elements<W.Style>().FirstOrDefault(s => A(s, "type") == "paragraph" && (A(s, "default") == "1" || A(s, "default") == "true"))?.StyleId?.Value;
            }

            public void ReadStory(OpenXmlElement root, Story story, OpenXmlPart part)
            {
                var outer = (_part, _shapes, _fields);
                (_part, _shapes, _fields) = (part, story.Shapes, new List<(FieldModel, bool)>());
                var chars = new List<Ch>();
                Blocks(root.ChildElements, chars, null, null);
                if (chars.Count == 0 || chars[chars.Count - 1].C != '\r' || chars[chars.Count - 1].Cell != null)
                    chars.Add(new Ch { C = '\r', F = _baseF.Clone(), P = _baseP.Clone() });
                story.Chars.Clear();
                story.Chars.AddRange(chars);
                (_part, _shapes, _fields) = outer;
            }

            /// <summary>The list definitions and their instances, by numId.</summary>
            private void Numbering(W.Numbering numbering)
            {
                if (numbering == null) return;
                var defs = new Dictionary<string, ListModel>();
                foreach (var an in numbering.Elements<W.AbstractNum>())
                {
                    var list = new ListModel { MultiLevel = A(an.MultiLevelType) == "multilevel" };
                    foreach (var lvl in an.Elements<W.Level>())
                    {
                        int k = (int)N(A(lvl, "ilvl"));
                        if (k < 0 || k > 8) continue;
                        var level = list.Levels[k];
                        if (A(lvl.GetFirstChild<W.StartNumberingValue>()) is string start) level.Start = (int)N(start);
                        level.Format = A(lvl.GetFirstChild<W.NumberingFormat>()) ?? level.Format;
                        level.Text = A(lvl.GetFirstChild<W.LevelText>()) ?? level.Text;
                        var fonts = lvl.GetFirstChild<W.NumberingSymbolRunProperties>()?.GetFirstChild<W.RunFonts>();
                        level.Font = A(fonts, "ascii") ?? A(fonts, "hAnsi");
                        if (lvl.GetFirstChild<W.PreviousParagraphProperties>() is OpenXmlElement pp) _levelFormats[level] = pp;
                    }
                    if (A(an, "abstractNumId") is string id) defs[id] = list;
                }
                foreach (var num in numbering.Elements<W.NumberingInstance>())
                {
                    if (A(num, "numId") == null || !defs.TryGetValue(A(num.AbstractNumId) ?? "", out ListModel def)) continue;
                    var inst = new ListInstance { List = def };
                    foreach (var o in num.Elements<W.LevelOverride>())
                        if (A(o.StartOverrideNumberingValue) is string start) inst.StartAt[Math.Max(0, Math.Min(8, (int)N(A(o, "ilvl"))))] = (int)N(start);
                    _lists[A(num, "numId")] = inst;
                }
            }

            private void Blocks(IEnumerable<OpenXmlElement> els, List<Ch> chars, CellModel cell, string tblStyle)
            {
                foreach (var e in els)
                {
                    if (e is W.Paragraph p) Paragraph(p, chars, cell, tblStyle);
                    else if (e is W.Table t) Table(t, chars, cell);
                    else if (e is W.SdtBlock || e is W.SdtContentBlock || e is W.CustomXmlBlock) Blocks(e.ChildElements, chars, cell, tblStyle);
                }
            }

            private void Apply(string id, CharFormat f, ParaFormat p, PropertyBag table, int depth = 0)
            {
                if (id == null || depth > 20 || !_styles.TryGetValue(id, out W.Style s)) return;
                Apply(s.BasedOn?.Val?.Value, f, p, table, depth + 1);
                if (p != null) Para(s.StyleParagraphProperties, p);
                if (f != null) Run(s.StyleRunProperties, f);
                if (table != null) Bag(s.StyleTableProperties, table);
            }

            private string StyleName(string id) => id != null && _styles.TryGetValue(id, out W.Style s) ? s.StyleName?.Val?.Value ?? id : id;

            private void Run(OpenXmlElement rp, CharFormat f)
            {
                if (rp == null) return;
                foreach (var e in rp.ChildElements)
                {
                    switch (e.LocalName)
                    {
                        case "rFonts":
                            string theme = A(e, "asciiTheme") ?? A(e, "hAnsiTheme");
                            var font = theme == null || _fonts == null ? null : theme.StartsWith("major") ? _fonts.MajorFont : (DocumentFormat.OpenXml.Drawing.FontCollectionType)_fonts.MinorFont;
                            string name = font?.LatinFont?.Typeface?.Value ?? A(e, "ascii") ?? A(e, "hAnsi");
                            if (!string.IsNullOrEmpty(name)) f.Name = name;
                            break;
                        case "b": f.Bold = On(e); break;
                        case "i": f.Italic = On(e); break;
                        case "caps": f.AllCaps = On(e); break;
                        case "smallCaps": f.SmallCaps = On(e); break;
                        case "strike": f.StrikeThrough = On(e); break;
                        case "vanish": f.Hidden = On(e); break;
                        case "sz": f.Size = N(A(e)) / 2f; break;
                        // An underline kind outside the short list, such as thick, wavy or dashed,
                        // reads as single here. Word's WdUnderline keeps those kinds apart.
                        case "u": f.Underline = (WdUnderline)Index(Underlines, A(e), 1); break;
                        case "color": f.Color = (WdColor)Bgr(A(e)); break;
                        case "highlight": f.Highlight = (WdColorIndex)Index(Highlights, A(e), 0); break;
                        case "spacing": f.Spacing = N(A(e)) / 20f; break;
                        case "w": f.Scaling = (int)N(A(e)); break;
                        case "position": f.Position = N(A(e)) / 2f; break;
                        case "shd": if (A(e, "fill") != null) f.Set("Shading.BackgroundPatternColor", Bgr(A(e, "fill"))); break;
                        case "vertAlign":
                            f.Superscript = A(e) == "superscript" ? -1 : 0;
                            f.Subscript = A(e) == "subscript" ? -1 : 0;
                            break;
                    }
                }
            }

            private void Para(OpenXmlElement pp, ParaFormat p)
            {
                if (pp == null) return;
                foreach (var e in pp.ChildElements)
                {
                    switch (e.LocalName)
                    {
                        case "jc":
                            string jc = A(e);
                            // An alignment outside the short list, such as a kashida or Thai
                            // justification, reads as left here. Word's WdParagraphAlignment keeps
                            // its medium, high and low justification and Thai justify values
                            // apart.
                            p.Alignment = jc == "start" ? WdParagraphAlignment.wdAlignParagraphLeft : jc == "end" ? WdParagraphAlignment.wdAlignParagraphRight
                                : (WdParagraphAlignment)Index(Aligns, jc, 0);
                            break;
                        case "ind":
                            if ((A(e, "left") ?? A(e, "start")) is string l) p.LeftIndent = N(l) / 20f;
                            if ((A(e, "right") ?? A(e, "end")) is string r) p.RightIndent = N(r) / 20f;
                            if (A(e, "firstLine") is string fl) p.FirstLineIndent = N(fl) / 20f;
                            if (A(e, "hanging") is string h) p.FirstLineIndent = -N(h) / 20f;
                            break;
                        case "spacing":
                            if (A(e, "before") is string b) p.SpaceBefore = N(b) / 20f;
                            if (A(e, "after") is string a) p.SpaceAfter = N(a) / 20f;
                            if (A(e, "line") is string ln)
                            {
                                float line = N(ln);
                                string rule = A(e, "lineRule") ?? "auto";
                                if (rule != "auto") { p.LineSpacingRule = rule == "exact" ? WdLineSpacing.wdLineSpaceExactly : WdLineSpacing.wdLineSpaceAtLeast; p.LineSpacing = line / 20f; }
                                else
                                {
                                    p.LineSpacingRule = line == 240 ? WdLineSpacing.wdLineSpaceSingle : line == 360 ? WdLineSpacing.wdLineSpace1pt5 : line == 480 ? WdLineSpacing.wdLineSpaceDouble : WdLineSpacing.wdLineSpaceMultiple;
                                    p.LineSpacing = line / 240f * 12f;
                                }
                            }
                            break;
                        case "keepNext": p.KeepWithNext = On(e); break;
                        case "keepLines": p.KeepTogether = On(e); break;
                        case "pageBreakBefore": p.PageBreakBefore = On(e); break;
                        case "widowControl": p.WidowControl = On(e); break;
                        case "outlineLvl": p.OutlineLevel = Math.Min(10, (int)N(A(e)) + 1); break;
                        case "numPr":
                            // A list level's own paragraph format comes before the paragraph's.
                            if (A(e.GetFirstChild<W.NumberingLevelReference>()) is string ilvl) p.ListLevel = Math.Max(0, Math.Min(8, (int)N(ilvl)));
                            if (A(e.GetFirstChild<W.NumberingId>()) is string numId) p.List = _lists.TryGetValue(numId, out ListInstance list) ? list : null;
                            if (p.List != null && _levelFormats.TryGetValue(p.List.List.Levels[p.ListLevel], out OpenXmlElement lp)) Para(lp, p);
                            break;
                    }
                }
            }

            private void Paragraph(W.Paragraph p, List<Ch> chars, CellModel cell, string tblStyle)
            {
                var pf = _baseP.Clone();
                var mf = _baseF.Clone();
                var ppr = p.ParagraphProperties;
                string sid = ppr?.ParagraphStyleId?.Val?.Value ?? _defaultPara;
                Apply(tblStyle, mf, pf, null);
                Apply(sid, mf, pf, null);
                pf.Style = StyleName(sid) ?? "Normal";
                Para(ppr, pf);
                var rf = mf.Clone();
                Run(ppr?.ParagraphMarkRunProperties, mf);
                int start = chars.Count;
                var simple = new Dictionary<W.SimpleField, FieldModel>();
                foreach (var r in p.Descendants<W.Run>())
                {
                    bool own = true;
                    // Runs inside a deleted or moved-from revision are skipped, so their text
                    // never reaches the story. Word keeps such text in the document as tracked
                    // revisions until they are accepted.
                    for (var a = r.Parent; a != p && own; a = a.Parent) own = !(a is W.Paragraph || a is W.DeletedRun || a is W.MoveFromRun);
                    if (!own) continue;
                    var f = rf.Clone();
                    Apply(r.RunProperties?.RunStyle?.Val?.Value, f, null, null);
                    Run(r.RunProperties, f);
                    var sf = r.Ancestors<W.SimpleField>().FirstOrDefault();
                    if (sf != null && !simple.ContainsKey(sf)) simple[sf] = FieldModel.FromCode(sf.Instruction?.Value);
                    foreach (var e in r.ChildElements)
                    {
                        string text = null;
                        if (e is W.FieldChar) FieldChar(A(e, "fldCharType"));
                        else if (e is W.FieldCode && _fields.Count > 0 && !_fields[_fields.Count - 1].Result) _fields[_fields.Count - 1].Model.Code += ((W.FieldCode)e).Text;
                        else if (e is W.Drawing || e is AlternateContent) Drawing(e as W.Drawing ?? e.Descendants<W.Drawing>().FirstOrDefault(), chars, f, cell, start);
                        // A field's code is not text; its result is, tagged with the field.
                        if (_fields.Any(x => !x.Result)) continue;
                        var tag = sf != null ? simple[sf] : _fields.Count > 0 ? _fields[_fields.Count - 1].Model : null;
                        if (e is W.Text t) text = t.Text;
                        else if (e is W.TabChar || e is W.PositionalTab) text = "\t";
                        else if (e is W.Break) text = A(e, "type") == "page" ? "\f" : "\v";
                        else if (e is W.CarriageReturn) text = "\v";
                        else if (e is W.NoBreakHyphen) text = "-";
                        else if (e is W.SymbolChar && int.TryParse(A(e, "char"), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int sym)) text = ((char)sym).ToString();
                        if (text != null) foreach (char c in text) chars.Add(new Ch { C = c, F = f.Clone(), Cell = cell, Tag = tag });
                    }
                }
                chars.Add(new Ch { C = '\r', F = mf, P = pf, Cell = cell });
                if (ppr?.SectionProperties != null && cell == null) chars.Add(new Ch { C = '\f', F = mf.Clone(), Tag = Section(ppr.SectionProperties) });
            }

            /// <summary>A field's begin opens it, its separate starts its result, its end closes it.</summary>
            private void FieldChar(string type)
            {
                int last = _fields.Count - 1;
                if (type == "begin") _fields.Add((new FieldModel(), false));
                else if (last < 0) return;
                else if (type == "separate") _fields[last] = (FieldModel.FromCode(_fields[last].Model.Code), true);
                else if (type == "end") _fields.RemoveAt(last);
            }

            /// <summary>
            /// An inline picture becomes an inline shape's character ('/', as Word shows it in
            /// text); a floating line becomes a shape anchored in the paragraph starting at
            /// paraStart. Other drawings are not carried.
            /// </summary>
            private void Drawing(W.Drawing d, List<Ch> chars, CharFormat f, CellModel cell, int paraStart)
            {
                var inline = d?.GetFirstChild<DW.Inline>();
                if (inline != null)
                {
                    string id = inline.Descendants<D.Blip>().FirstOrDefault()?.Embed?.Value;
                    // Only a picture whose blip embeds an image part of this story's part is kept.
                    // A picture that only links to an outside file, with no embed id, is dropped,
                    // while Word keeps a linked picture as an inline shape.
                    if (!(_part.Parts.FirstOrDefault(x => x.RelationshipId == id)?.OpenXmlPart is ImagePart image)) return;
                    var m = new ShapeModel { Inline = true };
                    Extent(inline.Extent, m);
                    using (var src = image.GetStream())
                    using (var bytes = new System.IO.MemoryStream())
                    {
                        src.CopyTo(bytes);
                        m.Set("Image", bytes.ToArray());
                    }
                    m.Set("ImageType", image.ContentType);
                    chars.Add(new Ch { C = '/', F = f.Clone(), Cell = cell, Tag = m });
                    return;
                }
                var anchor = d?.GetFirstChild<DW.Anchor>();
                if (anchor == null || A(anchor.Descendants<D.PresetGeometry>().FirstOrDefault(), "prst") != "line") return;
                var line = new ShapeModel();
                line.Set("Type", (int)MsoShapeType.msoLine);
                Extent(anchor.Extent, line);
                line.Set("Left", N(anchor.HorizontalPosition?.PositionOffset?.Text) / Emu);
                line.Set("Top", N(anchor.VerticalPosition?.PositionOffset?.Text) / Emu);
                // A reference point outside the four-name lists, such as a margin area or
                // inside/outside margin, falls back to column (2) or paragraph (2). Word's
                // WdRelativeHorizontalPosition and WdRelativeVerticalPosition have their own
                // values for those areas.
                line.Set("RelativeHorizontalPosition", Index(HorizontalFrom, A(anchor.HorizontalPosition, "relativeFrom"), 2));
                line.Set("RelativeVerticalPosition", Index(VerticalFrom, A(anchor.VerticalPosition, "relativeFrom"), 2));
                line.Set("LockAnchor", A(anchor, "locked") == "1" ? -1 : 0);
                line.Set("LayoutInCell", A(anchor, "layoutInCell") == "0" ? 0 : -1);
                var ln = anchor.Descendants<D.Outline>().FirstOrDefault();
                line.Set("Line.Visible", ln?.GetFirstChild<D.NoFill>() != null ? 0 : -1);
                line.Set("Line.Weight", A(ln, "w") is string w ? N(w) / Emu : 0.75f);
                line.Set("Line.ForeColor", Bgr(A(ln?.Descendants<D.RgbColorModelHex>().FirstOrDefault()) ?? "000000"));
                line.Set("AnchorPos", paraStart);
                _shapes.Add(line);
            }

            private static void Extent(DW.Extent e, ShapeModel m)
            {
                m.Set("Width", N(A(e, "cx")) / Emu);
                m.Set("Height", N(A(e, "cy")) / Emu);
            }

            private void Table(W.Table t, List<Ch> chars, CellModel outer)
            {
                var tp = t.GetFirstChild<W.TableProperties>();
                string style = tp?.TableStyle?.Val?.Value;
                // A table inside a cell is flattened: its cells' paragraphs join the outer cell's
                // text and its rows, cells and properties are lost. Word keeps nested tables as
                // tables of their own.
                if (outer != null)
                {
                    foreach (var tc in t.Elements<W.TableRow>().SelectMany(r => r.Elements<W.TableCell>())) Blocks(tc.ChildElements, chars, outer, style);
                    return;
                }
                var tm = new TableModel();
                Apply(style, null, null, tm);
                Bag(tp, tm);
                if (style != null) tm.Set("Style", StyleName(style));
                var grid = t.GetFirstChild<W.TableGrid>()?.Elements<W.GridColumn>().Select(g => N(A(g, "w")) / 20f).ToList() ?? new List<float>();
                foreach (var tr in t.Elements<W.TableRow>())
                {
                    var rm = new RowModel { Table = tm };
                    var trPr = tr.TableRowProperties;
                    int col = (int)N(A(trPr?.GetFirstChild<W.GridBefore>()));
                    foreach (var e in trPr?.ChildElements ?? Enumerable.Empty<OpenXmlElement>())
                    {
                        if (e.LocalName == "trHeight")
                        {
                            rm.Set("Height", N(A(e)) / 20f);
                            rm.Set("HeightRule", A(e, "hRule") == "exact" ? 2 : A(e, "hRule") == "auto" ? 0 : 1);
                        }
                        else if (e.LocalName == "cantSplit") rm.Set("AllowBreakAcrossPages", On(e) != 0 ? 0 : -1);
                        else if (e.LocalName == "tblHeader") rm.Set("HeadingFormat", On(e));
                    }
                    foreach (var tc in tr.Elements<W.TableCell>())
                    {
                        var cm = new CellModel { Row = rm };
                        Bag(tc.TableCellProperties, cm);
                        int span = cm.Get("GridSpan", 1);
                        if (!cm.Props.ContainsKey("Width") && col < grid.Count) cm.Set("Width", grid.Skip(col).Take(span).Sum());
                        col += span;
                        int start = chars.Count;
                        Blocks(tc.ChildElements, chars, cm, style);
                        if (chars.Count == start) chars.Add(new Ch { C = '\r', F = _baseF.Clone(), P = _baseP.Clone(), Cell = cm });
                        chars.Add(new Ch { C = '\a', F = chars[chars.Count - 1].F.Clone(), Cell = cm });
                    }
                    var end = new CellModel { Row = rm, IsRowEnd = true };
                    var last = chars.Count > 0 && chars[chars.Count - 1].Cell?.Row == rm ? chars[chars.Count - 2] : null;
                    chars.Add(new Ch { C = '\r', F = (last?.F ?? _baseF).Clone(), P = (last?.P ?? _baseP).Clone(), Cell = end });
                    chars.Add(new Ch { C = '\a', F = (last?.F ?? _baseF).Clone(), Cell = end });
                }
            }

            /// <summary>Table or cell properties (tblPr, tcPr, a table style's tblPr) into a property bag.</summary>
            private static void Bag(OpenXmlElement pr, PropertyBag b)
            {
                if (pr == null) return;
                foreach (var e in pr.ChildElements)
                {
                    switch (e.LocalName)
                    {
                        case "tblW":
                        case "tcW":
                            string type = A(e, "type") ?? "dxa", w = A(e, "w");
                            if (type == "nil") break;
                            b.Set("PreferredWidthType", type == "pct" ? 2 : type == "auto" ? 1 : 3);
                            b.Set("PreferredWidth", type == "pct" ? (w != null && w.EndsWith("%") ? N(w) : N(w) / 50f) : type == "auto" ? 0f : N(w) / 20f);
                            if (type == "dxa" && e.LocalName == "tcW") b.Set("Width", N(w) / 20f);
                            break;
                        case "jc": b.Set("Alignment", A(e) == "center" ? 1 : A(e) == "right" || A(e) == "end" ? 2 : 0); break;
                        case "tblInd": b.Set("LeftIndent", N(A(e, "w")) / 20f); break;
                        case "tblLayout": b.Set("AllowAutoFit", A(e, "type") == "fixed" ? 0 : -1); break;
                        case "gridSpan": b.Set("GridSpan", Math.Max(1, (int)N(A(e)))); break;
                        case "vAlign": b.Set("VerticalAlignment", A(e) == "center" ? 1 : A(e) == "bottom" ? 3 : 0); break;
                        case "shd": if (A(e, "fill") != null) b.Set("Shading.BackgroundPatternColor", Bgr(A(e, "fill"))); break;
                        case "tblCellMar":
                        case "tcMar":
                            foreach (var m in e.ChildElements)
                            {
                                string side = m.LocalName == "start" ? "Left" : m.LocalName == "end" ? "Right" : char.ToUpper(m.LocalName[0]) + m.LocalName.Substring(1);
                                b.Set(side + "Padding", N(A(m, "w")) / 20f);
                            }
                            break;
                        case "tblBorders":
                        case "tcBorders":
                            foreach (var br in e.ChildElements)
                            {
                                int i = Array.IndexOf(BorderNames, br.LocalName == "start" ? "left" : br.LocalName == "end" ? "right" : br.LocalName);
                                if (i < 0) continue;
                                string key = "Border." + (-1 - i) + ".";
                                // A border style outside the nine-name list, such as wave or the
                                // thick-thin pairs, reads as single (1). Word's WdLineStyle has
                                // values of its own for them.
                                b.Set(key + "LineStyle", A(br) == "none" ? 0 : Index(LineStyles, A(br), 1));
                                if (A(br, "sz") != null) b.Set(key + "LineWidth", LineWidths.OrderBy(x => Math.Abs(x - N(A(br, "sz")))).First());
                                b.Set(key + "Color", Bgr(A(br, "color")));
                            }
                            break;
                    }
                }
            }

            public SectionModel Section(W.SectionProperties sp)
            {
                var s = new SectionModel();
                var named = new HashSet<string>();
                foreach (var e in sp.ChildElements)
                {
                    switch (e.LocalName)
                    {
                        case "pgSz":
                            if (A(e, "w") != null) s.Set("PageWidth", N(A(e, "w")) / 20f);
                            if (A(e, "h") != null) s.Set("PageHeight", N(A(e, "h")) / 20f);
                            s.Set("Orientation", A(e, "orient") == "landscape" ? 1 : 0);
                            break;
                        case "pgMar":
                            foreach (var k in new[] { "top", "bottom", "left", "right" })
                                if (A(e, k) != null) s.Set(char.ToUpper(k[0]) + k.Substring(1) + "Margin", N(A(e, k)) / 20f);
                            if (A(e, "header") != null) s.Set("HeaderDistance", N(A(e, "header")) / 20f);
                            if (A(e, "footer") != null) s.Set("FooterDistance", N(A(e, "footer")) / 20f);
                            break;
                        case "type": s.Set("Start", Index(Starts, A(e), 2)); break;
                        case "titlePg": s.Set("DifferentFirstPageHeaderFooter", On(e)); break;
                        case "pgNumType": if (A(e, "start") != null) s.Set("PageNumberStart", (int)N(A(e, "start"))); break;
                        case "headerReference":
                        case "footerReference":
                            string id = A(e, "id"), type = A(e, "type");
                            string key = (e.LocalName == "headerReference" ? "Header" : "Footer") + (type == "first" ? 2 : type == "even" ? 3 : 1);
                            if (id == null) break;
                            if (!_parts.TryGetValue(id, out Story story))
                            {
                                var part = _main.GetPartById(id);
                                OpenXmlElement root = (part as HeaderPart)?.Header ?? (OpenXmlElement)(part as FooterPart)?.Footer;
                                if (root == null) break;
                                story = new Story(_doc, false);
                                ReadStory(root, story, part);
                                _parts[id] = story;
                            }
                            _hf[key] = story;
                            named.Add(key);
                            break;
                    }
                }
                // A header or footer the section doesn't name is linked to the previous section's.
                foreach (var kv in _hf)
                {
                    if (named.Contains(kv.Key)) s.HeaderFooters[kv.Key] = kv.Value;
                    else
                    {
                        // A linked header or footer gets its own deep copy of the previous
                        // section's story. An edit to one therefore does not show in the other,
                        // unlike Word, where linked sections share one header or footer.
                        s.HeaderFooters[kv.Key] = kv.Value.Clone(_doc, new Dictionary<object, object>());
                        s.Set(kv.Key + ".LinkToPrevious", -1);
                    }
                }
                return s;
            }
        }

        private sealed class Writer
        {
            private static readonly CharFormat DF = new CharFormat();
            private static readonly ParaFormat DP = new ParaFormat();
            private static readonly System.Reflection.FieldInfo[] CharFields = typeof(CharFormat).GetFields().Where(f => f.DeclaringType == typeof(CharFormat)).ToArray();
            private readonly MainDocumentPart _main;
            private readonly Dictionary<Story, string> _parts = new Dictionary<Story, string>();
            private readonly List<string> _styles = new List<string> { "Normal" };
            private readonly List<string> _tableStyles = new List<string>();
            private readonly List<ListInstance> _lists = new List<ListInstance>();
            private bool _first = true;
            private int _drawings;
            /// <summary>The part being written, which holds its pictures.</summary>
            private OpenXmlPart _part;

            public Writer(MainDocumentPart main) { _main = main; _part = main; }

            private static string StyleId(string name) => new string(name.Where(char.IsLetterOrDigit).ToArray());

            /// <summary>Writes the chars [from, end) of a story as paragraphs and tables.</summary>
            public void Blocks(Story s, OpenXmlElement to, int from, int end, bool inCell)
            {
                var ch = s.Chars;
                int i = from;
                while (i < end)
                {
                    if (!inCell && ch[i].Cell != null)
                    {
                        var t = ch[i].Cell.Row.Table;
                        int j = i;
                        while (j < end && ch[j].Cell?.Row.Table == t) j++;
                        to.Append(Table(s, i, j));
                        i = j;
                        continue;
                    }
                    int k = i;
                    while (k < end && ch[k].C != '\r' && !(ch[k].Tag is SectionModel) && (inCell || ch[k].Cell == null)) k++;
                    bool mark = k < end && ch[k].C == '\r';
                    var sec = k < end ? ch[k].Tag as SectionModel : null;
                    int next = mark || sec != null ? k + 1 : k;
                    if (mark && next < end && ch[next].Tag is SectionModel ns) { sec = ns; next++; }
                    var pf = mark ? ch[k].P : k > i ? s.Chars[s.ParagraphEndMark(k)].P : DP;
                    var p = Paragraph(s, i, k, pf ?? DP, (k < end ? ch[k] : ch[Math.Max(0, k - 1)]).F);
                    if (sec != null && s.IsMain && !inCell)
                    {
                        var ppr = p.ParagraphProperties ?? p.PrependChild(new W.ParagraphProperties());
                        ppr.Append(Section(sec));
                    }
                    to.Append(p);
                    i = next;
                }
            }

            private W.Paragraph Paragraph(Story s, int from, int to, ParaFormat pf, CharFormat mf)
            {
                var p = new W.Paragraph();
                var ppr = new W.ParagraphProperties();
                if (!string.IsNullOrEmpty(pf.Style) && pf.Style != "Normal")
                {
                    ppr.Append(El<W.ParagraphStyleId>(("val", StyleId(pf.Style))));
                    if (!_styles.Contains(pf.Style)) _styles.Add(pf.Style);
                }
                if (pf.KeepWithNext != 0) ppr.Append(new W.KeepNext());
                if (pf.KeepTogether != 0) ppr.Append(new W.KeepLines());
                if (pf.PageBreakBefore != 0) ppr.Append(new W.PageBreakBefore());
                if (pf.WidowControl == 0) ppr.Append(El<W.WidowControl>(("val", "0")));
                if (pf.List != null)
                {
                    if (!_lists.Contains(pf.List)) _lists.Add(pf.List);
                    ppr.Append(new W.NumberingProperties(El<W.NumberingLevelReference>(("val", pf.ListLevel)), El<W.NumberingId>(("val", _lists.IndexOf(pf.List) + 1))));
                }
                if (pf.SpaceBefore != 0 || pf.SpaceAfter != 0 || pf.LineSpacingRule != DP.LineSpacingRule) ppr.Append(Spacing(pf));
                if (pf.LeftIndent != 0 || pf.RightIndent != 0 || pf.FirstLineIndent != 0)
                    ppr.Append(El<W.Indentation>(("left", Tw(pf.LeftIndent)), ("right", Tw(pf.RightIndent)),
                        (pf.FirstLineIndent < 0 ? "hanging" : "firstLine", Tw(Math.Abs(pf.FirstLineIndent)))));
                if (pf.Alignment != DP.Alignment && (int)pf.Alignment < Aligns.Length) ppr.Append(El<W.Justification>(("val", Aligns[(int)pf.Alignment])));
                if (pf.OutlineLevel >= 1 && pf.OutlineLevel <= 9) ppr.Append(El<W.OutlineLevel>(("val", pf.OutlineLevel - 1)));
                var mark = RunProps(mf);
                if (mark.Count > 0) ppr.Append(new W.ParagraphMarkRunProperties(mark));
                if (ppr.HasChildren) p.Append(ppr);
                foreach (var shape in s.Shapes.Where(m => s.ParagraphStart(Math.Min(m.Get("AnchorPos", 0), s.Length - 1)) == from))
                    p.Append(new W.Run(Line(shape)));

                var ch = s.Chars;
                for (int i = from; i < to;)
                {
                    int j = i;
                    while (j < to && Same(ch[j].F, ch[i].F) && ch[j].Tag == ch[i].Tag) j++;
                    // A field is written as Word writes it: begin, its code, separate, its result, end.
                    var field = ch[i].Tag as FieldModel;
                    if (field != null && (i == from || ch[i - 1].Tag != field))
                        p.Append(FieldChar("begin"), new W.Run(new W.FieldCode(" " + field.Code + " ") { Space = SpaceProcessingModeValues.Preserve }), FieldChar("separate"));
                    var run = new W.Run();
                    var rpr = RunProps(ch[i].F);
                    if (rpr.Count > 0) run.Append(new W.RunProperties(rpr));
                    var sb = new StringBuilder();
                    for (int k = i; k <= j; k++)
                    {
                        char c = k < j ? ch[k].C : '\0';
                        bool special = k == j || c == '\t' || c == '\v' || c == '\f' || c < ' ' || ch[k].Tag is ShapeModel;
                        if (!special) { sb.Append(c); continue; }
                        if (sb.Length > 0) run.Append(new W.Text(sb.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                        sb.Clear();
                        if (k == j) continue;
                        if (ch[k].Tag is ShapeModel shape) { if (shape.Inline) run.Append(Picture(shape)); continue; }
                        if (c == '\t') run.Append(new W.TabChar());
                        else if (c == '\v') run.Append(new W.Break());
                        else if (c == '\f') run.Append(El<W.Break>(("type", "page")));
                    }
                    if (run.ChildElements.Any(e => !(e is W.RunProperties))) p.Append(run);
                    if (field != null && (j == to || ch[j].Tag != field)) p.Append(FieldChar("end"));
                    i = j;
                }
                return p;
            }

            private static W.Run FieldChar(string type) => new W.Run(El<W.FieldChar>(("fldCharType", type)));

            private const string DrawingNs = "xmlns:w=\"" + Wns + "\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\""
                + " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\""
                + " xmlns:wps=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";

            private static string Emus(float pt) => ((long)Math.Round(pt * Emu)).ToString(CultureInfo.InvariantCulture);
            private static string Extent(ShapeModel m) => "cx=\"" + Emus(m.Get("Width", 0f)) + "\" cy=\"" + Emus(m.Get("Height", 0f)) + "\"";

            /// <summary>An inline picture, its image a new part of the part being written.</summary>
            private W.Drawing Picture(ShapeModel m)
            {
                int n = ++_drawings;
                var image = _part.AddNewPart<ImagePart>(m.Get("ImageType", "image/png"), "rIdImage" + n);
                using (var stream = new System.IO.MemoryStream(m.Get("Image", new byte[0]))) image.FeedData(stream);
                return new W.Drawing("<w:drawing " + DrawingNs + "><wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\">"
                    + "<wp:extent " + Extent(m) + "/><wp:docPr id=\"" + n + "\" name=\"Picture " + n + "\"/>"
                    + "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic>"
                    + "<pic:nvPicPr><pic:cNvPr id=\"" + n + "\" name=\"Picture " + n + "\"/><pic:cNvPicPr/></pic:nvPicPr>"
                    + "<pic:blipFill><a:blip r:embed=\"rIdImage" + n + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
                    + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext " + Extent(m) + "/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>"
                    + "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>");
            }

            /// <summary>A floating straight line, placed from its position references, with its weight and colour.</summary>
            private W.Drawing Line(ShapeModel m)
            {
                int n = ++_drawings;
                string h = HorizontalFrom[Math.Max(0, Math.Min(3, m.Get("RelativeHorizontalPosition", 2)))];
                string v = VerticalFrom[Math.Max(0, Math.Min(3, m.Get("RelativeVerticalPosition", 2)))];
                string fill = m.Get("Line.Visible", -1) == 0 ? "<a:noFill/>" : "<a:solidFill><a:srgbClr val=\"" + Hex(m.Get("Line.ForeColor", 0)).Replace("auto", "000000") + "\"/></a:solidFill>";
                return new W.Drawing("<w:drawing " + DrawingNs + "><wp:anchor distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\" simplePos=\"0\""
                    + " relativeHeight=\"" + n + "\" behindDoc=\"0\" locked=\"" + (m.Get("LockAnchor", 0) != 0 ? 1 : 0) + "\""
                    + " layoutInCell=\"" + (m.Get("LayoutInCell", -1) != 0 ? 1 : 0) + "\" allowOverlap=\"1\"><wp:simplePos x=\"0\" y=\"0\"/>"
                    + "<wp:positionH relativeFrom=\"" + h + "\"><wp:posOffset>" + Emus(m.Get("Left", 0f)) + "</wp:posOffset></wp:positionH>"
                    + "<wp:positionV relativeFrom=\"" + v + "\"><wp:posOffset>" + Emus(m.Get("Top", 0f)) + "</wp:posOffset></wp:positionV>"
                    + "<wp:extent " + Extent(m) + "/><wp:effectExtent l=\"0\" t=\"0\" r=\"0\" b=\"0\"/><wp:wrapNone/>"
                    + "<wp:docPr id=\"" + n + "\" name=\"Line " + n + "\"/>"
                    + "<a:graphic><a:graphicData uri=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\"><wps:wsp><wps:cNvCnPr/>"
                    + "<wps:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext " + Extent(m) + "/></a:xfrm><a:prstGeom prst=\"line\"><a:avLst/></a:prstGeom>"
                    + "<a:ln w=\"" + Emus(m.Get("Line.Weight", 0.75f)) + "\">" + fill + "</a:ln></wps:spPr><wps:bodyPr/></wps:wsp>"
                    + "</a:graphicData></a:graphic></wp:anchor></w:drawing>");
            }

            /// <summary>The list definitions and instances the written paragraphs use.</summary>
            public W.Numbering Numbering()
            {
                var defs = _lists.Select(l => l.List).Distinct().ToList();
                var numbering = new W.Numbering();
                for (int d = 0; d < defs.Count; d++)
                {
                    var an = El<W.AbstractNum>(("abstractNumId", d));
                    an.Append(El<W.MultiLevelType>(("val", defs[d].MultiLevel ? "multilevel" : "hybridMultilevel")));
                    for (int k = 0; k < 9; k++)
                    {
                        var level = defs[d].Levels[k];
                        var lvl = El<W.Level>(("ilvl", k));
                        lvl.Append(El<W.StartNumberingValue>(("val", level.Start)), El<W.NumberingFormat>(("val", level.Format)), El<W.LevelText>(("val", level.Text)));
                        if (level.Font != null) lvl.Append(new W.NumberingSymbolRunProperties(El<W.RunFonts>(("ascii", level.Font), ("hAnsi", level.Font))));
                        an.Append(lvl);
                    }
                    numbering.Append(an);
                }
                for (int i = 0; i < _lists.Count; i++)
                {
                    var num = El<W.NumberingInstance>(("numId", i + 1));
                    num.Append(El<W.AbstractNumId>(("val", defs.IndexOf(_lists[i].List))));
                    foreach (var kv in _lists[i].StartAt) num.Append(new W.LevelOverride(El<W.StartOverrideNumberingValue>(("val", kv.Value))) { LevelIndex = kv.Key });
                    numbering.Append(num);
                }
                return numbering;
            }

            private static bool Same(CharFormat a, CharFormat b) => a == b || CharFields.All(f => Equals(f.GetValue(a), f.GetValue(b)))
                && a.Props.Count == b.Props.Count && a.Props.All(kv => b.Props.TryGetValue(kv.Key, out object v) && Equals(v, kv.Value));

            private static W.SpacingBetweenLines Spacing(ParaFormat pf)
            {
                var rule = pf.LineSpacingRule;
                int line = rule == WdLineSpacing.wdLineSpaceSingle ? 240 : rule == WdLineSpacing.wdLineSpace1pt5 ? 360 : rule == WdLineSpacing.wdLineSpaceDouble ? 480 : (int)Math.Round(pf.LineSpacing * 20);
                string lineRule = rule == WdLineSpacing.wdLineSpaceExactly ? "exact" : rule == WdLineSpacing.wdLineSpaceAtLeast ? "atLeast" : "auto";
                return El<W.SpacingBetweenLines>(("before", Tw(pf.SpaceBefore)), ("after", Tw(pf.SpaceAfter)), ("line", line), ("lineRule", lineRule));
            }

            /// <summary>Run properties that differ from the document defaults, in the schema's order.</summary>
            private static List<OpenXmlElement> RunProps(CharFormat f)
            {
                var l = new List<OpenXmlElement>();
                if (!string.IsNullOrEmpty(f.Name) && f.Name != DF.Name) l.Add(El<W.RunFonts>(("ascii", f.Name), ("hAnsi", f.Name), ("cs", f.Name)));
                if (f.Bold != 0) l.Add(new W.Bold());
                if (f.Italic != 0) l.Add(new W.Italic());
                if (f.AllCaps != 0) l.Add(new W.Caps());
                if (f.SmallCaps != 0) l.Add(new W.SmallCaps());
                if (f.StrikeThrough != 0) l.Add(new W.Strike());
                if (f.Hidden != 0) l.Add(new W.Vanish());
                if (f.Color != DF.Color) l.Add(El<W.Color>(("val", Hex((int)f.Color))));
                if (f.Spacing != 0) l.Add(El<W.Spacing>(("val", Tw(f.Spacing))));
                if (f.Scaling != 100) l.Add(El<W.CharacterScale>(("val", f.Scaling)));
                if (f.Position != 0) l.Add(El<W.Position>(("val", (int)Math.Round(f.Position * 2))));
                if (f.Size != DF.Size)
                {
                    l.Add(El<W.FontSize>(("val", (int)Math.Round(f.Size * 2))));
                    l.Add(El<W.FontSizeComplexScript>(("val", (int)Math.Round(f.Size * 2))));
                }
                if (f.Highlight > 0 && (int)f.Highlight < Highlights.Length) l.Add(El<W.Highlight>(("val", Highlights[(int)f.Highlight])));
                if (f.Underline > 0 && (int)f.Underline < Underlines.Length) l.Add(El<W.Underline>(("val", Underlines[(int)f.Underline])));
                int shading = f.Get("Shading.BackgroundPatternColor", (int)WdColor.wdColorAutomatic);
                if (shading != (int)WdColor.wdColorAutomatic) l.Add(El<W.Shading>(("val", "clear"), ("color", "auto"), ("fill", Hex(shading))));
                if (f.Superscript != 0 || f.Subscript != 0) l.Add(El<W.VerticalTextAlignment>(("val", f.Superscript != 0 ? "superscript" : "subscript")));
                return l;
            }

            private W.Table Table(Story s, int from, int to)
            {
                var ch = s.Chars;
                var tm = ch[from].Cell.Row.Table;
                var rows = new List<List<KeyValuePair<int, int>>>();
                for (int i = from; i < to; i++)
                {
                    if (i == from || ch[i].Cell.Row != ch[i - 1].Cell.Row) rows.Add(new List<KeyValuePair<int, int>>());
                    var cells = rows[rows.Count - 1];
                    if (ch[i].Cell.IsRowEnd) continue;
                    if (cells.Count == 0 || ch[cells[cells.Count - 1].Key].Cell != ch[i].Cell) cells.Add(new KeyValuePair<int, int>(i, i + 1));
                    else cells[cells.Count - 1] = new KeyValuePair<int, int>(cells[cells.Count - 1].Key, i + 1);
                }
                // The grid: as many columns as the widest row spans, widths from its cells.
                var widths = new List<float>();
                foreach (var cells in rows)
                {
                    var w = new List<float>();
                    foreach (var c in cells.Select(c => ch[c.Key].Cell))
                    {
                        int span = c.Get("GridSpan", 1);
                        for (int k = 0; k < span; k++) w.Add(c.Get("Width", 0f) / span);
                    }
                    if (w.Count > widths.Count) widths = w;
                }
                var sec = s.IsMain ? s.Doc.SectionAt(from) : s.Doc.LastSection;
                float text = sec.Get("PageWidth", 595.3f) - sec.Get("LeftMargin", 72f) - sec.Get("RightMargin", 72f);
                for (int k = 0; k < widths.Count; k++) if (widths[k] <= 0) widths[k] = text / widths.Count;

                var tp = new W.TableProperties();
                if (tm.Get<string>("Style", null) is string style)
                {
                    tp.Append(El<W.TableStyle>(("val", StyleId(style))));
                    if (!_tableStyles.Contains(style)) _tableStyles.Add(style);
                }
                tp.Append(Width<W.TableWidth>(tm) ?? El<W.TableWidth>(("w", 0), ("type", "auto")));
                int align = tm.Get("Alignment", 0);
                if (align == 1 || align == 2) tp.Append(El<W.TableJustification>(("val", align == 1 ? "center" : "right")));
                if (tm.Props.ContainsKey("LeftIndent")) tp.Append(El<W.TableIndentation>(("w", Tw(tm.Get("LeftIndent", 0f))), ("type", "dxa")));
                Common<W.TableBorders, W.TableCellMarginDefault, W.TableCellLeftMargin, W.TableCellRightMargin>(tp, tm, true);
                var t = new W.Table(tp, new W.TableGrid(widths.Select(w => El<W.GridColumn>(("w", Tw(w))))));
                foreach (var cells in rows)
                {
                    var rm = ch[cells.Count > 0 ? cells[0].Key : from].Cell.Row;
                    var tr = new W.TableRow();
                    var trPr = new W.TableRowProperties();
                    if (rm.Get("AllowBreakAcrossPages", -1) == 0) trPr.Append(new W.CantSplit());
                    if (rm.Props.ContainsKey("Height"))
                    {
                        int rule = rm.Get("HeightRule", 1);
                        trPr.Append(El<W.TableRowHeight>(("val", Tw(rm.Get("Height", 0f))), ("hRule", rule == 2 ? "exact" : rule == 0 ? "auto" : "atLeast")));
                    }
                    if (rm.Get("HeadingFormat", 0) != 0) trPr.Append(new W.TableHeader());
                    if (trPr.HasChildren) tr.Append(trPr);
                    int col = 0;
                    foreach (var c in cells)
                    {
                        var cm = ch[c.Key].Cell;
                        var tcPr = new W.TableCellProperties();
                        float gw = widths.Skip(col).Take(cm.Get("GridSpan", 1)).Sum();
                        col += cm.Get("GridSpan", 1);
                        var w = Width<W.TableCellWidth>(cm) ?? (Math.Abs(cm.Get("Width", gw) - gw) > 0.05f ? El<W.TableCellWidth>(("w", Tw(cm.Get("Width", 0f))), ("type", "dxa")) : null);
                        if (w != null) tcPr.Append(w);
                        if (cm.Get("GridSpan", 1) > 1) tcPr.Append(El<W.GridSpan>(("val", cm.Get("GridSpan", 1))));
                        Common<W.TableCellBorders, W.TableCellMargin, W.LeftMargin, W.RightMargin>(tcPr, cm, false);
                        int va = cm.Get("VerticalAlignment", 0);
                        if (va != 0) tcPr.Append(El<W.TableCellVerticalAlignment>(("val", va == 1 ? "center" : "bottom")));
                        var tc = new W.TableCell();
                        if (tcPr.HasChildren) tc.Append(tcPr);
                        Blocks(s, tc, c.Key, ch[c.Value - 1].C == '\a' ? c.Value - 1 : c.Value, true);
                        if (!tc.Elements<W.Paragraph>().Any()) tc.Append(new W.Paragraph());
                        tr.Append(tc);
                    }
                    if (!cells.Any()) tr.Append(new W.TableCell(new W.Paragraph()));
                    t.Append(tr);
                }
                return t;
            }

            private static T Width<T>(PropertyBag b) where T : OpenXmlElement, new()
            {
                int type = b.Get("PreferredWidthType", 0);
                float w = b.Get("PreferredWidth", 0f);
                if (type == 2) return El<T>(("w", (int)Math.Round(w * 50)), ("type", "pct"));
                if (type == 3) return El<T>(("w", Tw(w)), ("type", "dxa"));
                return type == 1 ? El<T>(("w", 0), ("type", "auto")) : null;
            }

            /// <summary>Borders, shading, layout and padding of a table or a cell, in the schema's order.</summary>
            private static void Common<TB, TM, TL, TR>(OpenXmlElement to, PropertyBag b, bool table)
                where TB : OpenXmlCompositeElement, new() where TM : OpenXmlCompositeElement, new()
                where TL : OpenXmlElement, new() where TR : OpenXmlElement, new()
            {
                var borders = new TB();
                for (int i = 0; i < BorderNames.Length; i++)
                {
                    string key = "Border." + (-1 - i) + ".";
                    if (!b.Props.Keys.Any(k => k.StartsWith(key))) continue;
                    int ls = b.Get(key + "LineStyle", 0);
                    OpenXmlElement e = i == 0 ? new W.TopBorder() : i == 1 ? new W.LeftBorder() : i == 2 ? new W.BottomBorder() : i == 3 ? new W.RightBorder()
                        : i == 4 ? (OpenXmlElement)new W.InsideHorizontalBorder() : new W.InsideVerticalBorder();
                    foreach (var a in new (string, object)[] { ("val", ls >= 0 && ls < LineStyles.Length ? LineStyles[ls] : "single"), ("sz", b.Get(key + "LineWidth", 4)), ("space", 0), ("color", Hex(b.Get(key + "Color", (int)WdColor.wdColorAutomatic))) })
                        e.SetAttribute(new OpenXmlAttribute("w", a.Item1, Wns, Convert.ToString(a.Item2, CultureInfo.InvariantCulture)));
                    borders.Append(e);
                }
                if (borders.HasChildren) to.Append(borders);
                if (b.Props.ContainsKey("Shading.BackgroundPatternColor"))
                    to.Append(El<W.Shading>(("val", "clear"), ("color", "auto"), ("fill", Hex(b.Get("Shading.BackgroundPatternColor", 0)))));
                if (table && b.Get("AllowAutoFit", -1) == 0) to.Append(El<W.TableLayout>(("type", "fixed")));
                var mar = new TM();
                string[] sides = { "Top", "Left", "Bottom", "Right" };
                for (int i = 0; i < 4; i++)
                {
                    if (!b.Props.ContainsKey(sides[i] + "Padding")) continue;
                    var attrs = new (string, object)[] { ("w", Tw(b.Get(sides[i] + "Padding", 0f))), ("type", "dxa") };
                    mar.Append(i == 0 ? El<W.TopMargin>(attrs) : i == 1 ? El<TL>(attrs) : i == 2 ? El<W.BottomMargin>(attrs) : (OpenXmlElement)El<TR>(attrs));
                }
                if (mar.HasChildren) to.Append(mar);
            }

            public W.SectionProperties Section(SectionModel m)
            {
                bool first = _first;
                _first = false;
                var sp = new W.SectionProperties();
                foreach (var kv in m.HeaderFooters.OrderBy(k => k.Key))
                {
                    if (m.Get(kv.Key + ".LinkToPrevious", 0) != 0 && !first) continue;
                    bool header = kv.Key.StartsWith("Header");
                    var type = kv.Key.EndsWith("2") ? W.HeaderFooterValues.First : kv.Key.EndsWith("3") ? W.HeaderFooterValues.Even : W.HeaderFooterValues.Default;
                    string id = PartId(kv.Value, header);
                    sp.Append(header ? (OpenXmlElement)new W.HeaderReference { Type = type, Id = id } : new W.FooterReference { Type = type, Id = id });
                }
                int start = m.Get("Start", 0);
                if (start >= 2 && start < Starts.Length) sp.Append(El<W.SectionType>(("val", Starts[start])));
                sp.Append(El<W.PageSize>(("w", Tw(m.Get("PageWidth", 595.3f))), ("h", Tw(m.Get("PageHeight", 841.9f))),
                    ("orient", m.Get("Orientation", 0) == 1 ? "landscape" : null)));
                sp.Append(El<W.PageMargin>(("top", Tw(m.Get("TopMargin", 72f))), ("right", Tw(m.Get("RightMargin", 72f))), ("bottom", Tw(m.Get("BottomMargin", 72f))),
                    ("left", Tw(m.Get("LeftMargin", 72f))), ("header", Tw(m.Get("HeaderDistance", 36f))), ("footer", Tw(m.Get("FooterDistance", 36f))), ("gutter", 0)));
                if (m.Props.ContainsKey("PageNumberStart")) sp.Append(El<W.PageNumberType>(("start", m.Get("PageNumberStart", 1))));
                if (m.Get("DifferentFirstPageHeaderFooter", 0) != 0) sp.Append(new W.TitlePage());
                return sp;
            }

            private string PartId(Story story, bool header)
            {
                if (_parts.TryGetValue(story, out string id)) return id;
                OpenXmlPart part;
                OpenXmlCompositeElement root;
                if (header) { var hp = _main.AddNewPart<HeaderPart>(); hp.Header = new W.Header(); root = hp.Header; part = hp; }
                else { var fp = _main.AddNewPart<FooterPart>(); fp.Footer = new W.Footer(); root = fp.Footer; part = fp; }
                var outer = _part;
                _part = part;
                Blocks(story, root, 0, story.Length, false);
                _part = outer;
                return _parts[story] = _main.GetIdOfPart(part);
            }

            public W.Styles Styles()
            {
                var styles = new W.Styles(new W.DocDefaults(
                    new W.RunPropertiesDefault(new W.RunPropertiesBaseStyle(El<W.RunFonts>(("ascii", DF.Name), ("hAnsi", DF.Name), ("cs", DF.Name)),
                        El<W.FontSize>(("val", (int)(DF.Size * 2))), El<W.FontSizeComplexScript>(("val", (int)(DF.Size * 2))))),
                    new W.ParagraphPropertiesDefault(new W.ParagraphPropertiesBaseStyle(new W.WidowControl(), Spacing(DP)))));
                foreach (string name in _styles)
                {
                    var st = new W.Style(new W.StyleName { Val = name }) { Type = W.StyleValues.Paragraph, StyleId = StyleId(name) };
                    if (name == "Normal") { st.Default = true; st.Append(new W.PrimaryStyle()); }
                    else st.Append(new W.BasedOn { Val = "Normal" });
                    styles.Append(st);
                }
                foreach (string name in _tableStyles) styles.Append(new W.Style(new W.StyleName { Val = name }) { Type = W.StyleValues.Table, StyleId = StyleId(name) });
                return styles;
            }
        }
    }
}
