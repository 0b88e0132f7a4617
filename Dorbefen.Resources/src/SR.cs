/*
 * Looks up resources from the assembly that contains T. The static constructor builds one
 * ResourceManager named after that assembly, and the public static methods pass it to protected
 * overloads that accept any manager.
 */
using System.Globalization;
using System.Resources;

namespace Dorbefen.Resources
{
    public abstract class SR<T>
    {
        protected const string ELLIPSIS = "...";

        protected const int MAX_LEN = 1024;

        /// <summary>
        /// LEN leaves room for ELLIPSIS, so a shortened argument is exactly MAX_LEN long: 1024 - 3
        /// = 1021 characters plus "...".
        /// </summary>
        protected static readonly int LEN;

        private static readonly ResourceManager _resources;

        /// <summary>
        /// A null culture makes ResourceManager fall back to the current UI culture.
        /// </summary>
        public static CultureInfo Culture =>   
            null;  

        public static ResourceManager Resources => _resources;

        static SR()
        {
            LEN = MAX_LEN - ELLIPSIS.Length;
      
            var assembly = typeof(T).Assembly;
            _resources   = new ResourceManager(assembly.GetName().Name, assembly);
        }

        protected SR() {}


        public static object GetObject(string name)
        {
            return GetObject(Resources, name);
        }

        protected static object GetObject(ResourceManager resources, string name)
        {
            return resources.GetObject(name, Culture);
        }


        public static string GetString(string name)
        {
            return GetString(Resources, name);
        }

        protected static string GetString(ResourceManager resources, string name)
        {
            return resources.GetString(name, Culture);
        }


        public static string GetString(string name, params object[] args)
        {
            return GetString(Resources, name, args);
        }

        // ReSharper disable once MemberCanBePrivate.Global
        protected static string GetString(ResourceManager resources, string name, params object[] args)
        {
            var format = resources.GetString(name, Culture);
            if (format == null)
                return null;

            if (args == null || args.Length <= 0) 
                return format;

            // Any string argument longer than MAX_LEN is replaced within the args array itself, so
            // a 2000-character string becomes 1021 characters plus the ellipsis.
            for (var i = 0; i < args.Length; i++)
                if (args[i] is string arg && arg.Length > MAX_LEN)
                    args[i] = arg.Substring(0, LEN) + ELLIPSIS;

            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
