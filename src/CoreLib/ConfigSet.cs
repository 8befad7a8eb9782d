namespace CoreLib
{
    /// <summary>
    /// Members carry the implicit values 0, 1 and 2 in declaration order, so reordering them
    /// changes stored or compared values.
    /// </summary>
    public enum ConfigSet
    {
        currentFilter,
        logMap,
        idToken,
        // Names the column code uses: the first value aligns left, the last right.
        Left = currentFilter,
        Right = idToken,
    }
}
