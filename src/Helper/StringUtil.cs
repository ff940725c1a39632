/*
 * Splits a "key=value;key=value" string into a dictionary with trimmed keys and values; pairs
 * without a value are skipped, and repeated keys throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace GoogleConnect.Helper {
    public class StringUtil {
        public static IDictionary<string, string> ToDictionary(string str, char keySeparator, char separator, System.Collections.Generic.IEqualityComparer<string> keyComparer = null) {
            // For example "ClientId = a ; Scopes=x y" gives ClientId to "a" and Scopes to "x y".
            var reg = new Regex($"\\s*(?<key>[^{keySeparator}{separator}]+){keySeparator}(?<value>[^{separator}]+)");
            return reg.Matches(str.Trim()).Cast<Match>().ToDictionary(m => m.Groups["key"].Value.Trim(), m=> m.Groups["value"].Value.Trim(), keyComparer);
        }

        private StringUtil() {
        }
    }

}
