/*
 * Holds an editable copy of a corporate EIR matrix and its attribute-to-parameter mapping. It
 * applies edits to categories, attributes and required flags so that the matrix, its requirement
 * rows and the mapping stay consistent. Each public edit checks its input and throws
 * ArgumentException before touching data, returns false when nothing would change, and otherwise
 * wraps its changes between the session's BeforeChange and NotifyChanged. Mapping rows take part
 * only when Applies accepts them for the matrix's sectionCode; rows for other sections are left
 * alone. IsDirty compares the current serialized state with the snapshots that AcceptChanges
 * records, and Restore swaps in both objects from JSON.
 */
using System.Linq;
using BimModelChecker.Models;
using static System.StringComparer;

namespace BimModelChecker.Services
{
    /// Атомарный транзакционный редактор корпоративного профиля EIR.
    public sealed class EirEditingSet
    {
        /// <summary>
        /// Owner session, called before and after each change made through the public edit methods.
        /// </summary>
        private readonly EirEditingSession _session;
        public CorporateEirMatrix Matrix { get; private set; }
        public System.Collections.Generic.IList<CorporateEirMappingRow> Mapping { get; private set; }
        /// <summary>
        /// Compares serialized text rather than object identity, so setting a flag and then
        /// clearing it again reads as clean.
        /// </summary>
        public bool IsDirty => MatrixJson != SavedMatrixJson || MappingJson != SavedMappingJson;
        internal string MatrixJson => EirEditingSession.Serialize(Matrix);
        internal string MappingJson => EirEditingSession.Serialize(Mapping);
        internal string SavedMatrixJson { get; private set; }
        internal string SavedMappingJson { get; private set; }

        internal EirEditingSet(EirEditingSession session, CorporateEirMatrix matrix,
            System.Collections.Generic.IEnumerable<CorporateEirMappingRow> mapping)
        {
            _session = session;
            // Edits work on the values returned by EirEditingSession.Clone, and a null mapping
            // becomes an empty list.
            Matrix = EirEditingSession.Clone(matrix);
            Mapping = EirEditingSession.Clone((mapping ?? System.Linq.Enumerable.Empty<CorporateEirMappingRow>()).ToList());
            // The lists are filled in here so that the edit methods can use them without null
            // checks.
            Matrix.categories ??= new System.Collections.Generic.List<string>();
            Matrix.attributes ??= new System.Collections.Generic.List<CorporateEirAttribute>();
            Matrix.requirements ??= new System.Collections.Generic.List<CorporateEirRequirement>();
        }

        /// <summary>
        /// Adds the attribute with a sortOrder one above the current maximum (orders 0 and 3 give
        /// 4; an empty list gives 0). It gets an optional requirement for every category and a
        /// mapping row for the current section. Always returns true; a blank or already used name
        /// throws before anything changes.
        /// </summary>
        public bool AddAttribute(string name, string group, string parameter = "")
        {
            name = RequiredName(name, "Введите название атрибута.");
            CheckAttributeName(name);
            _session.BeforeChange();
            var attribute = new CorporateEirAttribute
            {
                attributeName = name,
                parameterGroup = Clean(group),
                sortOrder = Matrix.attributes.Count == 0 ? 0 : Matrix.attributes.Max(a => a.sortOrder) + 1
            };
            Matrix.attributes.Add(attribute);
            // Requirement rows may already carry this name without a matching attribute. They are
            // kept, respelled to the new name and reset to optional, and only categories without
            // such a row get a new one.
            var existing = Matrix.requirements.Where(r => Same(r.attributeName, name)).ToList();
            foreach (var requirement in existing) { requirement.attributeName = name; requirement.required = false; }
            foreach (var category in Matrix.categories)
            {
                if (!existing.Any(r => Same(r.categoryName, category)))
                    Matrix.requirements.Add(new CorporateEirRequirement { categoryName = category, attributeName = name, required = false });
            }
            Mapping.Add(NewMapping(attribute, parameter));
            _session.NotifyChanged();
            return true;
        }

