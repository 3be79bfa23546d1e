/*
 * Checks codes against the configured pattern through one shared instance, which fetches the
 * pattern from ApplicationConfig on every call instead of holding it, so a changed BarcodeRegex
 * applies from the next call on.
 */
namespace BrameVio._3P.Tools.Util
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Config;

    /// <summary>
    /// Keeps the codes that match cameraSetting.BarcodeRegex.
    /// </summary>
    public class ValidBarcodeHelper
    {
        private static readonly ValidBarcodeHelper m_instance = new ValidBarcodeHelper();

        public static ValidBarcodeHelper GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// The matching codes, in order and once each.
        /// </summary>
        public List<string> GetValidBarcode(List<string> barcodeList)
        {
            // A null BarcodeRegex makes Regex.IsMatch throw for any non-empty list, so config.xml
            // must set it.
            string pattern = ApplicationConfig.Instance().config.cameraSetting.BarcodeRegex;
            List<string> valid = new List<string>();
            foreach (string code in barcodeList)
            {
                // The duplicate test runs first; for example, ["A1", "A1", "B-"] against
                // ^[0-9A-Za-z]+$ gives ["A1"].
                if (!valid.Contains(code) && Regex.IsMatch(code, pattern))
                {
                    valid.Add(code);
                }
            }
            return valid;
        }
    }
}
