/*
 * Stand-in for Bit.BlazorUI's enums and class-style types: only the members this project uses.
 */
using System.Globalization;

namespace Bit.BlazorUI;

public enum BitAlignment { Start, Center, End, SpaceBetween, Stretch }
public enum BitColor { Primary, Secondary, Tertiary, Info, Success, Warning, SevereWarning, Error, PrimaryBackground, SecondaryBackground, TertiaryBackground, PrimaryForeground, SecondaryForeground, TertiaryForeground }
public enum BitColorKind { Primary, Secondary, Tertiary, Transparent }
public enum BitDir { Ltr, Rtl, Auto }
public enum BitFontWeight { Normal, SemiBold, Bold }
public enum BitImageFit { None, Contain, Cover, CenterCover }
public enum BitPersonaPresence { None, Offline, Online, Away, Busy, DoNotDisturb }
public enum BitPersonaSize { Size24, Size32, Size40, Size48, Size56, Size72, Size100 }
public enum BitPosition { TopStart, TopEnd, BottomStart, BottomEnd }
public enum BitScreenQuery { LtSm, Sm, Md, Lg }
public enum BitSize { Small, Medium, Large }
public enum BitTypography { H1, H2, H3, H4, H5, H6, Subtitle1, Subtitle2, Body1, Body2, Caption1, Caption2 }
public enum BitVariant { Fill, Outline, Text }

public static class BitIconName
{
    public const string Download = "Download";
    public const string FavoriteStar = "FavoriteStar";
}

public class BitClassStyles
{
    public string? Root { get; set; }
}
public class BitButtonClassStyles : BitClassStyles { public string? Primary { get; set; } }
public class BitCardClassStyles : BitClassStyles { public string? Title { get; set; } public string? Cover { get; set; } }
public class BitNumberFieldClassStyles : BitClassStyles { }
public class BitSearchBoxClassStyles : BitClassStyles { }
public class BitVirtualizeClassStyles : BitClassStyles { public string? Item { get; set; } }
public class BitPanelClassStyles : BitClassStyles { public string? Container { get; set; } public string? Body { get; set; } }
public class BitPivotClassStyles : BitClassStyles { public string? Body { get; set; } }
public class BitDialogClassStyles : BitClassStyles { public string? Message { get; set; } }
public class BitAccordionClassStyles : BitClassStyles { public string? Header { get; set; } public string? Actions { get; set; } public string? Description { get; set; } }
public class BitPersonaClassStyles : BitClassStyles
{
    public string? DetailsContainer { get; set; }
    public string? PrimaryTextContainer { get; set; }
    public string? SecondaryTextContainer { get; set; }
}

public record BitCountry(string Name, string Iso2);

public static class BitCountries
{
    public static readonly BitCountry UnitedStates = new("United States", "US");

    /// <summary>Every specific culture's region, one entry per two-letter code.</summary>
    public static readonly IReadOnlyList<BitCountry> All = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
        .Select(c => { try { return new RegionInfo(c.Name); } catch (ArgumentException) { return null; } })
        .Where(r => r is not null && r.TwoLetterISORegionName.Length == 2)
        .DistinctBy(r => r!.TwoLetterISORegionName)
        .Select(r => r!.TwoLetterISORegionName == "US" ? UnitedStates : new BitCountry(r.EnglishName, r.TwoLetterISORegionName))
        .ToList();
}

public record BitVirtualizeItemsProviderRequest(int StartIndex, int Count, CancellationToken CancellationToken);

public class BitVirtualizeItemsProviderResult<TItem>(IEnumerable<TItem> items, int totalItemCount)
{
    public IEnumerable<TItem> Items { get; } = items;
    public int TotalItemCount { get; } = totalItemCount;
}

public record BitVirtualizeIndexedItem<TItem>(TItem Item, int Index);
