/*
 * Void callback type receiving a StubScope, the three-value enum declared in this project.
 */
namespace CoreLib
{
    public delegate void DatabaseConverter(StubScope state);
}
