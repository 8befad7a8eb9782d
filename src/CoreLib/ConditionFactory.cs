/*
 * Holds one MetaUI ScriptException in a static field, at its default value until assigned.
 */
using MetaUI;

namespace CoreLib
{
    sealed class ConditionFactory
    {
        internal static ScriptException currentFilter;
    }
}
