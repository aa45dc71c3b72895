// Stands in for FairyGUI's UIPackage, UIConfig and Stage: packages are names only; a url "ui://..." makes the game's binder class whose URL constant it is.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FairyGUI
{
    public class UIPackage
    {
        static readonly List<string> _packages = new List<string>();
        static Dictionary<string, Type> _binders;

        public static void AddPackage(string assetPath)
        {
            if (!_packages.Contains(assetPath))
                _packages.Add(assetPath);
        }

        public static GObject CreateObjectFromURL(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            if (_binders == null)
            {
                _binders = new Dictionary<string, Type>();
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.IsDynamic)
                        continue;
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (Type t in types)
                    {
                        if (t == null || !typeof(GObject).IsAssignableFrom(t))
                            continue;
                        FieldInfo f = t.GetField("URL", BindingFlags.Public | BindingFlags.Static);
                        if (f != null && f.IsLiteral && f.GetValue(null) is string u)
                            _binders[u] = t;
                    }
                }
            }
            Type type;
            return _binders.TryGetValue(url, out type) ? (GObject)Activator.CreateInstance(type) : null;
        }
    }

    public class UIConfig
    {
        public static string defaultFont = string.Empty;
    }

    public class Stage
    {
        /// <summary>True while the pointer is over a shown window (set by whoever plays the input).</summary>
        public static bool isTouchOnUI;
    }
}
