using System.Linq;
using Xunit;
using ZalleZa.Core;

namespace ZalleZa.Tests.Core;

public class TextRulesTests
{
    [Fact]
    public void MoneyText_SwapsOnlyTheSymbol_AndRoundTrips()
    {
        Assert.Equal("$40", MoneyText.Format(40, false));
        Assert.Equal("R$40", MoneyText.Format(40, true));
        const string scan = "Value: $40\nTotal: R$12 $7";
        string reais = MoneyText.ToReais(scan);
        Assert.Equal("Value: R$40\nTotal: R$12 R$7", reais);
        Assert.Equal("Value: $40\nTotal: $12 $7", MoneyText.ToDollars(reais));
        Assert.Equal(reais, MoneyText.ToReais(MoneyText.ToDollars(reais)));
    }

    [Fact]
    public void MoneyText_ReturnsTheSameInstance_WhenNothingChanges()
    {
        string reais = MoneyText.ToReais("Value: $40");
        Assert.Same(reais, MoneyText.ToReais(reais));
        string dollars = "Value: $40";
        Assert.Same(dollars, MoneyText.ToDollars(dollars));
        string plain = "Price $ soon";
        Assert.Same(plain, MoneyText.ToReais(plain));
    }

    [Fact]
    public void TipBody_OneRowPerLine_EmptyWithoutRows_SumsUpWhatHasNoRoom()
    {
        Assert.Equal("", TipBody.Join(new string[0], Language.English));
        Assert.Equal("a\nb", TipBody.Join(new[] { "a", "b" }, Language.Portuguese));
        var rows = Enumerable.Range(1, TipBody.MaxRows + 2).Select(i => "r" + i).ToArray();
        string[] en = TipBody.Join(rows, Language.English).Split('\n');
        Assert.Equal(TipBody.MaxRows, en.Length);
        Assert.Equal(rows.Take(TipBody.MaxRows - 1), en.Take(TipBody.MaxRows - 1));
        Assert.Equal("... and 3 more", en[^1]);
        Assert.EndsWith("... e mais 3", TipBody.Join(rows, Language.Portuguese));
    }
}
