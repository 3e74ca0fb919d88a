// Stand-in for Syncfusion's SfTabView (XForms): nothing is drawn; the tabs are kept as children so
// their content sits in the page's visual tree and inherits its BindingContext.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabHeaderPosition
    {
        Top,
        Bottom
    }

    public enum TabDisplayMode
    {
        Text,
        Image,
        ImageWithText,
        NoHeader
    }

    public enum SelectionIndicatorPosition
    {
        Top,
        Bottom,
        Fill
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }

        public SelectionIndicatorPosition Position { get; set; }

        public double StrokeThickness { get; set; }
    }

    public class SfTabItem : ContentView
    {
        public string Title { get; set; }

        public double TitleFontSize { get; set; }

        public Color TitleFontColor { get; set; }

        public string FontIconFontFamily { get; set; }

        public string IconFont { get; set; }

        public Color FontIconFontColor { get; set; }

        public Color SelectionColor { get; set; }
    }

    [ContentProperty(nameof(Items))]
    public class SfTabView : Layout<SfTabItem>
    {
        public IList<SfTabItem> Items => Children;

        public int VisibleHeaderCount { get; set; }

        public TabHeaderPosition TabHeaderPosition { get; set; }

        public TabDisplayMode DisplayMode { get; set; }

        public Color TabHeaderBackgroundColor { get; set; }

        public double TabHeight { get; set; }

        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; } = new SelectionIndicatorSettings();

        /// <summary>
        /// Measures and places no child, unlike the real SfTabView, which lays out its header strip
        /// and the selected tab's content.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
        }
    }
}
