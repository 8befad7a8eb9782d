/*
 * Parameterless exception that the workspace parser throws when a required element is absent.
 */
using System;

namespace CoreLib
{
    public class AssistantHelper : Exception
    {
        public AssistantHelper()
            : base()
        {
        }
    }
}
