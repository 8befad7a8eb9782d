using System;
using CoreLib;
using LiteHtmlSharp;
using Seldevel.ScriptedDOMPage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Screens: script-rendered pages (ScreenServer) and scripted DOM pages (VectorInvoker).
    /// </summary>
    public class ScreenTests
    {
        public ScreenTests()
        {
            // DialogScope refuses to start until the host has set the status it shows to scripts.
            DialogScope.ActiveStatus = "test";
        }

        /// <summary>
        /// Loads a page through VectorInvoker and collects its bound controls by element id.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, ControlHtmlElement> LoadDomPage(string html)
        {
            var controls = new System.Collections.Generic.Dictionary<string, ControlHtmlElement>();
            var invoker = new VectorInvoker(new Container(), action => action(), new Type[0]);
            invoker.PublishAssembly += control => controls[control.ID] = control;
            invoker.QuoteDirectory(html);
            return controls;
        }

        /// <summary>
        /// A folder of page files, made for one test, read through FolderRegistryInfo.
        /// </summary>
        private static FolderRegistryInfo PageFolder(params string[] namesAndTexts)
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N"));
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                string path = System.IO.Path.Combine(folder, namesAndTexts[i]);
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, namesAndTexts[i + 1]);
            }
            return new FolderRegistryInfo(folder);
        }

        [Fact]
        public void PageTemplate_ScriptBuildsTheHtmlFromItsArguments()
        {
            var folder = PageFolder("list.html",
                "<ul><% for (var i = 0; i < items.length; i++) { %><li><%= items[i] %></li><% } %></ul>");

            string html = folder.SaveMethod("list.html", new System.Collections.Generic.Dictionary<string, object>
            {
                { "items", new[] { "alpha", "beta" } }
            });

            Assert.Equal("<ul><li>alpha</li><li>beta</li></ul>", html);
        }

        [MetaUI.MetaSettingOption(MetaUI.MemberInclusion.OptOut)]
        public class PageSettings
        {
            public string Target { get; set; } = "127.0.0.1";
        }

        /// <summary>
        /// Asks ScreenServer for a page of the folder, with the given settings.
        /// </summary>
        private static ScreenService.IScreenResponse RequestPage(FolderRegistryInfo folder, string page, MetaUI.MetaSettings settings)
        {
            var server = new ScreenService.ScreenServer(folder, null);
            return server.GetPage(new NetworkDictionary { Page = page, EditableSettings = settings });
        }

        // The settings reach the page script under the argument name the server gives them (a
        // hidden name, used here as the code names it).
        private static readonly string SettingsArgument = SymbolList.QuoteDirectory(1261);

        [Fact]
        public void ScreenServer_PageHtmlIsBuiltByItsScriptFromTheSettings()
        {
            var folder = PageFolder("target.html", "<h1><%= " + SettingsArgument + ".GetSetting('Target').ValueStr %></h1>");
            var settings = new MetaUI.MetaSettings(new PageSettings());

            var response = RequestPage(folder, "target.html", settings);

            Assert.Equal("<h1>127.0.0.1</h1>", response.HTML);
            Assert.Same(settings, response.EditableSettings);
        }

        [Fact]
        public void ScreenServer_PageWithoutExtensionGetsTheDefaultFileName()
        {
            var folder = PageFolder(System.IO.Path.Combine("status", SymbolList.QuoteDirectory(1383)), "<p>default page</p>");

            Assert.Equal("<p>default page</p>", RequestPage(folder, "status", new MetaUI.MetaSettings()).HTML);
        }

        [Fact]
        public void ScreenServer_MissingPageFallsBackOnce()
        {
            // The fallback page name has no extension, so it takes the default file name too.
            var fallback = System.IO.Path.Combine(SymbolList.QuoteDirectory(1406), SymbolList.QuoteDirectory(1383));
            var folder = PageFolder(fallback, "<p>fallback</p>");

            Assert.Equal("<p>fallback</p>", RequestPage(folder, "missing.html", new MetaUI.MetaSettings()).HTML);
        }

        [Fact]
        public void ScriptedDomPage_ControlValuesAreBoundToTheirElements()
        {
            var controls = LoadDomPage("<html><body><textarea id=\"box\"></textarea><input type=\"checkbox\" id=\"check\"></body></html>");
            var box = (TextBoxControlHtmlElement)controls["box"];
            var check = Assert.IsType<CheckableControlHtmlElement>(controls["check"]);
            string changedTo = null;
            box.TextChanged += (control, text) => changedTo = text;

            box.Text = "typed";
            check.IsChecked = true;

            Assert.Equal("typed", box.HtmlElement.TextContent);
            Assert.Equal("typed", changedTo);
            Assert.True(((AngleSharp.Html.Dom.IHtmlInputElement)check.HtmlElement).IsChecked);
        }

        [Fact]
        public void ScriptedDomPage_ButtonClickHandlerChangesTheText()
        {
            // The click expression sits in the attribute the control reads it from (a hidden
            // name, used here as the code names it).
            var controls = LoadDomPage(
                "<html><body><textarea id=\"box\">before</textarea>" +
                "<button id=\"go\" " + SymbolList.PhoneField + "=\"setText('after click')\">Go</button>" +
                "<script>function setText(s) { document.getElementById('box').textContent = s; }</script>" +
                "</body></html>");

            var box = Assert.IsType<TextBoxControlHtmlElement>(controls["box"]);
            var button = Assert.IsType<ButtonControlHtmlElement>(controls["go"]);
            Assert.Equal("before", box.Text);

            button.Click();

            Assert.Equal("after click", box.Text);
        }
    }
}
