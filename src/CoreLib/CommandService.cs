using System;
using System.Collections.Generic;

namespace CoreLib
{
    /// <summary>
    /// Holds the licence providers (DirectoryLoader) the activation store hands the licence
    /// service, and the three dates last given to it.
    /// </summary>
    public class CommandService
    {
        readonly List<DirectoryLoader> providers = new List<DirectoryLoader>();
        DateTime first, second, third;

        public void TestDeployment(DirectoryLoader provider)
        {
            providers.Add(provider);
        }

        public void FindConfig(DateTime first, DateTime second, DateTime third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }
    }
}
