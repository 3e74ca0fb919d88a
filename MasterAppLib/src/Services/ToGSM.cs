using System.Linq;

namespace MasterAppLib.Services
{
    public static class ToGSM
    {
        /// <summary>
        /// The characters of the GSM 03.38 7-bit alphabet, then those of its extension table.
        /// </summary>
        private const string GSM = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?" +
            "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà" +
            "\f^{}\\[~]|€";

        /// <summary>
        /// Drops each character that an SMS in the GSM alphabet cannot carry.
        /// </summary>
        public static string FilterNonGSM(string text)
        {
            return new string(text.Where(c => GSM.IndexOf(c) >= 0).ToArray());
        }
    }
}
