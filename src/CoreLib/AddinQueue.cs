/*
 * Void callback type taking ICollectorStatusEventArgs. FileLoader has the same signature, but the
 * two delegate types do not convert to each other.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void AddinQueue(ICollectorStatusEventArgs args);
}
