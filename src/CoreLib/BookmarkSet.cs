/*
 * Bundles two caller-supplied callbacks: one receives PacketInformation results and one receives
 * exceptions.
 */
using System;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    public class BookmarkSet
    {
        public Action<PacketInformation> PacketResponseCallback { get; set; }
        public Action<Exception> EngineContextExceptionCallback { get; set; }
    }
}
