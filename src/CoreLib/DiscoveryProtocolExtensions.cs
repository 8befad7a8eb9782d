namespace CoreLib
{
    public static class DiscoveryProtocolExtensions
    {
        /// <summary>
        /// A new array holding the items and then item; the device's setters see a new array, so
        /// their change events fire.
        /// </summary>
        public static T[] DisposeAddin<T>(this T[] items, T item)
        {
            var result = new T[items.Length + 1];
            items.CopyTo(result, 0);
            result[items.Length] = item;
            return result;
        }
    }
}
