/*
 * Void callback type taking ICollectorStatusEventArgs, the same shape as AddinQueue.
 */
using Seldevel.Controller;
using Newtonsoft.Json;

namespace CoreLib
{
    public delegate void FileLoader(ICollectorStatusEventArgs status);
}
