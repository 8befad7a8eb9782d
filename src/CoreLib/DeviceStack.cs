/*
 * Defines an exception type whose constructors pass an optional message and inner exception
 * straight to Exception.
 */
using System;

namespace CoreLib
{
    public class DeviceStack: Exception
    {
        public DeviceStack()
        {
        }

        public DeviceStack(string currentFilter) : base(currentFilter)
        {
        }

        /// <summary>
        /// The second argument becomes InnerException, keeping the causing exception attached.
        /// </summary>
        public DeviceStack(string currentFilter, Exception logMap) : base(currentFilter, logMap)
        {
        }
    }
}
