/*
 * Void callback type taking ITargetHostChangedArgs; any method with a matching signature converts
 * to it.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void AspectList(ITargetHostChangedArgs args);
}
