// Stand-in for Xamarin.Essentials' Preferences: off a phone the served package only throws. Each
// shared name is kept in a file of its own in the app's data folder, as Android keeps its shared
// preferences, so values survive a restart.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string FileOf(string sharedName) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sharedName + ".xml");

        static XElement Load(string sharedName) =>
            File.Exists(FileOf(sharedName)) ? XElement.Load(FileOf(sharedName)) : new XElement("map");

        static XElement Find(XElement map, string key) =>
            map.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == key);

        public static bool ContainsKey(string key, string sharedName) => Find(Load(sharedName), key) != null;

        public static string Get(string key, string defaultValue, string sharedName) =>
            Find(Load(sharedName), key)?.Value ?? defaultValue;

        public static void Set(string key, string value, string sharedName)
        {
            var map = Load(sharedName);
            Find(map, key)?.Remove();
            map.Add(new XElement("string", new XAttribute("name", key), value));
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf(sharedName)));
            map.Save(FileOf(sharedName));
        }
    }
}
