namespace CoreLib
{
    sealed class StoreToken
    {
        internal static ProjectTable currentFilter;
    }
}
