/*
 * Void callback type for a message string plus the Exception involved; PcitureEditor declares one
 * event of this type.
 */
using System;

namespace CoreLib
{
    public delegate void ConfigSettings(string message, Exception e);
}
