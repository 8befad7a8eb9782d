/*
 * NGraphics image contract that adds an interlacing switch and saving to a Stream.
 */
using System.IO;
using NGraphics;

namespace CoreLib
{
    public interface FileSet : IImage
    {
        void EnableInterlacing(bool enable);
        void Save(Stream target);
    }
}
