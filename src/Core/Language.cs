namespace ZalleZa.Core;

// The language the texts are shown in. Every language other than English gets the Portuguese texts.
public enum Language
{
    English,
    Portuguese,
}

// The values of the Language option, written to the config file by name.
public enum LanguageSetting
{
    Auto,
    English,
    Portugues,
}
