// Stand-in for Rhino (RhinoCommon): display conduits, the renderer (whose draw calls do nothing),
// dialogs, icons and the Windows host's main window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rhino.Geometry;

namespace Rhino.Display
{
    // Enabled conduits are kept in enabling order; a redraw calls PostDrawObjects on each, then
    // DrawForeground on each.
    public abstract class DisplayConduit
    {
        static readonly List<DisplayConduit> enabled = new List<DisplayConduit>();
        public bool Enabled
        {
            get { lock (enabled) return enabled.Contains(this); }
            set { lock (enabled) { if (!value) enabled.Remove(this); else if (!enabled.Contains(this)) enabled.Add(this); } }
        }
        protected virtual void PostDrawObjects(DrawEventArgs e) { }
        protected virtual void DrawForeground(DrawEventArgs e) { }
        internal static void DrawAll()
        {
            DisplayConduit[] now;
            lock (enabled) now = enabled.ToArray();
            var e = new DrawEventArgs();
            foreach (var c in now) c.PostDrawObjects(e);
            foreach (var c in now) c.DrawForeground(e);
        }
    }

    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs() { }
        public DisplayPipeline Display { get; } = new DisplayPipeline();
    }

    // The renderer: nothing is drawn.
    public class DisplayPipeline
    {
        internal DisplayPipeline() { }
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) { }
        public void DrawArrow(Line line, Color color, double screenSize, double relativeSize) { }
        public void DrawMeshWires(Mesh mesh, Color color) { }
        public void DrawSprites(DisplayBitmap bitmap, DisplayBitmapDrawList items, float size, bool sizeInWorldSpace) { }
    }

    public class DisplayBitmap
    {
        public DisplayBitmap(Bitmap bitmap) { Bitmap = bitmap; }
        internal Bitmap Bitmap { get; }
    }

    public class DisplayBitmapDrawList
    {
        public Point3d[] Points { get; private set; } = new Point3d[0];
        public Color[] Colors { get; private set; } = new Color[0];
        public void SetPoints(IEnumerable<Point3d> points) { Points = points.ToArray(); Colors = new Color[0]; }
        public void SetPoints(IEnumerable<Point3d> points, IEnumerable<Color> colors) { Points = points.ToArray(); Colors = colors.ToArray(); }
    }
}

namespace Rhino.UI
{
    public static class Dialogs
    {
        /// <summary>
        /// In this stub the message is written to standard output as "title: message", whereas
        /// Rhino shows a message box.
        /// </summary>
        public static void ShowMessage(string message, string title) => Console.Out.WriteLine(title + ": " + message);
    }

    public static class DrawingUtilities
    {
        // The icon from the assembly's manifest resource (the caller's assembly when null).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Icon LoadIconWithScaleDown(string iconName, int sizeDesired, Assembly assembly)
        {
            assembly = assembly ?? Assembly.GetCallingAssembly();
            using (Stream s = assembly.GetManifestResourceStream(iconName))
                return s == null ? null : new Icon(s, sizeDesired, sizeDesired);
        }
    }
}

namespace RhinoWindows
{
    public static class RhinoWinApp
    {
        /// <summary>
        /// Always null in this stub; in Rhino this is Rhino's main window.
        /// </summary>
        public static System.Windows.Forms.IWin32Window MainWindow => null;
    }
}

namespace RhinoWindows.Forms
{
    public static class Dpi
    {
        /// <summary>
        /// Returns the value unchanged, ignoring display scaling, whereas Rhino scales it by the
        /// screen's DPI.
        /// </summary>
        public static int ScaleInt(int value) => value;
    }
}
