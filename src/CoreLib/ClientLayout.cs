/*
 * Delegate type that maps a string parameter named scriptSrcUrl to a returned string.
 */
namespace CoreLib
{
    public delegate string ClientLayout(string scriptSrcUrl);
}
