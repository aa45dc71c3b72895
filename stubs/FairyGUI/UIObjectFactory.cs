// Stands in for FairyGUI's UIObjectFactory: the class that loaders are made of (SetLoaderExtension) and new objects by type.
using System;

namespace FairyGUI
{
    public enum ObjectType
    {
        Loader
    }

    public static class UIObjectFactory
    {
        static Type s_Loader;

        public static void SetLoaderExtension(Type type)
        {
            s_Loader = type;
        }

        public static GObject NewObject(ObjectType type)
        {
            return s_Loader != null ? (GObject)Activator.CreateInstance(s_Loader) : new GLoader();
        }
    }
}
