/*
 * Plain struct of four doubles; a default instance has all four set to zero.
 */
using NGraphics;

namespace CoreLib
{
    public struct IconList
    {
        public double currentFilter;
        public double logMap;
        public double idToken;
        public double lastTimer;
    }
}
