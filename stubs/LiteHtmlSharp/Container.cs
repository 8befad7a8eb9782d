// Stands in for LiteHtmlSharp, the wrapper of a native HTML layout engine that cannot be had: a plain
// container that keeps the callbacks and lays nothing out, so no element has layout info.
using System;

namespace LiteHtmlSharp
{
    public class Container
    {
        public Func<string, bool> ShouldCreateElementCallback { get; set; }

        public Func<string, string, ElementInfo, int> CreateElementCallback { get; set; }

        public event Action<string> AnchorClicked;

        public Document Document { get; } = new Document();

        /// <summary>
        /// Nothing is rendered.
        /// </summary>
        public void Render(string html)
        {
        }
    }

    public class Document
    {
        /// <summary>
        /// Always null: without a layout engine no element has a position or size.
        /// </summary>
        public ElementInfo GetElementInfo(int id)
        {
            return null;
        }
    }

    public class ElementInfo
    {
        public int PosX { get; set; }
        public int PosY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
