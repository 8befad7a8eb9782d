/*
 * Void callback type taking only a sender object, with no event arguments.
 */
namespace CoreLib
{
    public delegate void AssistantContext(object sender);
}
