using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using NGraphics;

// ReSharper disable once CheckNamespace

namespace CoreLib
{
    public class AssemblyInfo
    {
        public const int currentFilter = 580;
        public const int logMap = 650;

        public AssemblyInfo() {
            this.jk = openSourceLicenses.Value;
        }

        public static readonly RgbColor jh = RgbColor.FromHex("#73B4E0", 1);
        private static Lazy<Seldevel.ViewModel.OpenSourceProductLicense[]> openSourceLicenses = new Lazy<Seldevel.ViewModel.OpenSourceProductLicense[]>(AllocateDirectory);
        private static Lazy<string> masterCss =
            new Lazy<string>(() => ScreenResources.Resources.GetString("MasterCss", true));
        public static string MasterCss {
            get { return masterCss.Value; }
        }
        public Seldevel.ViewModel.OpenSourceProductLicense[] jk;

        public void QuoteDirectory(ImageInvoker currentFilter) {
            // Create the dialog page content
            var vector = currentFilter.Invoke(MasterCss);
            string masterHTMLFilename = "AppLicense.html";
            string licenseDialogHtml =
                ScreenResources.Resources.GetString(masterHTMLFilename, true);

            var licenseByInjection = new Dictionary<string, object> {
                {"licenseByDataSource", this.jk}
            };

            // Invoke the dialog page with the content
            string licenseDialogContentPage =
                new FileProvider(false).ClearAssistant(masterHTMLFilename, licenseDialogHtml,
                    licenseByInjection, new TextFileTable());

            vector.JSEngine = new DialogScope(null, new[] {
                Type.GetTypeFromHandle(TemplateConverter.QuoteDirectory()),
                Type.GetTypeFromHandle(AspectDictionary.QuoteDirectory()),
                Type.GetTypeFromHandle(PathStack.QuoteDirectory()),
                Type.GetTypeFromHandle(SolutionEventArgs.QuoteDirectory())
            }, false);

            DialogScope jsEngine = vector.JSEngine.QuoteDirectory("view_license_treeview_item_click", new Action<string, IHtmlElement, IHtmlElement>((
                string viewName, IHtmlElement lv, IHtmlElement tv) =>
            {
                if (lv.ClassList.Contains("closed")) {
                    lv.ClassList.Remove("closed");
                    tv.TextContent = this.jk.First(x => x.ID == viewName).LicenseContent;
                }
                else {
                    lv.ClassList.Add("closed");
                    tv.TextContent = "";
                }
                vector.FindConfig();
            }));

            vector.QuoteDirectory(licenseDialogContentPage);
        }

        private class TextFileTable : RegistryInfo
        {
            public override byte[] DisposeAddin(string currentFilter) {
                return null;
            }
        }

        private static Seldevel.ViewModel.OpenSourceProductLicense[] AllocateDirectory() {
            var openSourceLicenses = ScreenResources.Resources.GetResourceEntries("LICENSE");
            var licenses = new List<Seldevel.ViewModel.OpenSourceProductLicense>();
            var index = 0;
            foreach (var license in openSourceLicenses) {
                var properties = ScreenResources.Resources.GetString(license, true).Split(new[] { '\n' }, 4, StringSplitOptions.RemoveEmptyEntries);
                var l = new Seldevel.ViewModel.OpenSourceProductLicense {
                    ID = (++index).ToString(),
                    ProductName = properties[0],
                    LicenseType = properties[1],
                    LicenseLink = properties[2],
                    LicenseContent = properties[3]
                };
                Uri uri;
                if (!Uri.TryCreate(l.LicenseLink, UriKind.Absolute, out uri)
                    || !uri.Scheme.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception($"{l.LicenseLink} is invalid. License Link must be an absolute URI starting with 'http'.");
                }
                licenses.Add(l);
            }
            return licenses.OrderBy(x => x.ProductName).ToArray();
        }
        public delegate VectorInvoker ImageInvoker(string masterCss);
    }
}
