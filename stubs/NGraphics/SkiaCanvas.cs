// Stands in for an NGraphics platform canvas (NGraphics is not served by any registry): an ICanvas
// that draws into a bitmap with SkiaSharp and saves it as a PNG file.
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace NGraphics
{
    /// <summary>
    /// Text with neither pen nor brush is drawn black; shapes and paths with neither draw nothing.
    /// A font family that is not installed falls back to the default typeface.
    /// </summary>
    public class SkiaCanvas : IImageCanvas, IDisposable
    {
        private readonly SKBitmap bitmap;
        private readonly SKCanvas canvas;

        public SkiaCanvas(double width, double height)
        {
            bitmap = new SKBitmap(Math.Max(1, (int)Math.Ceiling(width)), Math.Max(1, (int)Math.Ceiling(height)));
            canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);
        }

        public void SavePng(string path)
        {
            canvas.Flush();
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
            using (var file = File.Create(path))
            {
                data.SaveTo(file);
            }
        }

        public void Dispose()
        {
            canvas.Dispose();
            bitmap.Dispose();
        }

        public void SaveState() => canvas.Save();

        public void RestoreState() => canvas.Restore();

        public void Translate(double dx, double dy) => canvas.Translate((float)dx, (float)dy);

        public void Scale(double sx, double sy) => canvas.Scale((float)sx, (float)sy);

        public void Rotate(double degrees) => canvas.RotateDegrees((float)degrees);

        public TextMetrics MeasureText(string text, Font font)
        {
            using (var skFont = ToSkFont(font))
            {
                return new TextMetrics(skFont.MeasureText(text ?? string.Empty), skFont.Metrics.Descent - skFont.Metrics.Ascent);
            }
        }

        public void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            using (var skFont = ToSkFont(font))
            {
                var x = frame.X;
                var width = skFont.MeasureText(text);
                if (alignment == TextAlignment.Center)
                {
                    x += (frame.Width - width) / 2;
                }
                else if (alignment == TextAlignment.Right)
                {
                    x += frame.Width - width;
                }
                if (pen == null && brush == null)
                {
                    brush = new SolidBrush(Colors.Black);
                }
                Paint(pen, brush, paint => canvas.DrawText(text, (float)x, (float)frame.Y, SKTextAlign.Left, skFont, paint));
            }
        }

        public void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null)
        {
            using (var path = new SKPath())
            {
                foreach (var op in ops)
                {
                    if (op is MoveTo)
                    {
                        path.MoveTo((float)op.Point.X, (float)op.Point.Y);
                    }
                    else
                    {
                        path.LineTo((float)op.Point.X, (float)op.Point.Y);
                    }
                }
                Paint(pen, brush, paint => canvas.DrawPath(path, paint));
            }
        }

        public void DrawRectangle(Rect frame, Pen pen = null, Brush brush = null)
        {
            Paint(pen, brush, paint => canvas.DrawRect(ToSkRect(frame), paint));
        }

        public void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null)
        {
            Paint(pen, brush, paint => canvas.DrawOval(ToSkRect(frame), paint));
        }

        /// <summary>
        /// Fills with the brush first, then strokes with the pen.
        /// </summary>
        private static void Paint(Pen pen, Brush brush, Action<SKPaint> draw)
        {
            if (brush is SolidBrush solid)
            {
                using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill, Color = ToSkColor(solid.Color) })
                {
                    draw(paint);
                }
            }
            if (pen != null)
            {
                using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, Color = ToSkColor(pen.Color), StrokeWidth = (float)pen.Width })
                {
                    draw(paint);
                }
            }
        }

        private static SKFont ToSkFont(Font font)
        {
            var typeface = SKTypeface.FromFamilyName(font.Family) ?? SKTypeface.Default;
            return new SKFont(typeface, (float)font.Size);
        }

        private static SKRect ToSkRect(Rect frame)
        {
            return SKRect.Create((float)frame.X, (float)frame.Y, (float)frame.Width, (float)frame.Height);
        }

        private static SKColor ToSkColor(Color color)
        {
            return new SKColor(ToByte(color.Red), ToByte(color.Green), ToByte(color.Blue), ToByte(color.Alpha));
        }

        private static byte ToByte(double fraction)
        {
            return (byte)Math.Round(Math.Min(1, Math.Max(0, fraction)) * 255);
        }
    }
}