        public bool UpdateAttribute(string oldName, string newName, string group, string parameter)
            => UpdateAttributes(new[] { new EirAttributeUpdate { OldName = oldName, Name = newName, Group = group, Parameter = parameter } });

        /// <summary>
        /// Applies several renames and edits at once. Every update is resolved and checked before
        /// the first change, so an unknown old name, a blank new name, a double edit or a name
        /// clash throws with nothing altered.
        /// </summary>
        public bool UpdateAttributes(System.Collections.Generic.IEnumerable<EirAttributeUpdate> updates)
        {
            var plans = new System.Collections.Generic.Dictionary<string, AttributeUpdatePlan>(OrdinalIgnoreCase);
            foreach (var update in updates ?? System.Linq.Enumerable.Empty<EirAttributeUpdate>())
            {
                if (update == null) throw new System.ArgumentException("Не задано изменение атрибута.");
                var attribute = FindAttribute(update.OldName);
                // Plans are keyed by the stored name, so two updates that spell the same attribute
                // differently are caught as a double edit.
                var oldKey = Clean(attribute.attributeName);
                if (plans.ContainsKey(oldKey)) throw new System.ArgumentException("Один атрибут не может быть изменён дважды в одной операции.");
                plans.Add(oldKey, new AttributeUpdatePlan
                {
                    Attribute = attribute,
                    Name = RequiredName(update.Name, "Введите название атрибута."),
                    Group = Clean(update.Group),
                    Parameter = Clean(update.Parameter),
                    MappingRows = Mapping.Where(m => Applies(m) && Same(m.Attribute, attribute.attributeName)).ToList()
                });
            }
            if (plans.Count == 0) return false;
            // Checks names as they will be after every plan applies. Swapping two names (A to B
            // and B to A) is allowed, but renaming onto an untouched attribute is not.
            var resultingNames = Matrix.attributes.Select(a =>
                plans.TryGetValue(Clean(a.attributeName), out var plan) ? plan.Name : Clean(a.attributeName)).ToList();
            if (resultingNames.GroupBy(n => n, OrdinalIgnoreCase).Any(g => g.Count() > 1))
                throw new System.ArgumentException("Атрибут с таким названием уже существует.");
            // Uses exact comparison, so a case-only rename counts as a change. An attribute with
            // no applicable mapping row always counts as changed, so that a row can be added
            // below.
            bool unchanged = plans.Values.All(p =>
                p.Attribute.attributeName == p.Name && p.Attribute.parameterGroup == p.Group &&
                p.MappingRows.Count > 0 &&
                p.MappingRows.All(m => m.Attribute == p.Name && m.Parameter == p.Parameter && m.ParameterGroup == p.Group));
            if (unchanged) return false;
            _session.BeforeChange();
            // Each requirement is looked up by its name before this loop changes it, so swapped
            // names are not applied twice.
            foreach (var requirement in Matrix.requirements)
                if (plans.TryGetValue(Clean(requirement.attributeName), out var plan)) requirement.attributeName = plan.Name;
            foreach (var plan in plans.Values)
            {
                plan.Attribute.attributeName = plan.Name;
                plan.Attribute.parameterGroup = plan.Group;
                // Creates the missing mapping row from the attribute's new name and group.
                if (plan.MappingRows.Count == 0) Mapping.Add(NewMapping(plan.Attribute, plan.Parameter));
                foreach (var row in plan.MappingRows)
                {
                    row.Attribute = plan.Name;
                    row.ParameterGroup = plan.Group;
                    row.Parameter = plan.Parameter;
                }
            }
            _session.NotifyChanged();
            return true;
        }

        public bool DeleteAttribute(string name) => DeleteAttributes(new[] { name });

