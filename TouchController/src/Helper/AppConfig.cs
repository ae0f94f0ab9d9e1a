/*
 * Keeps the app's chosen language and a table of localized property values, and applies those
 * values to views and activities by reflection. The language is saved as the only content of
 * config.xml in the app's files directory. The static constructor starts from a default code and,
 * if that file exists, loads the saved code through the Language setter, which raises
 * LanguageChanged and then writes the file back. Init fills LanguageTable from a DataTable. The
 * SetLanguage overloads and GetLanguageText then read only the branch for the current Language.
 * LanguageTable is nested as language, then class name, then control property name, then target
 * property name, ending in the string value.
 */
using Android.App;
using DevOperate;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using TouchController.activity;

namespace TouchController.Helper
{
    public static class AppConfig
    {
        /// <summary>
        /// Raised by the Language setter before the file is saved. No handler can be attached while
        /// the static constructor runs, so that first load only saves.
        /// </summary>
        public static event Action LanguageChanged;

        private static string _language;
        public static string Language
        {
            set
            {
                // The field is assigned before the event fires, so handlers that read Language
                // already see the new value.
                _language = value;
                LanguageChanged?.Invoke();
                // Each assignment rewrites config.xml, even when the value is unchanged.
                SaveConfig();
            }
            get
            {
                return _language;
            }
        }

        public static Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, string>>>> LanguageTable = new Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, string>>>>();

        static AppConfig()
        {
            _language = "L003";
            // The same path is built in SaveConfig, so a saved language is found here on the next
            // start.
            string path = Application.Context.FilesDir + "/config.xml";
            if (File.Exists(path))
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                // Expects the Config root element that SaveConfig writes. A file without a
                // Language child keeps the default code.
                XmlNode xmlNode = document.SelectSingleNode("Config").SelectSingleNode("Language");
                if (xmlNode != null)
                {
                    // Goes through the setter, so loading a saved language also re-saves the file.
                    Language = xmlNode.InnerText;

                }
            }
        }

        public static void SaveConfig()
        {
            // Builds a fresh document each time, so config.xml ends up holding only the Language
            // element and any other content is replaced.
            string path = Application.Context.FilesDir + "/config.xml";
            XmlElement root = null;
            // The root out parameter receives the created root element, which the Language node is
            // appended to.
            XmlDocument xmlDoc = DevExtHelper.CreateXml("Config", out root);
            var node = xmlDoc.CreateElement("Language");
            node.InnerText = Language;
            root.AppendChild(node);
            xmlDoc.Save(path);
        }

        /// <summary>
        /// Each row needs lang, val, class, ctrl and prop columns. For example, a row with lang
        /// "L1", class "MainView", ctrl "Title", prop "Text" and val "Hello" ends up as
        /// LanguageTable["L1"]["MainView"]["Title"]["Text"] = "Hello". A later row with the same
        /// four keys overwrites the earlier value.
        /// </summary>
        internal static void Init(DataTable langdtt)
        {
            // Clearing first makes each call replace the table rather than merge into it.
            LanguageTable.Clear();
            for (int i = 0; i < langdtt.Rows.Count; i++)
            {
                var row = langdtt.Rows[i];
                string lang = row["lang"].ToString();
                string val = row["val"].ToString();
                string cls = row["class"].ToString();
                string ctrl = row["ctrl"].ToString();
                string prop = row["prop"].ToString();
                if (!LanguageTable.ContainsKey(lang))
                {
                    LanguageTable[lang] = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
                }
                if (!LanguageTable[lang].ContainsKey(cls))
                {
                    LanguageTable[lang][cls] = new Dictionary<string, Dictionary<string, string>>();
                }
                if (!LanguageTable[lang][cls].ContainsKey(ctrl))
                {
                    LanguageTable[lang][cls][ctrl] = new Dictionary<string, string>();
                }
                LanguageTable[lang][cls][ctrl][prop] = val;
            }
        }

        /// <summary>
        /// Returns an empty string when the language, class or control, or its Text, is missing.
        /// </summary>
        internal static string GetLanguageText(string cls, string ctrl)
        {
            // Uses the current Language, so the same class and control can give a different string
            // after Language changes.
            if (LanguageTable.ContainsKey(Language))
            {
                var d = LanguageTable[Language];
                if (d.ContainsKey(cls))
                {
                    if (d[cls].ContainsKey(ctrl) && d[cls][ctrl].ContainsKey("Text"))
                    {
                        return d[cls][ctrl]["Text"];
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Applies the table to the whole window view tree first, then to the activity's own public
        /// properties. These are matched by the activity's runtime class name, without namespace.
        /// </summary>
        internal static void SetLanguage(MyActivity v)
        {
            if (LanguageTable.ContainsKey(Language))
            {
                var d = LanguageTable[Language];
                SetLanguage(v.Window.DecorView);

                Type type = v.GetType(); ;
                var cls = type.Name;
                if (d.ContainsKey(cls))
                {
                    foreach (var item in d[cls])
                    {
                        var ctrl = item.Key;
                        // The table's control key must be the name of a public property on the
                        // activity. Keys that match no property are skipped.
                        var ctrlInfo = type.GetProperty(ctrl);
                        if (ctrlInfo != null)
                        {
                            var c = ctrlInfo.GetValue(v);
                            if (c != null)
                            {
                                foreach (var item2 in item.Value)
                                {
                                    var prop = item2.Key;
                                    var propInfo = c.GetType().GetProperty(prop);
                                    if (propInfo != null)
                                    {
                                        // The stored value is a string, so the target property
                                        // must accept a string.
                                        propInfo.SetValue(c, item2.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Children are handled before the view itself, and each recursive call checks the table
        /// again for the current language. Entries are matched by the view's runtime class name.
        /// Each control key names a property of the view, and the table's property keys are then
        /// set on the object that property returns.
        /// </summary>
        public static void SetLanguage(Android.Views.View v)
        {
            if (LanguageTable.ContainsKey(Language))
            {
                var d = LanguageTable[Language];
                if (v is Android.Views.ViewGroup)
                {
                    Android.Views.ViewGroup g = v as Android.Views.ViewGroup;
                    for (int i = 0; i < g.ChildCount; i++)
                    {
                        SetLanguage(g.GetChildAt(i));
                    }
                }

                Type type = v.GetType(); ;
                var cls = type.Name;
                if (d.ContainsKey(cls))
                {
                    foreach (var item in d[cls])
                    {
                        var ctrl = item.Key;
                        var ctrlInfo = type.GetProperty(ctrl);
                        if (ctrlInfo != null)
                        {
                            var c = ctrlInfo.GetValue(v);
                            // A control property that currently returns null is skipped, and the
                            // remaining controls are still processed.
                            if (c == null)
                            {
                                continue;
                            }
                            foreach (var item2 in item.Value)
                            {
                                var prop = item2.Key;
                                var propInfo = c.GetType().GetProperty(prop);
                                if (propInfo != null)
                                {
                                    propInfo.SetValue(c, item2.Value);
                                    // Setting Checked to its opposite and back leaves the state
                                    // unchanged. A ToggleButton updates its shown text whenever
                                    // Checked is set, so this shows the newly assigned texts at
                                    // once.
                                    if (c is Android.Widget.ToggleButton)
                                    {
                                        var tb = c as Android.Widget.ToggleButton;
                                        bool check = tb.Checked;
                                        tb.Checked = !check;
                                        tb.Checked = check;
                                    }
                                }
                            }
                        }
                    }
                }
                // Requests a redraw so the new values are shown.
                v.Invalidate();
            }
        }
    }
}
