/*
 * Builds delimited text in a StringBuilder one row at a time, tracking the current row and how
 * many values the row holds. AllocateDirectory appends a value, prefixing a SymbolList separator
 * when the row already has one. QuoteDirectory ends the current row if it is non-empty and can
 * start the next row with a value. The text is read with ToString or written as UTF-8 to a stream.
 */
using System;
using System.Text;
using System.IO;

namespace CoreLib
{
    public class DatabaseToken
    {
        /// <summary>
        /// Counts completed rows; it only increases, and only in QuoteDirectory.
        /// </summary>
        private int cursorRow;
        private StringBuilder data = new StringBuilder();

        public StringBuilder Data
        {
            get
            {
                return this.data;
            }
            private set
            {
                this.data = value;
            }
        }

        public int CursorRow
        {
            get
            {
                return this.cursorRow;
            }
            private set
            {
                this.cursorRow = value;
            }
        }
        private int cursorCol;
        public int CursorCol
        {
            get
            {
                return this.cursorCol;
            }
            private set
            {
                this.cursorCol = value;
            }
        }

        public void QuoteDirectory(string value = null)
        {
            // An empty row is never terminated, so repeated calls without values add no blank
            // lines. For example, QuoteDirectory() then QuoteDirectory("a") leaves "a" alone on
            // row 0 with CursorCol 1.
            if (this.CursorCol > 0)
            {
                this.Data.Append(Environment.NewLine);
                int num = this.CursorRow;
                this.CursorRow = num + 1;
                this.CursorCol = 0;
            }
            if (value != null)
            {
                this.AllocateDirectory(value);
            }
        }

        public void AllocateDirectory(string value)
        {
            // The separator goes between values, never before the first. Writing "x" then "y"
            // gives x, separator, y, and CursorCol ends at 2.
            if (this.CursorCol > 0)
            {
                this.Data.Append(SymbolList.QuoteDirectory(179));
            }
            this.Data.Append(value);
            this.CursorCol++;
        }

        public override string ToString()
        {
            return this.Data.ToString();
        }

        public void PublishAssembly(Stream stream)
        {
            // Encoding.UTF8 writes a byte order mark first. Disposing the writer also closes the
            // caller's stream, so the stream cannot be used afterwards.
            using (StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8))
            {
                streamWriter.Write(this.Data);
            }
        }
    }
}
