// Stand-in for Office's ribbon and task-pane interfaces (Microsoft.Office.Core): only the members
// the add-in uses. Office can't be had here; the stand-in host (stubs/WordHost) implements
// IRibbonUI and IRibbonControl and shows the panes that CTPFactory creates.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1, msoTriStateToggle = -3, msoTriStateMixed = -2 }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }

    public enum MsoShapeType
    {
        msoShapeTypeMixed = -2, msoAutoShape = 1, msoCallout = 2, msoChart = 3, msoComment = 4,
        msoFreeform = 5, msoGroup = 6, msoEmbeddedOLEObject = 7, msoFormControl = 8, msoLine = 9,
        msoLinkedOLEObject = 10, msoLinkedPicture = 11, msoOLEControlObject = 12, msoPicture = 13,
        msoPlaceholder = 14, msoTextEffect = 15, msoMedia = 16, msoTextBox = 17, msoCanvas = 20
    }

    public enum MsoReflectionType { msoReflectionTypeMixed = -2, msoReflectionTypeNone = 0, msoReflectionType1 = 1 }

    public enum MsoSoftEdgeType { msoSoftEdgeTypeMixed = -2, msoSoftEdgeTypeNone = 0, msoSoftEdgeType1 = 1 }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface ICustomTaskPaneConsumer
    {
        void CTPFactoryAvailable(ICTPFactory CTPFactoryInst);
    }

    public interface ICTPFactory
    {
        CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow);
    }

    /// <summary>A task pane holding one control; the host shows it while Visible is true.</summary>
    public class CustomTaskPane
    {
        private bool _visible;
        private int _width = 300;
        private MsoCTPDockPosition _dock = MsoCTPDockPosition.msoCTPDockPositionRight;

        public CustomTaskPane(string title, object contentControl)
        {
            Title = title;
            ContentControl = contentControl;
        }

        public string Title { get; }
        public object ContentControl { get; }

        public bool Visible { get => _visible; set { _visible = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public int Width { get => _width; set { _width = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public MsoCTPDockPosition DockPosition { get => _dock; set { _dock = value; Changed?.Invoke(this, EventArgs.Empty); } }

        /// <summary>Raised when the visibility, width or dock position changes, so the host re-lays it out.</summary>
        public event EventHandler Changed;
    }

    /// <summary>
    /// Creates task panes as Office does through COM: the control is the class whose [ProgId]
    /// matches the id asked for, found by reflection over the loaded assemblies.
    /// </summary>
    public class CTPFactory : ICTPFactory
    {
        public event EventHandler<CustomTaskPane> PaneCreated;

        public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(t => typeof(Control).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                    .Cast<ProgIdAttribute>().Any(p => string.Equals(p.Value, CTPAxID, StringComparison.OrdinalIgnoreCase)));
            if (type == null)
                throw new COMException("No control is registered under the ProgId " + CTPAxID);
            var pane = new CustomTaskPane(CTPTitle, Activator.CreateInstance(type));
            PaneCreated?.Invoke(this, pane);
            return pane;
        }
    }
}
