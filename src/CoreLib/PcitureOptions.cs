/*
 * Void callback type taking one message string, the same shape as RegistryFactory.
 */
namespace CoreLib
{
    public delegate void PcitureOptions(string message);
}
