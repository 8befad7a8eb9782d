// Stands in for the NGraphics library (not served by any registry): path operations, the image
// interfaces and ICanvas with the drawing calls the graph code makes.
using System.Collections.Generic;

namespace NGraphics
{
    public abstract class PathOp
    {
        public Point Point { get; }

        protected PathOp(double x, double y)
        {
            Point = new Point(x, y);
        }
    }

    public class MoveTo : PathOp
    {
        public MoveTo(double x, double y)
            : base(x, y)
        {
        }
    }

    public class LineTo : PathOp
    {
        public LineTo(double x, double y)
            : base(x, y)
        {
        }
    }

    public interface IImage
    {
    }

    public interface IImageCanvas : ICanvas
    {
    }

    /// <summary>
    /// Text is placed with its baseline at the frame's Y (or the point's Y).
    /// </summary>
    public interface ICanvas
    {
        void SaveState();
        void RestoreState();
        void Translate(double dx, double dy);
        void Scale(double sx, double sy);
        void Rotate(double degrees);
        TextMetrics MeasureText(string text, Font font);
        void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null);
        void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);
        void DrawRectangle(Rect frame, Pen pen = null, Brush brush = null);
        void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null);
    }

    public static class CanvasExtensions
    {
        public static void FillRectangle(this ICanvas canvas, double x, double y, double width, double height, Color color)
        {
            canvas.DrawRectangle(new Rect(x, y, width, height), null, new SolidBrush(color));
        }

        public static void FillRectangle(this ICanvas canvas, Rect frame, Color color)
        {
            canvas.DrawRectangle(frame, null, new SolidBrush(color));
        }

        public static void FillRectangle(this ICanvas canvas, Rect frame, Brush brush)
        {
            canvas.DrawRectangle(frame, null, brush);
        }

        public static void StrokeRectangle(this ICanvas canvas, Rect frame, Color color, double width = 1)
        {
            canvas.DrawRectangle(frame, new Pen(color, width), null);
        }

        public static void DrawRectangle(this ICanvas canvas, double x, double y, double width, double height, Pen pen = null, Brush brush = null)
        {
            canvas.DrawRectangle(new Rect(x, y, width, height), pen, brush);
        }

        public static void DrawEllipse(this ICanvas canvas, double x, double y, double width, double height, Pen pen = null, Brush brush = null)
        {
            canvas.DrawEllipse(new Rect(x, y, width, height), pen, brush);
        }

        public static void DrawLine(this ICanvas canvas, double x1, double y1, double x2, double y2, Color color, double width = 1)
        {
            canvas.DrawPath(new PathOp[] { new MoveTo(x1, y1), new LineTo(x2, y2) }, new Pen(color, width), null);
        }

        public static void DrawText(this ICanvas canvas, string text, Point point, Font font, Brush brush)
        {
            canvas.DrawText(text, new Rect(point.X, point.Y, 0, 0), font, TextAlignment.Left, null, brush);
        }
    }
}
