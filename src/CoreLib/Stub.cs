/*
 * Unmanaged struct of an untyped pointer and an int; FormInvoker holds a pointer to it.
 */
using Jint.Parser;
using Newtonsoft.Json;
using MagHubClient;

namespace CoreLib
{
    public unsafe struct Stub
    {
        public void* currentFilter;
        public int aav;
    }
}
