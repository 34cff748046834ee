/*
 * Normalises South African phone numbers between the local form (leading 0) and the international
 * form (+27), and validates mobile numbers. FormatToInternational does all the parsing. The
 * validation and local-format methods run its output through further checks, so any change to its
 * branches changes them too. Input it cannot recognise comes back unchanged, not reduced to
 * digits.
 */
using System;
using System.Text.RegularExpressions;

namespace LORNEZA.Helpers
{
    public static class SouthAfricanPhoneHelper
    {
        private static readonly string[] ValidPrefixes =
        {
            "71", "72", "73", "74", "76", "78", "79",
            "81", "82", "83", "84", "85", "86", "87",
            "88", "89"
        };

        public static string FormatToInternational(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return phoneNumber;

            // Strips every non-digit, so spaces, dashes, brackets and a leading + are all ignored.
            var digits = Regex.Replace(phoneNumber, @"\D", "");

            // Example: "082 123 4567" becomes the digits 0821234567 and returns +27821234567.
            if (digits.StartsWith("0") && digits.Length >= 10)
                return "+27" + digits.Substring(1);

            if (digits.StartsWith("27") && digits.Length >= 11)
                return "+" + digits;

            if (digits.Length == 9)
                return "+27" + digits;

            if (digits.Length == 10 && digits.StartsWith("0"))
                return "+27" + digits.Substring(1);

            return phoneNumber;
        }

        public static bool IsValidSouthAfricanNumber(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return false;

            var digits = FormatToInternational(phoneNumber);

            // Only +27 followed by exactly nine digits passes, so an eleven-digit local number
            // fails here.
            if (!Regex.IsMatch(digits, @"^\+27[0-9]{9}$"))
                return false;

            var localPart = digits.Substring(3);

            if (localPart.Length != 9)
                return false;

            // Example: +27821234567 leaves 821234567, which starts with "82" and passes.
            foreach (var prefix in ValidPrefixes)
            {
                if (localPart.StartsWith(prefix))
                    return true;
            }

            return false;
        }

        public static string GetLocalFormat(string phoneNumber)
        {
            var digits = FormatToInternational(phoneNumber);

            // Turns +27821234567 back into 0821234567.
            if (digits.StartsWith("+27"))
                return "0" + digits.Substring(3);

            return phoneNumber;
        }

        public static string GetInternationalFormat(string phoneNumber)
        {
            return FormatToInternational(phoneNumber);
        }
    }
}
