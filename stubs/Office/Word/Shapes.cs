// Stand-in for Word's object model (Microsoft.Office.Interop.Word): floating and inline shapes,
// kept on the story they are anchored in (Model.cs). Nothing is drawn: a shape is its properties.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public class Shapes : RangeList<Shape>
    {
        internal readonly Story Story;
        internal Shapes(Story story) { Story = story; }
        internal override List<Shape> Items() => Story.Shapes.Select(s => new Shape(Story, s)).ToList();

        /// <summary>A straight line from (BeginX, BeginY) to (EndX, EndY), anchored at the paragraph of Anchor.</summary>
        public Shape AddLine(float BeginX, float BeginY, float EndX, float EndY, object Anchor = null)
        {
            var at = Anchor as Range;
            Story story = at?.Story ?? Story;
            var m = new ShapeModel();
            m.Set("Type", (int)MsoShapeType.msoLine);
            m.Set("Left", Math.Min(BeginX, EndX));
            m.Set("Top", Math.Min(BeginY, EndY));
            m.Set("Width", Math.Abs(EndX - BeginX));
            m.Set("Height", Math.Abs(EndY - BeginY));
            m.Set("Line.Visible", -1);
            m.Set("Line.Weight", 0.75f);
            m.Set("Line.ForeColor", 0);
            m.Set("AnchorPos", at != null ? story.ParagraphStart(at.Start) : 0);
            m.Set("RelativeHorizontalPosition", (int)WdRelativeHorizontalPosition.wdRelativeHorizontalPositionColumn);
            m.Set("RelativeVerticalPosition", (int)WdRelativeVerticalPosition.wdRelativeVerticalPositionParagraph);
            story.Shapes.Add(m);
            story.Doc?.MarkChanged();
            return new Shape(story, m);
        }

        public Shape AddLine(float BeginX, float BeginY, float EndX, float EndY, ref object Anchor) => AddLine(BeginX, BeginY, EndX, EndY, Anchor);
    }

    /// <summary>Reads and writes one shape's properties under a key prefix ("Line.", "Shadow.", ...).</summary>
    public class ShapePart
    {
        internal readonly ShapeModel Model;
        internal readonly Story Story;
        private readonly string _prefix;
        internal ShapePart(Story story, ShapeModel model, string prefix) { Story = story; Model = model; _prefix = prefix; }
        internal T Get<T>(string key, T fallback) => Model.Get(_prefix + key, fallback);
        internal void Set(string key, object value) { Model.Set(_prefix + key, value); Story.Doc?.MarkChanged(); }
    }

    public class Shape : ShapePart
    {
        internal Shape(Story story, ShapeModel model) : base(story, model, "") { }

        public MsoShapeType Type => (MsoShapeType)Get("Type", (int)MsoShapeType.msoAutoShape);
        public float Left { get => Get("Left", 0f); set => Set("Left", value); }
        public float Top { get => Get("Top", 0f); set => Set("Top", value); }
        public float Width { get => Get("Width", 0f); set => Set("Width", value); }
        public float Height { get => Get("Height", 0f); set => Set("Height", value); }
        public int LockAnchor { get => Get("LockAnchor", 0); set => Set("LockAnchor", value != 0 ? -1 : 0); }
        public int LayoutInCell { get => Get("LayoutInCell", -1); set => Set("LayoutInCell", value != 0 ? -1 : 0); }

        public WdRelativeHorizontalPosition RelativeHorizontalPosition
        {
            get => (WdRelativeHorizontalPosition)Get("RelativeHorizontalPosition", (int)WdRelativeHorizontalPosition.wdRelativeHorizontalPositionColumn);
            set => Set("RelativeHorizontalPosition", (int)value);
        }

        public WdRelativeVerticalPosition RelativeVerticalPosition
        {
            get => (WdRelativeVerticalPosition)Get("RelativeVerticalPosition", (int)WdRelativeVerticalPosition.wdRelativeVerticalPositionParagraph);
            set => Set("RelativeVerticalPosition", (int)value);
        }

        /// <summary>The paragraph the shape is anchored in.</summary>
        public Range Anchor
        {
            get
            {
                int pos = Math.Min(Get("AnchorPos", 0), Story.Length - 1);
                return new Range(Story, Story.ParagraphStart(pos), Story.ParagraphEndMark(pos) + 1);
            }
        }

        public void Delete() { Story.Shapes.Remove(Model); Story.Doc?.MarkChanged(); }

        public LineFormat Line => new LineFormat(Story, Model);
        public WrapFormat WrapFormat => new WrapFormat(Story, Model);
        public ShadowFormat Shadow => new ShadowFormat(Story, Model);
        public ReflectionFormat Reflection => new ReflectionFormat(Story, Model);
        public GlowFormat Glow => new GlowFormat(Story, Model);
        public SoftEdgeFormat SoftEdge => new SoftEdgeFormat(Story, Model);
        public ThreeDFormat ThreeD => new ThreeDFormat(Story, Model);
    }

    public class LineFormat : ShapePart
    {
        internal LineFormat(Story story, ShapeModel model) : base(story, model, "Line.") { }
        public MsoTriState Visible { get => (MsoTriState)Get("Visible", -1); set => Set("Visible", (int)value); }
        public float Weight { get => Get("Weight", 0.75f); set => Set("Weight", value); }
        public float Transparency { get => Get("Transparency", 0f); set => Set("Transparency", value); }
        public ColorFormat ForeColor => new ColorFormat(Story, Model, "Line.ForeColor");
    }

    /// <summary>A colour as an RGB int, kept under its own key.</summary>
    public class ColorFormat : ShapePart
    {
        internal ColorFormat(Story story, ShapeModel model, string key) : base(story, model, key) { }
        public int RGB { get => Get("", 0); set => Set("", value); }
    }

    public class WrapFormat : ShapePart
    {
        internal WrapFormat(Story story, ShapeModel model) : base(story, model, "") { }
        public WdWrapType Type { get => (WdWrapType)Get("WrapType", (int)WdWrapType.wdWrapFront); set => Set("WrapType", (int)value); }
    }

    public class ShadowFormat : ShapePart
    {
        internal ShadowFormat(Story story, ShapeModel model) : base(story, model, "Shadow.") { }
        public MsoTriState Visible { get => (MsoTriState)Get("Visible", 0); set => Set("Visible", (int)value); }
        public float Blur { get => Get("Blur", 0f); set => Set("Blur", value); }
        public float OffsetX { get => Get("OffsetX", 0f); set => Set("OffsetX", value); }
        public float OffsetY { get => Get("OffsetY", 0f); set => Set("OffsetY", value); }
        public float Transparency { get => Get("Transparency", 0f); set => Set("Transparency", value); }
    }

    public class ReflectionFormat : ShapePart
    {
        internal ReflectionFormat(Story story, ShapeModel model) : base(story, model, "Reflection.") { }
        public MsoReflectionType Type { get => (MsoReflectionType)Get("Type", 0); set => Set("Type", (int)value); }
    }

    public class GlowFormat : ShapePart
    {
        internal GlowFormat(Story story, ShapeModel model) : base(story, model, "Glow.") { }
        public float Radius { get => Get("Radius", 0f); set => Set("Radius", value); }
    }

    public class SoftEdgeFormat : ShapePart
    {
        internal SoftEdgeFormat(Story story, ShapeModel model) : base(story, model, "SoftEdge.") { }
        public MsoSoftEdgeType Type { get => (MsoSoftEdgeType)Get("Type", 0); set => Set("Type", (int)value); }
    }

    public class ThreeDFormat : ShapePart
    {
        internal ThreeDFormat(Story story, ShapeModel model) : base(story, model, "ThreeD.") { }
        public MsoTriState Visible { get => (MsoTriState)Get("Visible", 0); set => Set("Visible", (int)value); }
    }

    /// <summary>Inline shapes: characters carrying an inline ShapeModel.</summary>
    public class InlineShapes : RangeList<InlineShape>
    {
        private readonly Story _story;
        private readonly int _from, _to;
        internal InlineShapes(Story story, int from, int to) { _story = story; _from = from; _to = to; }
        internal override List<InlineShape> Items()
        {
            var list = new List<InlineShape>();
            for (int i = _from; i < _to && i < _story.Length; i++)
                if (_story.Chars[i].Tag is ShapeModel m && m.Inline) list.Add(new InlineShape(new Range(_story, i, i + 1)));
            return list;
        }
    }

    public class InlineShape
    {
        internal InlineShape(Range range) { Range = range; }
        public Range Range { get; }
    }

    public partial class Range
    {
        public InlineShapes InlineShapes => new InlineShapes(Story, _start, _end);
    }

    public partial class Document
    {
        public Shapes Shapes => new Shapes(Main);
        public InlineShapes InlineShapes => new InlineShapes(Main, 0, Main.Length);
        public Tables Tables => new Tables(Main, 0, Main.Length);
    }
}
