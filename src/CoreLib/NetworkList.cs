/*
 * Void callback type receiving a single Exception.
 */
using System;

namespace CoreLib
{
    public delegate void NetworkList(Exception exception);
}
