/*
 * Loads the window markup embedded as the view resource and checks it against what the setup
 * window expects. The icon and image resources must exist, the root must be a Window with no
 * x:Class, and exactly the listed x:Name elements must exist with the listed types. The two
 * animated elements must carry their transforms. With English preferred, every Cyrillic Text or
 * Content value must then translate to something else, which shows it is a SetupLanguage key.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace CalbeRix.Tests
{
    public class ViewTests
    {
        /// <summary>
        /// The XAML namespace that holds the Name and Class attributes checked below.
        /// </summary>
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        [Fact]
        public void ViewHoldsEveryNamedElementThatSetupWindowCastsAndOnlyTranslatableText()
        {
            var assembly = typeof(Engine).Assembly;
            Assert.NotNull(assembly.GetManifestResourceStream("icon"));
            Assert.NotNull(assembly.GetManifestResourceStream("image"));
            XDocument view;
            using (var stream = assembly.GetManifestResourceStream("view")) view = XDocument.Load(stream);
            Assert.Equal("Window", view.Root.Name.LocalName);
            Assert.Null(view.Root.Attribute(X + "Class"));
            var types = new[] {
                "Outer Border", "DragRegion Border", "CloseButton Button", "ContentHost Grid", "WelcomePanel StackPanel", "WelcomeTitle TextBlock", "WelcomeSubtitle TextBlock",
                "InstallPathSection StackPanel", "InstallPath TextBox", "BrowseButton Button", "WebViewStatus TextBlock", "DesktopShortcut CheckBox", "RemoveDataSection StackPanel",
                "RemoveUserData CheckBox", "RemoveDataDetail TextBlock", "ErrorText TextBlock", "ProgressPanel StackPanel", "Spinner Path", "ProgressTitle TextBlock",
                "ProgressDetail TextBlock", "ProgressTrack Grid", "ProgressFill Border", "ProgressPercent TextBlock", "FinishPanel StackPanel", "FinishTitle TextBlock",
                "FinishDetail TextBlock", "LaunchAfter CheckBox", "FooterNote TextBlock", "PrimaryButton Button" };
            // ToDictionary throws on a repeated x:Name, so duplicates fail here too.
            var named = view.Descendants().Where(e => e.Attribute(X + "Name") != null).ToDictionary(e => (string)e.Attribute(X + "Name"), e => e);
            // Both sides are sorted the same way, so only the set of names is compared.
            Assert.Equal(types.Select(t => t.Split(' ')[0]).OrderBy(n => n), named.Keys.OrderBy(n => n));
            // Each entry reads "name type", and the element's local name must equal that type.
            foreach (var type in types) Assert.Equal(type, type.Split(' ')[0] + " " + named[type.Split(' ')[0]].Name.LocalName);
            // The first descendant of ContentHost must hold exactly one element, a
            // TranslateTransform.
            Assert.Equal("TranslateTransform", named["ContentHost"].Descendants().First().Elements().Single().Name.LocalName);
            Assert.Equal("RotateTransform", named["Spinner"].Elements().Single().Elements().Single().Name.LocalName);
            // Apply translates by the Russian key, so every Russian text must be one.
            try
            {
                SetupLanguage.Preference = "en";
                // Only Text and Content attributes are checked, and the range 'А' to 'я' selects
                // the values containing Cyrillic letters.
                foreach (var text in view.Descendants().SelectMany(e => e.Attributes()).Where(a => a.Name == "Text" || a.Name == "Content").Select(a => a.Value).Where(v => v.Any(c => c >= 'А' && c <= 'я')))
                    Assert.NotEqual(text, SetupLanguage.T(text));
            }
            finally { SetupLanguage.Preference = null; }
        }
    }
}
