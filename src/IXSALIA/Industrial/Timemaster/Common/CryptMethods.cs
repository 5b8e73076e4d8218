using System;
using System.Text;

namespace IXSALIA.Industrial.Timemaster.Common
{
    /// <summary>
    /// Verschlüsselung der Werte in der Terminal-Registrierung (Freischaltung und Kunden-ID).
    /// Beide Verfahren sind symmetrisch: zweimal angewendet ergibt sich der ursprüngliche Text.
    /// </summary>
    public static class CryptMethods
    {
        /// <summary>
        /// Verschlüsselt bzw. entschlüsselt eine Freischaltung.
        /// </summary>
        public static string CryptString(string text)
        {
            return Rotate(text);
        }

        /// <summary>
        /// Verschlüsselt bzw. entschlüsselt die Kunden-ID. Ein leerer Text bleibt leer.
        /// </summary>
        public static string LicCryptString(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return String.Empty;
            }
            char[] reversed = text.ToCharArray();
            Array.Reverse(reversed);
            return Rotate(new string(reversed));
        }

        /// <summary>
        /// Dreht die druckbaren ASCII-Zeichen ('!' bis '~') um die Hälfte ihres Bereiches weiter.
        /// </summary>
        private static string Rotate(string text)
        {
            if (text == null)
            {
                return String.Empty;
            }
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c >= '!' && c <= '~')
                {
                    sb.Append((char)('!' + ((c - '!' + 47) % 94)));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
