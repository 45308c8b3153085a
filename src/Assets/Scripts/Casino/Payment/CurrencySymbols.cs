using System;
using System.Collections.Generic;

namespace com.valravo.CyteTec.Payment
{
    /// <summary>
    /// Currency symbols as the game's fonts can show them.
    /// </summary>
    public static class CurrencySymbols
    {
        // Symbols the fonts lack, and the text shown instead
        private static readonly Dictionary<string, string> REPLACEMENTS = new Dictionary<string, string>
        {
            { "₹", "Rs" }, { "₽", "RUB" }, { "₩", "W" }, { "₺", "TL" }, { "₫", "d" }, { "₴", "UAH" }, { "₱", "PHP" }, { "₪", "ILS" }
        };

        /// <summary>
        /// Null or empty gives an empty string. The trimmed symbol is looked up, so " ₹" gives
        /// "Rs"; a symbol not in the table is returned trimmed.
        /// </summary>
        public static string GetSupportedCurrencySymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return string.Empty;
            }
            string replacement;
            return REPLACEMENTS.TryGetValue(symbol.Trim(), out replacement) ? replacement : symbol.Trim();
        }
    }
}
