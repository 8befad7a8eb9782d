/*
 * Void callback type. ServerType.ViewOutline has this exact signature, so that method group
 * converts to it.
 */
namespace CoreLib
{
    public delegate void ProjectLoader(VectorOptions persist, DialogStream session, bool newlyPersisted);
}
