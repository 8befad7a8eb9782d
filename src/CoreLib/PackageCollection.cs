/*
 * Void callback type receiving an ITraceIntervalChangedArgs parameter named interval.
 */
namespace CoreLib
{
    public delegate void PackageCollection(Seldevel.Controller.ITraceIntervalChangedArgs interval);
}
