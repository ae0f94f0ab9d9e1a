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
        private static int nextId = 0x7f7f0000;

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
                packageName = assembly == null ? "" : assembly.GetName().Name;
                versionName = "";
                string path = Path.Combine(AppDir, "Properties", "AndroidManifest.xml");
                if (!File.Exists(path))
                {
                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                XmlElement manifest = doc.DocumentElement;
                if (manifest.HasAttribute("package"))
                {
                    packageName = manifest.GetAttribute("package");
                }
                versionName = manifest.GetAttribute("versionName", AndroidNs);
            }
        }

        /// <summary>
        /// The app's Resource class: a class named Resource with a nested class Id.
        /// </summary>
        private static Type ResourceClass
        {
            get
            {
                if (assembly == null)
                {
                    return null;
                }
                return assembly.GetTypes()
                    .Where(t => t.Name == "Resource" && t.GetNestedType("Id") != null)
                    .OrderBy(t => (t.Namespace ?? "").Length)
                    .FirstOrDefault();
            }
        }

        private static Dictionary<string, int> Fields(string nestedClass)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            Type resource = ResourceClass;
            Type nested = resource == null ? null : resource.GetNestedType(nestedClass);
            if (nested == null)
            {
                return result;
            }
            foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (f.FieldType == typeof(int))
                {
                    result[f.Name] = (int)(f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(null));
                }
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
                if (!idNames.ContainsKey(kv.Value))
                {
                    idNames[kv.Value] = kv.Key;
                }
            }
        }

        /// <summary>
        /// The Resource.Id value of a name; a name the app has no field for gets an id of its own.
        /// </summary>
        internal static int IdValue(string name)
        {
            lock (Gate)
            {
                LoadIds();
                int value;
                if (!ids.TryGetValue(name, out value))
                {
                    value = nextId++;
                    ids[name] = value;
                    idNames[value] = name;
                }
                return value;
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
                if (!layouts.TryGetValue(resource, out name))
                {
                    throw new FileNotFoundException(string.Format("Resource ID #0x{0:x} is not a layout", resource));
                }
            }
            string folder = Path.Combine(AppDir, "Resources", "layout");
            string path = Path.Combine(folder, name + ".xml");
            if (!File.Exists(path) && Directory.Exists(folder))
            {
                path = Directory.GetFiles(folder, "*.xml")
                    .FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p), name, StringComparison.OrdinalIgnoreCase)) ?? path;
            }
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Layout file not found: " + path, path);
            }
            return path;
        }

        /// <summary>
        /// A class of the app (or of any loaded assembly) by its full name.
        /// </summary>
        internal static Type FindType(string fullName)
        {
            Type t = assembly == null ? null : assembly.GetType(fullName);
            if (t != null)
            {
                return t;
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(fullName);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }
    }
}
