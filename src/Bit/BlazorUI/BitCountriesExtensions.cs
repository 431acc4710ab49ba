/*
 * Maps the current UI culture to a Bit.BlazorUI country. It falls back to the United States when
 * globalization is invariant, when the culture is neutral or unnamed, when RegionInfo rejects the
 * name, or when no country's two-letter code matches.
 */
using System.Globalization;

namespace Bit.BlazorUI;

public static class BitCountriesExtensions
{
    public static BitCountry Current
    {
        get
        {
            if (CultureInfoManager.InvariantGlobalization)
                return BitCountries.UnitedStates;

            var cultureInfo = CultureInfo.CurrentUICulture;
            // A neutral culture such as "en" carries no region, so it cannot name a country.
            if (string.IsNullOrWhiteSpace(cultureInfo.Name) || cultureInfo.IsNeutralCulture)
                return BitCountries.UnitedStates;

            try
            {
                var regionInfo = new RegionInfo(cultureInfo.Name);
                return BitCountries.All.FirstOrDefault(c => string.Equals(c.Iso2, regionInfo.TwoLetterISORegionName, StringComparison.OrdinalIgnoreCase))
                    ?? BitCountries.UnitedStates;
            }
            catch (ArgumentException)
            {
                return BitCountries.UnitedStates;
            }
        }
    }
}
