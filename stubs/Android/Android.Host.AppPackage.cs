// Part of the stand-in phone (no Android counterpart): what the phone knows of the installed app -
// its assembly and folder, its Resource ids and layouts (by reflection), its manifest, and the data
// folders the host gave it (temp folders when no host set any).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Android.Host
{
    internal static class AppPackage
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly object Gate = new object();
        private static Assembly assembly;
        private static string appDir;
        private static string dataDir;
        private static Dictionary<string, int> ids;
        private static Dictionary<int, string> idNames;
        private static Dictionary<int, string> layouts;
        private static string packageName;
        private static string versionName;

        /// <summary>
        /// Installs the app: its assembly, the folder holding Assets, Resources and Properties,
        /// and the data folder for its files and external storage.
        /// </summary>
        internal static void Install(Assembly app, string folder, string data)
        {
            lock (Gate)
            {
                assembly = app;
                appDir = folder;
                dataDir = data;
                ids = null;
                idNames = null;
                layouts = null;
                packageName = null;
                versionName = null;
            }
        }

        internal static string AppDir
        {
            get { return appDir ?? AppContext.BaseDirectory; }
        }

        private static string DataDir
        {
            get { return dataDir ?? Path.Combine(Path.GetTempPath(), "android-stand-in"); }
        }

        internal static string FilesDir
        {
            get { return Directory.CreateDirectory(Path.Combine(DataDir, "files")).FullName; }
        }

        internal static string ExternalDir
        {
            get { return Directory.CreateDirectory(Path.Combine(DataDir, "sdcard")).FullName; }
        }

        internal static string PackageName
        {
            get
            {
                ReadManifest();
                return packageName;
            }
        }

        internal static string VersionName
        {
            get
            {
                ReadManifest();
                return versionName;
            }
        }

        private static void ReadManifest()
        {
            lock (Gate)
            {
                if (packageName != null)
                {
                    return;
                }
                string path = Path.Combine(AppDir, "Properties", "AndroidManifest.xml");
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                XmlElement manifest = doc.DocumentElement;
                packageName = manifest.GetAttribute("package");
                versionName = manifest.GetAttribute("versionName", AndroidNs);
            }
        }

        /// <summary>
        /// The app's Resource class: the class named Resource.
        /// </summary>
        private static Type ResourceClass
        {
            get
            {
                return assembly.GetTypes()
                    .Where(t => t.Name == "Resource")
                    .FirstOrDefault();
            }
        }

        private static Dictionary<string, int> Fields(string nestedClass)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            Type resource = ResourceClass;
            Type nested = resource.GetNestedType(nestedClass);
            foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                result[f.Name] = (int)f.GetRawConstantValue();
            }
            return result;
        }

        private static void LoadIds()
        {
            if (ids != null)
            {
                return;
            }
            ids = Fields("Id");
            idNames = new Dictionary<int, string>();
            foreach (KeyValuePair<string, int> kv in ids)
            {
                idNames[kv.Value] = kv.Key;
            }
        }

        /// <summary>
        /// The Resource.Id value of a name.
        /// </summary>
        internal static int IdValue(string name)
        {
            lock (Gate)
            {
                LoadIds();
                return ids[name];
            }
        }

        internal static bool HasId(string name)
        {
            lock (Gate)
            {
                LoadIds();
                return ids.ContainsKey(name);
            }
        }

        internal static string IdName(int id)
        {
            lock (Gate)
            {
                LoadIds();
                string name;
                return idNames.TryGetValue(id, out name) ? name : null;
            }
        }

        /// <summary>
        /// Resources/layout/NAME.xml in the app's folder, NAME being the Resource.Layout field
        /// whose value is the id.
        /// </summary>
        internal static string LayoutFile(int resource)
        {
            string name;
            lock (Gate)
            {
                if (layouts == null)
                {
                    layouts = new Dictionary<int, string>();
                    foreach (KeyValuePair<string, int> kv in Fields("Layout"))
                    {
                        layouts[kv.Value] = kv.Key;
                    }
                }
                name = layouts[resource];
            }
            string folder = Path.Combine(AppDir, "Resources", "layout");
            string path = Path.Combine(folder, name + ".xml");
            return path;
        }

        /// <summary>
        /// A class of the app by its full name.
        /// </summary>
        internal static Type FindType(string fullName)
        {
            return assembly.GetType(fullName);
        }
    }
}
