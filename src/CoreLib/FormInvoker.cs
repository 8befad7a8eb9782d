/*
 * Unmanaged struct of an untyped pointer, a Stub pointer, integers and a native int. The Stub*
 * field is allowed only because Stub is itself unmanaged.
 */
using System.Collections.Concurrent;

namespace CoreLib
{
    public unsafe struct FormInvoker
    {
        public void* currentFilter;
        public uint aaw;
        public Stub* aax;
        public int aay;
        public nint aaz;
        public int logMap;
        public int idToken;
    }
}
