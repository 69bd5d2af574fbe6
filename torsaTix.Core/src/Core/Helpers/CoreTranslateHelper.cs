/*
 * Looks up a translation by key in this assembly's embedded resources for the current thread's UI
 * culture, and returns the key itself when none is found.
 */
namespace torsaTix.Core.Helpers
{
    using System;
    using System.Reflection;
    using System.Resources;
    using System.Threading;

    public class CoreTranslateHelper
    {
        private const string ResourceId = "torsaTix.Core.Resources.Resources";

        /// <summary>
        /// Built once, on the first lookup, and shared by every later call.
        /// </summary>
        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(
            () => new ResourceManager(
                ResourceId,
                typeof(CoreTranslateHelper).GetTypeInfo().Assembly));

        public CoreTranslateHelper()
        {
        }

        public static string GetString(string text)
        {
            // A null key gives an empty string rather than a lookup.
            if (text == null)
            {
                return "";
            }

            var ci = Thread.CurrentThread.CurrentUICulture;
            var translation = resmgr.Value.GetString(text, ci);

            if (translation == null)
            {
                translation = text;
            }

            return translation;
        }
    }
}
