using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalleZa.Core
{
    // Estado do arquivo de configuração lido: se ainda tem só as seções antigas.
    public sealed class ConfigFileState
    {
        /// <summary>
        /// Private constructor: only Read builds this.
        /// </summary>
        private ConfigFileState(bool upgradingFromPortuguese)
        {
            UpgradingFromPortuguese = upgradingFromPortuguese;
        }

        // Arquivo de antes da troca para inglês: tem seções antigas e nenhuma das novas.
        public bool UpgradingFromPortuguese { get; }

        public static ConfigFileState Read(string fileText)
        {
            // A null file reads as empty, which gives false.
            var text = fileText ?? "";
            // True only with some old section and no new one, so a file with both counts as
            // already migrated. Matching is ordinal and case-sensitive, and it hits a header
            // anywhere in the text.
            return new ConfigFileState(
                upgradingFromPortuguese: HasAnySection(text, ConfigKeys.OldSections)
                    && !HasAnySection(text, ConfigKeys.Sections));
        }

        private static bool HasAnySection(string text, IReadOnlyList<string> sections)
        {
            foreach (var section in sections)
                if (text.IndexOf("[" + section + "]", StringComparison.Ordinal) >= 0)
                    return true;
            return false;
        }
    }

    // Uma entrada [seção] chave do arquivo.
    public sealed class ConfigKey : IEquatable<ConfigKey>
    {
        public ConfigKey(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigKey other)
            => other != null && string.Equals(Section, other.Section, StringComparison.Ordinal)
               && string.Equals(Key, other.Key, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConfigKey);

        /// <summary>
        /// Matches the ordinal Equals. In the default unchecked context, overflow wraps.
        /// </summary>
        public override int GetHashCode()
            => StringComparer.Ordinal.GetHashCode(Section) * 31 + StringComparer.Ordinal.GetHashCode(Key);

        /// <summary>
        /// Example output: "[Section] Key".
        /// </summary>
        public override string ToString() => "[" + Section + "] " + Key;
    }

    // De onde para onde a chave foi movida no arquivo.
    public sealed class KeyRename
    {
        public KeyRename(ConfigKey from, ConfigKey to)
        {
            From = from;
            To = to;
        }

        public ConfigKey From { get; }
        public ConfigKey To { get; }
    }
}
