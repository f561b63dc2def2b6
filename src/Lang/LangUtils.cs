/*
 * Switches the WPF interface language and reads localized strings from the application's
 * resources. LoadLanguage moves the matching "/Lang/Lang.{culture}.xaml" merged dictionary to the
 * end of the merged list and sets the thread cultures. GetDynamicString then resolves keys against
 * those resources. Language keeps the chosen name in appSettings through ConfigUtil.
 */
using System.Linq;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Collections.Generic;
using System.Windows;
using PhonebookServer.Utils;

namespace PhonebookServer.Lang
{
    public class LangUtils
    {
        public static string Language
        {
            get
            {
                return ConfigUtil.GetAppConfig("LANGUAGE");
            }
            set
            {
                ConfigUtil.SetAppConfig("LANGUAGE", value);
            }
        }

        public static string GetDynamicString(string Key)
        {
            string str = string.Empty;

            if (Key != null)
            {
                try
                {
                    // FindResource throws on a key that no resource defines, and the catch
                    // swallows it, so a missing or null key yields an empty string.
                    str = Application.Current.FindResource(Key).ToString();
                }
                catch { }
            }
            return str;
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        /// <param name="culture"></param>
        public static void LoadLanguage(string culture)
        {
            if (culture == null) return;

            var dictionaryList = new List<ResourceDictionary>();
            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
            {
                dictionaryList.Add(dictionary);
            }
            var requestedCulture = string.Format("/Lang/Lang.{0}.xaml", culture);
            var resource = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));

            // Example: "fr-FR" with no matching dictionary falls back to the en-US one, while the
            // thread cultures below still become fr-FR.
            if (resource == null)
            {
                requestedCulture = @"/Lang/Lang.en-US.xaml";
                resource = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            }

            if (resource != null)
            {
                // Removing and re-adding puts the dictionary last, and WPF searches merged
                // dictionaries from last to first, so its keys override the same keys in the
                // others.
                Application.Current.Resources.MergedDictionaries.Remove(resource);
                Application.Current.Resources.MergedDictionaries.Add(resource);
            }

            // new CultureInfo throws CultureNotFoundException for an unknown name, and by then the
            // dictionary has already been switched.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
        }
    }
}
