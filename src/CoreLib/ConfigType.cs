/*
 * Void callback type receiving only an Exception.
 */
using System;

namespace CoreLib
{
    public delegate void ConfigType(Exception e);
}