        /// <summary>
        /// Names that match no attribute are ignored, and the method returns false only if none
        /// match. Requirement rows for removed attributes go too, and mapping rows are removed only
        /// where they apply to this section.
        /// </summary>
        public bool DeleteAttributes(System.Collections.Generic.IEnumerable<string> names)
        {
            var selected = (names ?? System.Linq.Enumerable.Empty<string>()).Select(Clean).ToHashSet(OrdinalIgnoreCase);
            if (!Matrix.attributes.Any(a => selected.Contains(Clean(a.attributeName)))) return false;
            _session.BeforeChange();
            Matrix.attributes.RemoveAll(a => selected.Contains(Clean(a.attributeName)));
            Matrix.requirements.RemoveAll(r => selected.Contains(Clean(r.attributeName)));
            // Mapping is replaced by a new list rather than edited in place.
            Mapping = Mapping.Where(m => !Applies(m) || !selected.Contains(Clean(m.Attribute))).ToList();
            _session.NotifyChanged();
            return true;
        }

        /// <summary>
        /// Adds the category with an optional requirement for every attribute. Leftover rows
        /// already under this category and an attribute are reset to optional rather than
        /// duplicated.
        /// </summary>
        public bool AddCategory(string name)
        {
            name = RequiredName(name, "Введите название категории.");
            if (Matrix.categories.Any(c => Same(c, name)))
                throw new System.ArgumentException("Категория с таким названием уже существует.");
            _session.BeforeChange();
            Matrix.categories.Add(name);
            foreach (var attribute in Matrix.attributes)
            {
                var rows = Matrix.requirements.Where(r => Same(r.categoryName, name) && Same(r.attributeName, attribute.attributeName)).ToList();
                if (rows.Count == 0)
                    Matrix.requirements.Add(new CorporateEirRequirement { categoryName = name, attributeName = attribute.attributeName, required = false });
                else foreach (var row in rows) row.required = false;
            }
            _session.NotifyChanged();
            return true;
        }

        public bool DeleteCategory(string name) => DeleteCategories(new[] { name });

        /// <summary>
        /// Removes the categories and their requirement rows. The mapping is keyed by attribute and
        /// stays as it is.
        /// </summary>
        public bool DeleteCategories(System.Collections.Generic.IEnumerable<string> names)
        {
            var selected = (names ?? System.Linq.Enumerable.Empty<string>()).Select(Clean).ToHashSet(OrdinalIgnoreCase);
            if (!Matrix.categories.Any(c => selected.Contains(Clean(c)))) return false;
            _session.BeforeChange();
            Matrix.categories.RemoveAll(c => selected.Contains(Clean(c)));
            Matrix.requirements.RemoveAll(r => selected.Contains(Clean(r.categoryName)));
            _session.NotifyChanged();
            return true;
        }

        /// <summary>
        /// With several applicable rows the last one wins; if there is no row, the result is an
        /// empty string.
        /// </summary>
        public string GetParameter(string attributeName)
            => Mapping.LastOrDefault(m => Applies(m) && Same(m.Attribute, attributeName))?.Parameter ?? string.Empty;

        /// <summary>
        /// True if any row for the pair is marked required.
        /// </summary>
        public bool IsRequired(string category, string attribute)
            => Matrix.requirements.Any(r => Same(r.categoryName, category) && Same(r.attributeName, attribute) && r.required);

        public bool SetRequired(string category, string attribute, bool required)
            => SetRequired(new[] { category }, new[] { attribute }, required);

        /// <summary>
        /// Sets the flag on every category/attribute pair; two categories and three attributes
        /// touch six pairs. A row is created where a pair has none. Names are resolved to their
        /// stored spelling, and an unknown name throws before any change.
        /// </summary>
        public bool SetRequired(System.Collections.Generic.IEnumerable<string> categories,
            System.Collections.Generic.IEnumerable<string> attributes, bool required)
        {
            var selectedCategories = (categories ?? System.Linq.Enumerable.Empty<string>()).Select(c =>
                Matrix.categories.FirstOrDefault(existing => Same(existing, c)) ??
                throw new System.ArgumentException("Категория не найдена: " + c)).Distinct(OrdinalIgnoreCase).ToList();
            var attributeNames = (attributes ?? System.Linq.Enumerable.Empty<string>()).Select(a => FindAttribute(a).attributeName).Distinct(OrdinalIgnoreCase).ToList();
            // Returns false when every pair already has the requested value.
            if (!selectedCategories.Any(c => attributeNames.Any(a => IsRequired(c, a) != required))) return false;
            _session.BeforeChange();
            foreach (var category in selectedCategories) foreach (var attribute in attributeNames)
            {
                var rows = Matrix.requirements.Where(r => Same(r.categoryName, category) && Same(r.attributeName, attribute)).ToList();
                if (rows.Count == 0) Matrix.requirements.Add(new CorporateEirRequirement { categoryName = category, attributeName = attribute, required = required });
                else foreach (var row in rows) row.required = required;
            }
            _session.NotifyChanged();
            return true;
        }

