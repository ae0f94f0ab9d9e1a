// Stand-in for Mono.Android's Android.Views.LayoutInflater: builds views from the app's layout XML
// (Resources/layout/<name>.xml beside the app), Android widget names and the app's own view classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using Android.Content;
using Android.Host;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Reads layout XML and builds each element's view through its (Context, IAttributeSet)
    /// constructor, adding children to their ViewGroup parents depth first.
    /// </summary>
    public class LayoutInflater
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";

        private readonly Context context;

        private LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>
        /// Builds the layout's views. The top view gets root's kind of layout parameters and is
        /// added to root when attachToRoot is set (root is returned then, the top view otherwise).
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(AppPackage.LayoutFile(resource));
            XmlElement top = doc.DocumentElement;
            LayoutAttributes attrs = ReadAttributes(top);
            View view = CreateView(top.Name, attrs);
            ViewGroup.LayoutParams lp = null;
            if (root != null)
            {
                lp = root.GenerateLayoutParams(attrs);
            }
            ViewGroup group = view as ViewGroup;
            if (group != null)
            {
                InflateChildren(top, group);
            }
            if (root != null && attachToRoot)
            {
                root.AddView(view, lp);
                return root;
            }
            // Unattached, lp is dropped, unlike Android, which still sets root's layout parameters
            // on the returned view.
            return view;
        }

        private void InflateChildren(XmlElement element, ViewGroup parent)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                LayoutAttributes attrs = ReadAttributes(child);
                View view = CreateView(child.Name, attrs);
                ViewGroup.LayoutParams lp = parent.GenerateLayoutParams(attrs);
                ViewGroup group = view as ViewGroup;
                if (group != null)
                {
                    InflateChildren(child, group);
                }
                parent.AddView(view, lp);
            }
        }

        private static LayoutAttributes ReadAttributes(XmlElement element)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (XmlAttribute a in element.Attributes)
            {
                // Only android: attributes are kept, while Android's attribute set holds all.
                if (a.NamespaceURI == AndroidNs)
                {
                    values[a.LocalName] = a.Value;
                }
            }
            return new LayoutAttributes(values);
        }

        /// <summary>
        /// A plain name is an Android widget; a dotted one is a class of the app.
        /// </summary>
        private View CreateView(string name, LayoutAttributes attrs)
        {
            Type type = null;
            // Plain names are sought only in Android.Widget here, so View, merge or include find
            // no type; Android also tries android.view and handles those tags.
            if (name.IndexOf('.') < 0)
            {
                Assembly own = typeof(View).Assembly;
                type = own.GetType("Android.Widget." + name);
            }
            else
            {
                type = AppPackage.FindType(name);
            }
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            try
            {
                return (View)ctor.Invoke(new object[] { context, attrs });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>
    /// The android: attributes of one layout element.
    /// </summary>
    internal sealed class LayoutAttributes : IAttributeSet
    {
        private readonly Dictionary<string, string> values;

        internal LayoutAttributes(Dictionary<string, string> values)
        {
            this.values = values;
        }

        internal string Get(string name)
        {
            string v;
            return values.TryGetValue(name, out v) ? v : null;
        }

        /// <summary>
        /// "@+id/name" or "@id/name" as the app's Resource.Id value; 0 when absent.
        /// </summary>
        internal int GetId(string name)
        {
            string v = Get(name);
            if (v == null)
            {
                return 0;
            }
            int slash = v.IndexOf('/');
            return AppPackage.IdValue(v.Substring(slash + 1));
        }

        internal int GetSize(string name)
        {
            string v = Get(name);
            if (v == "match_parent")
            {
                return ViewGroup.LayoutParams.MatchParent;
            }
            if (v == "wrap_content")
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
            return ParseDimension(v);
        }

        internal float GetFloat(string name, float defaultValue)
        {
            string v = Get(name);
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// dp are pixels at density 1.
        /// </summary>
        private static int ParseDimension(string v)
        {
            string number = v.Trim();
            // Only dp is stripped, at density 1; Android also scales dp by density and takes px,
            // sp, pt, in and mm.
            foreach (string unit in new[] { "dp" })
            {
                if (number.EndsWith(unit, StringComparison.Ordinal))
                {
                    number = number.Substring(0, number.Length - unit.Length);
                    break;
                }
            }
            return (int)Math.Round(float.Parse(number, CultureInfo.InvariantCulture));
        }
    }
}
