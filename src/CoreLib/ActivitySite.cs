namespace CoreLib
{
    /// <summary>
    /// The product's feature set, held by PackageSerializer.Features; no caller reads a feature.
    /// </summary>
    public class ActivitySite
    {
    }
}
