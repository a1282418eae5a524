/*
 * Checks text rewrites: MoneyText swaps the currency symbol in front of amounts, and TipBody joins
 * tip rows within the panel's fixed room.
 */
using System.Linq;
using Xunit;
using ZalleZa.Core;

namespace ZalleZa.Tests.Core;

public class TextRulesTests
{
    // The scanner writes a text back only when the instance changes, so an unchanged one comes back as it is.
    [Fact]
    public void MoneyText_SwapsOnlyTheSymbolOfAmounts_UnchangedTextIsTheSameInstance()
    {
        string reais = MoneyText.ToReais("Value: $40\nTotal: R$12 $7");
        Assert.Equal("Value: R$40\nTotal: R$12 R$7", reais);
        Assert.Equal("Value: $40\nTotal: $12 $7", MoneyText.ToDollars(reais));
        Assert.Same(reais, MoneyText.ToReais(reais));
        string plain = "Price $ soon";
        // A $ not followed by digits is left in place.
        Assert.Same(plain, MoneyText.ToReais(plain));
    }

    [Fact]
    public void TipBody_OneRowPerLine_EmptyWithoutRows_SumsUpWhatHasNoRoom()
    {
        Assert.Equal("", TipBody.Join(new string[0], Language.English));
        Assert.Equal("a\nb", TipBody.Join(new[] { "a", "b" }, Language.Portuguese));
        const int maxRows = 5; // the tip panel's room
        var rows = Enumerable.Range(1, maxRows + 2).Select(i => "r" + i).ToArray();
        string[] en = TipBody.Join(rows, Language.English).Split('\n');
        Assert.Equal(maxRows, en.Length);
        Assert.Equal(rows.Take(maxRows - 1), en.Take(maxRows - 1));
        // With seven rows and room for five, four rows are shown and the last line sums up the
        // other 7 - 4 = 3.
        Assert.Equal("... and 3 more", en[^1]);
        Assert.EndsWith("... e mais 3", TipBody.Join(rows, Language.Portuguese));
    }
}
