// Stand-in for Xamarin.Essentials' AppInfo: the version of the app's AndroidManifest.xml, which the
// Android project copies beside the program.
using System;
using System.IO;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

        static string Manifest(string attribute) =>
            (string)XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Attribute(Android + attribute);

        public static string BuildString => Manifest("versionCode");

        public static string VersionString => Manifest("versionName");
    }
}
