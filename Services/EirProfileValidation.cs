/*
 * Checks a corporate EIR profile before it is used. ValidateMatrix rejects a matrix whose category
 * or attribute lists are empty or repeat a name, that marks no requirement as required, or whose
 * requirement rows point at unknown names or repeat a category/attribute pair. BuildStrictMapping
 * turns mapping rows into an attribute-to-parameter dictionary for one section.
 * IsDemolitionAttribute recognises the demolition-phase attribute by its display name or by its
 * parameter. Failures surface as RuleConfigurationException, and name comparisons trim and ignore
 * case.
 */
using System.Linq;
namespace BimModelChecker.Services
{
    public static class EirProfileValidation
    {
        public static void ValidateMatrix(BimModelChecker.Models.CorporateEirMatrix matrix)
        {
            if (matrix == null) throw new RuleConfigurationException("Матрица EIR не содержит объект настроек.");
            // Names are trimmed and compared case-insensitively, so "Walls" and " walls " count as
            // one repeated name and throw inside UniqueNames.
            var categories = UniqueNames(matrix.categories, "категории");
            var attributes = UniqueNames(matrix.attributes?.Select(a => a?.attributeName), "атрибуты");
            // A null category or attribute list comes back from UniqueNames as an empty set and is
            // rejected by this check.
            if (categories.Count == 0 || attributes.Count == 0) throw new RuleConfigurationException("Матрица EIR не содержит категорий или атрибутов.");
            // At least one pair must be marked required; a matrix whose rows are all optional is
            // rejected even if it is otherwise consistent.
            if (matrix.requirements == null || !matrix.requirements.Any(r => r != null && r.required)) throw new RuleConfigurationException("В матрице EIR не выбраны обязательные параметры.");
            var pairs = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var row in matrix.requirements)
            {
                // The sets hold only non-blank trimmed names, so a row with a null or blank name
                // never matches and throws here; this is what lets the Trim calls below run
                // without null checks.
                if (row == null || !categories.Contains((row.categoryName ?? "").Trim()) || !attributes.Contains((row.attributeName ?? "").Trim()))
                    throw new RuleConfigurationException("Матрица EIR содержит требование с отсутствующей категорией или атрибутом.");
                // The newline separator keeps pairs apart, such as "A"+"BC" versus "AB"+"C", and
                // the set ignores case like the name sets.
                if (!pairs.Add(row.categoryName.Trim() + "\n" + row.attributeName.Trim()))
                    throw new RuleConfigurationException("Матрица EIR содержит повторное требование: " + row.categoryName + " / " + row.attributeName);
            }
        }
        /// <summary>
        /// Rows with a blank FileSelection apply to every section, and a blank sectionCode keeps
        /// every row. An attribute may repeat only with the same parameter ignoring case:
        /// ("Mark","P1") followed by (" mark ","p1") is accepted, but ("Mark","P2") after either
        /// throws. A null sequence gives an empty mapping, and an empty parameter is stored as it
        /// is.
        /// </summary>
        public static System.Collections.Generic.IDictionary<string, string> BuildStrictMapping(System.Collections.Generic.IEnumerable<BimModelChecker.Models.CorporateEirMappingRow> rows, string sectionCode)
        {
            var mapping = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var row in rows ?? System.Linq.Enumerable.Empty<BimModelChecker.Models.CorporateEirMappingRow>())
            {
                if (row == null) throw new RuleConfigurationException("Маппинг EIR содержит пустую строку.");
                if (!string.IsNullOrWhiteSpace(sectionCode) && !string.IsNullOrWhiteSpace(row.FileSelection) &&
                    !string.Equals(sectionCode.Trim(), row.FileSelection.Trim(), System.StringComparison.OrdinalIgnoreCase)) continue;
                string attribute = (row.Attribute ?? "").Trim(); string parameter = (row.Parameter ?? "").Trim();
                if (attribute.Length == 0) throw new RuleConfigurationException("В маппинге EIR не задан атрибут.");
                if (mapping.TryGetValue(attribute, out string existing) && !string.Equals(existing, parameter, System.StringComparison.OrdinalIgnoreCase))
                    throw new RuleConfigurationException("Противоречивый маппинг атрибута EIR: " + attribute);
                mapping[attribute] = parameter;
            }
            return mapping;
        }
        public static bool IsDemolitionAttribute(string attribute, string parameter)
        {
            // A trailing asterisk is dropped, so "Стадия сноса*" still matches.
            string normalizedAttribute = (attribute ?? "").Trim().TrimEnd('*').Trim();
            string normalizedParameter = (parameter ?? "").Trim();
            // At most one instance: or type: prefix is removed, then one builtin: prefix. For
            // example, "type: builtin:PHASE_DEMOLISHED" becomes "builtin:PHASE_DEMOLISHED" and
            // then "PHASE_DEMOLISHED".
            if (normalizedParameter.StartsWith("instance:", System.StringComparison.OrdinalIgnoreCase) ||
                normalizedParameter.StartsWith("type:", System.StringComparison.OrdinalIgnoreCase))
                normalizedParameter = normalizedParameter.Substring(normalizedParameter.IndexOf(':') + 1).Trim();
            if (normalizedParameter.StartsWith("builtin:", System.StringComparison.OrdinalIgnoreCase))
                normalizedParameter = normalizedParameter.Substring(8).Trim();
            // A match on either display name or on the parameter is enough.
            return string.Equals(normalizedAttribute, "Стадия сноса", System.StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(normalizedAttribute, "Phase Demolished", System.StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(normalizedParameter, "PHASE_DEMOLISHED", System.StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Throws on the first blank or repeated name. A null sequence gives an empty set, which
        /// the caller then has to reject.
        /// </summary>
        private static System.Collections.Generic.HashSet<string> UniqueNames(System.Collections.Generic.IEnumerable<string> names, string label)
        {
            var result = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var name in names ?? System.Linq.Enumerable.Empty<string>())
                if (string.IsNullOrWhiteSpace(name) || !result.Add(name.Trim())) throw new RuleConfigurationException("Матрица EIR: пустые или повторяющиеся " + label + ".");
            return result;
        }
    }
}