        /// <summary>
        /// Records the current state as saved, which makes IsDirty false until the next edit.
        /// </summary>
        internal void AcceptChanges() { SavedMatrixJson = MatrixJson; SavedMappingJson = MappingJson; }
        /// <summary>
        /// Replaces Matrix and Mapping with new objects read from JSON, without calling the
        /// session. References obtained earlier no longer point at the current data.
        /// </summary>
        internal void Restore(string matrixJson, string mappingJson)
        {
            var serializer = new JsonDataSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 256 };
            Matrix = serializer.Deserialize<CorporateEirMatrix>(matrixJson);
            Mapping = serializer.Deserialize<System.Collections.Generic.List<CorporateEirMappingRow>>(mappingJson);
        }

        /// <summary>
        /// Holds the target values for one attribute in UpdateAttributes, together with the mapping
        /// rows found before any change.
        /// </summary>
        private sealed class AttributeUpdatePlan
        {
            internal CorporateEirAttribute Attribute;
            internal string Name;
            internal string Group;
            internal string Parameter;
            internal System.Collections.Generic.List<CorporateEirMappingRow> MappingRows;
        }
        private CorporateEirAttribute FindAttribute(string name) =>
            Matrix.attributes.FirstOrDefault(a => Same(a.attributeName, name)) ?? throw new System.ArgumentException("Атрибут не найден: " + name);
        /// <summary>
        /// An attribute passed as except is skipped, so an attribute can be checked against its own
        /// name.
        /// </summary>
        private void CheckAttributeName(string name, CorporateEirAttribute except = null)
        {
            if (Matrix.attributes.Any(a => !ReferenceEquals(a, except) && Same(a.attributeName, name)))
                throw new System.ArgumentException("Атрибут с таким названием уже существует.");
        }
        /// <summary>
        /// The new row is bound to the matrix's current sectionCode. It copies the Project of the
        /// first applicable row that has one, or uses an empty string.
        /// </summary>
        private CorporateEirMappingRow NewMapping(CorporateEirAttribute attribute, string parameter) => new()
        {
            Attribute = attribute.attributeName,
            ParameterGroup = attribute.parameterGroup,
            Parameter = Clean(parameter),
            FileSelection = Matrix.sectionCode ?? string.Empty,
            Project = System.Linq.Enumerable.FirstOrDefault(Mapping, m => Applies(m) && !string.IsNullOrWhiteSpace(m.Project))?.Project ?? string.Empty
        };
        /// <summary>
        /// A row applies when the matrix has no sectionCode, the row has no FileSelection, or the
        /// two match ignoring case and surrounding spaces. Null rows never apply.
        /// </summary>
        private bool Applies(CorporateEirMappingRow row) => row != null &&
            (string.IsNullOrWhiteSpace(Matrix.sectionCode) || string.IsNullOrWhiteSpace(row.FileSelection) ||
             Same(row.FileSelection, Matrix.sectionCode));
        private static string RequiredName(string value, string error)
        {
            var cleaned = Clean(value);
            if (cleaned.Length == 0) throw new System.ArgumentException(error);
            return cleaned;
        }
        private static string Clean(string value) => (value ?? string.Empty).Trim();
        /// <summary>
        /// Null, empty and blank values all count as the same empty name.
        /// </summary>
        private static bool Same(string left, string right) => string.Equals(Clean(left), Clean(right), System.StringComparison.OrdinalIgnoreCase);
    }
}
