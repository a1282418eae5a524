namespace ZalleZa.Core;

// Which language the mod speaks, decided from the setting and the system's language.
public static class LanguageChoice
{
    /// <summary>
    /// Any other setting value follows the system language.
    /// </summary>
    public static Language Resolve(LanguageSetting setting, bool systemIsPortuguese) => setting switch
    {
        LanguageSetting.English => Language.English,
        LanguageSetting.Portugues => Language.Portuguese,
        _ => systemIsPortuguese ? Language.Portuguese : Language.English,
    };
}
