/*
 * Void callback type for handlers that receive an ICommentChangeArgs.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void AspectOptions(ICommentChangeArgs args);
}
