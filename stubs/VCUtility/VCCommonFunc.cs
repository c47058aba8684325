// Stand-in for the maker's utility library VCUtility, which can't be had: it holds only what
// Window1.SelectLanguage calls, the user's UI culture name.
using System.Globalization;

namespace VCUtility
{
    /// <summary>
    /// The utility library's common functions, reached through the single Instance.
    /// </summary>
    public class VCCommonFunc
    {
        private static VCCommonFunc g_Instance = new VCCommonFunc();

        public static VCCommonFunc Instance
        {
            get { return g_Instance; }
        }

        /// <summary>
        /// The user's UI culture name, e.g. "fr-CA".
        /// </summary>
        public string CultureFolder
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }
    }
}
