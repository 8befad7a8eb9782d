/*
 * Keeps one DeploymentType value in a static field, at its default value until assigned.
 */
using Seldevel.Licensing;

namespace CoreLib
{
    sealed class ContextToken
    {
        internal static DeploymentType currentFilter;
    }
}
