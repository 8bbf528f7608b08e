using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace Telvoro.TubeBox.UI.Suggest
{
    /// <summary>
    /// Suggests earlier searches while the user types.
    /// </summary>
    public static class MicroSearchEngine
    {
        /// <summary>
        /// The stored (HTML-encoded) searches whose text contains the typed text, ignoring case,
        /// in stored order; none for a missing store.
        /// </summary>
        public static IEnumerable<string> Search(string text, StringCollection store)
        {
            if (store == null)
            {
                return new List<string>();
            }
            return store.Cast<string>()
                .Where(item => HttpUtility.HtmlDecode(item).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }
    }
}
