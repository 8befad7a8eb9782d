/*
 * Holds one license entry: an identifier, product name, license type, link and license text.
 */
namespace Seldevel.ViewModel
{
    public class OpenSourceProductLicense
    {
        public string ID { get; set; }

        public string ProductName { get; set; }

        public string LicenseType { get; set; }

        public string LicenseLink { get; set; }

        public string LicenseContent { get; set; }
    }
}
