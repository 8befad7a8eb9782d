/*
 * Void callback type receiving a message string; PcitureEditor declares one event of this type.
 */
namespace CoreLib
{
    public delegate void RegistryFactory(string message);
}
