/*
 * Looks up localized text in the assembly's embedded resource table for the current thread's UI
 * culture, falling back to the key itself when no entry is found.
 */
using System;
using System.Globalization;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace torsaTix.PC.Helpers
{
    /// <summary>
    /// 翻译帮助类
    /// </summary>
    public class TranslateHelper
    {
        /// <summary>
        /// Lazy, so the ResourceManager is built on the first lookup; ResourceId is a const, so its
        /// value is set even though it is declared below.
        /// </summary>
        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(
            () => new ResourceManager(ResourceId, typeof(TranslateHelper).GetTypeInfo().Assembly));

        private const string ResourceId = "torsaTix.PC.Properties.Resources";

        /// <summary>
        /// 初始化
        /// </summary>
        public TranslateHelper()
        {
        }

        /// <summary>
        /// 获取翻译文本
        /// </summary>
        public static string GetString(string text)
        {
            if (text == null) return "";
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            string ret = resmgr.Value.GetString(text, culture);
            // An unknown key comes back unchanged, e.g. "Cancel" with no entry returns "Cancel"; a
            // null key returns "".
            if (ret == null) ret = text;
            return ret;
        }
    }
}
