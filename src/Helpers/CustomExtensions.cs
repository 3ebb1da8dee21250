/*
 * Extension methods that read claims from a user principal and turn currency, dates and byte
 * counts into display strings. Admin and all-data checks go by claim type only, while the user ID
 * and user code come from the first matching claim's value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

namespace CyraLia.Web.Helpers

{
    public static class CustomExtensions
    {
        /// <summary>
        /// Matches on claim type alone, so a claim of that type counts whatever its value, even
        /// "false".
        /// </summary>
        public static bool HasClaim(this ClaimsPrincipal principal, string clainName)
        {
            return principal.HasClaim(x => x.Type == clainName);
        }
        public static bool IsAdmin(this ClaimsPrincipal principal)
        {
            if (principal == null)
                return false;

            return principal.HasClaim("Admin");
        }
        public static string GetUserId(this ClaimsPrincipal principal)
        {
            // Gives null when the principal has no name-identifier claim.
            return principal.FindFirstValue(ClaimTypes.NameIdentifier);
        }
        public static bool CanSeeAllData(this ClaimsPrincipal principal)
        {
            if (principal == null)
                return false;

            return principal.HasClaim("CanSeeAllData");
        }
        /// <summary>
        /// Gives an empty string for a null principal but null when the principal lacks the claim,
        /// so callers must handle both results.
        /// </summary>
        public static string GetUserCode(this ClaimsPrincipal principal)
        {
            if (principal == null)
                return "";

            Claim claim = principal.Claims.FirstOrDefault(x => x.Type == "CodigoBanker");

            return claim?.Value;
        }

        public static string ToCurrency(this double number, string cultureInfo = "pt-BR")
        {
            // Works on a clone of the culture's number format; "C2" gives two decimals, e.g.
            // 1234.5 in pt-BR becomes R$ 1.234,50 with a dot for thousands and a comma for
            // decimals.
            NumberFormatInfo nfi = (NumberFormatInfo)new CultureInfo(cultureInfo).NumberFormat.Clone();
            return number.ToString("C2", nfi);
        }

        public static string ToCurrency(this double? number, string cultureInfo = "pt-BR")
        {
            // A null value is formatted as zero, not as an empty string.
            return number.GetValueOrDefault().ToCurrency(cultureInfo);
        }

        public static string ToCurrency(this decimal number, string cultureInfo = "pt-BR")
        {
            NumberFormatInfo nfi = (NumberFormatInfo)new CultureInfo(cultureInfo).NumberFormat.Clone();
            return number.ToString("C2", nfi);
        }

        public static string ToCurrency(this decimal? number, string culture = "pt-BR")
        {
            return number.GetValueOrDefault().ToCurrency(culture);
        }

        public static string ToDate(this DateTime data)
        {
            // Day/month/year with no time; the slashes in the pattern are replaced by the current
            // culture's date separator.
            return data.ToString("dd/MM/yyyy");
        }

        public static string ToDate(this DateTime? data)
        {
            // Unlike the non-nullable overload, a missing date gives an empty string.
            if (data == null)
                return "";

            return ((DateTime)data).ToDate();
        }

        public static string ToMegaBytes(this long value)
        {
            // Zero or negative sizes give "0" with no unit.
            if (value <= 0)
                return "0";

            // Divides by 1024 twice and rounds to two places, in the current culture, e.g. 1572864
            // becomes "1.5 MB".
            return (Math.Round((value / 1024.0) / 1024.0, 2)).ToString() + " MB";
        }

        public static string ToMegaBytes(this int value)
        {
            if (value <= 0)
                return "0";

            return (Math.Round((value / 1024.0) / 1024.0, 2)).ToString() + " MB";
        }

    }
}
