/*
 * Loads, reconciles, edits and saves the JSON profile that maps logical attribute keys to
 * parameter names. Load accepts a versioned file with a rows array or a legacy flat object of
 * key-to-name strings, then Reconcile adds default keys still missing. ReplaceRows applies an
 * edited row list, keeping removed non-custom rows as deleted markers, and BuildEngineMappings
 * flattens rows into a key-to-name dictionary. Each of these works on a trimmed copy made by
 * CopyProfile and checked by ValidateRows; only Save changes the passed profile, recording the
 * written path and bytes for its next change check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BimModelChecker.Models;

namespace BimModelChecker.Services
{
    public sealed class ParameterMappingProfileService
    {
        /// <summary>
        /// Format version read from and written to files, and the only Version CopyProfile accepts.
        /// </summary>
        private const int CurrentVersion = 2;

        private readonly JsonDataSerializer _serializer = new JsonDataSerializer
        {
            MaxJsonLength = Int32.MaxValue,
            RecursionLimit = 64
        };

        public ParameterMappingProfile Load(string path, IDictionary<string, string> defaults = null)
        {
            // A blank path means no file: the profile is built from defaults alone.
            var fullPath = String.IsNullOrWhiteSpace(path) ? null : Path.GetFullPath(path);
            var profile = new ParameterMappingProfile { SourcePath = fullPath };
            if (fullPath != null && Directory.Exists(fullPath))
            {
                throw new IOException("Вместо файла сопоставлений указана папка: " + fullPath);
            }

            if (fullPath != null && File.Exists(fullPath))
            {
                // Raw bytes are kept as SourceBytes so Save can detect a change made to the file
                // after loading.
                var bytes = File.ReadAllBytes(fullPath);
                // Dropping a leading byte-order mark lets files saved with or without one parse
                // alike.
                var json = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
                Dictionary<string, object> parsed;
                try
                {
                    parsed = _serializer.DeserializeObject(json) as Dictionary<string, object>;
                }
                catch (ArgumentException ex)
                {
                    throw new InvalidDataException("Некорректный JSON файла сопоставлений.", ex);
                }
                // Arrays or scalars may deserialize fine, but only a top-level object is usable.
                if (parsed == null)
                {
                    throw new InvalidDataException("Файл сопоставлений должен содержать JSON-объект.");
                }

                object versionValue;
                // A non-string version selects the versioned format and must be exactly 2; a
                // missing or string version takes the legacy path, where a string "version"
                // becomes an ordinary row.
                if (parsed.TryGetValue("version", out versionValue) && !(versionValue is string))
                {
                    var version = versionValue as int?;
                    if (version == null || version.Value != CurrentVersion)
                    {
                        throw new InvalidDataException("Не поддерживается версия файла сопоставлений: " + (versionValue == null ? null : versionValue.ToString()));
                    }

                    object rowsValue;
                    var rows = parsed.TryGetValue("rows", out rowsValue) ? rowsValue as System.Collections.IEnumerable : null;
                    // Strings and dictionaries are enumerable too, so they are excluded to require
                    // a JSON array.
                    if (rows == null || rowsValue is string || rowsValue is System.Collections.IDictionary)
                    {
                        throw new InvalidDataException("Файл сопоставлений не содержит список rows.");
                    }

                    foreach (var item in rows)
                    {
                        var row = item as Dictionary<string, object>;
                        if (row == null)
                        {
                            throw new InvalidDataException("Некорректная строка файла сопоставлений.");
                        }

                        // All five fields are required: ReadString and ReadBool throw on a missing
                        // or wrongly typed value.
                        var key = ReadString(row, "key");
                        if (String.IsNullOrWhiteSpace(key))
                        {
                            throw new InvalidDataException("В файле сопоставлений отсутствует стабильный key атрибута.");
                        }
                        profile.Rows.Add(new ParameterMappingRow
                        {
                            Key = key,
                            DisplayName = ReadString(row, "displayName"),
                            RevitParameterName = ReadString(row, "revitParameterName"),
                            IsCustom = ReadBool(row, "isCustom"),
                            IsDeleted = ReadBool(row, "isDeleted")
                        });
                    }
                }
                else
                {
                    // Legacy format: each property is key to parameter name, the key doubles as
                    // display name, and a null value becomes an empty name once CloneRow trims it.
                    foreach (var kv in parsed)
                    {
                        if (kv.Value != null && !(kv.Value is string))
                        {
                            throw new InvalidDataException("Legacy-сопоставление должно содержать строковые значения: " + kv.Key);
                        }
                        profile.Rows.Add(new ParameterMappingRow
                        {
                            Key = kv.Key,
                            DisplayName = kv.Key,
                            RevitParameterName = (string)kv.Value
                        });
                    }
                }
                // Set only when a file was actually read.
                profile.SourceBytes = bytes;
            }
            return Reconcile(profile, defaults);
        }

        /// <summary>
        /// Returns a validated copy holding every existing row plus one new non-custom row per
        /// default whose trimmed key is not yet present, ignoring case.
        /// </summary>
        public ParameterMappingProfile Reconcile(
            ParameterMappingProfile profile,
            IDictionary<string, string> defaults)
        {
            var source = CopyProfile(profile);
            // CopyProfile already validated keys as unique, so ToDictionary cannot meet a
            // duplicate.
            var rows = source.Rows.ToDictionary(row => row.Key, StringComparer.OrdinalIgnoreCase);
            // Only live rows reserve display names; a deleted row's name can be reused by a new
            // default.
            var displayNames = new HashSet<String>(
                source.Rows.Where(row => !row.IsDeleted).Select(row => row.DisplayName.Trim()), StringComparer.OrdinalIgnoreCase);
            foreach (var kv in defaults ?? new Dictionary<string, string>())
            {
                var key = (kv.Key ?? String.Empty).Trim();
                if (key.Length == 0)
                {
                    throw new ArgumentException("Пустое логическое имя в исходном наборе сопоставлений.", "defaults");
                }
                // An existing key wins even when its row is deleted, so a default the user removed
                // stays removed.
                if (rows.ContainsKey(key))
                {
                    continue;
                }
                var displayName = key;
                var suffix = 2;
                // Picks the first free name: if "Height" is taken it tries "Height (2)", then
                // "Height (3)", and Add reserves the result for later defaults.
                while (!displayNames.Add(displayName))
                {
                    displayName = key + " (" + suffix++ + ")";
                }
                var row = new ParameterMappingRow
                {
                    Key = key,
                    DisplayName = displayName,
                    RevitParameterName = (kv.Value ?? String.Empty).Trim()
                };
                source.Rows.Add(row);
                // Registering the key makes a later default with the same trimmed key, in any
                // case, be skipped.
                rows.Add(key, row);
            }
            ValidateRows(source.Rows);
            return source;
        }

        /// <summary>
        /// Replaces the rows with the supplied list, keeping deleted markers for non-custom rows
        /// the list leaves out.
        /// </summary>
        public ParameterMappingProfile ReplaceRows(
            ParameterMappingProfile profile,
            IEnumerable<ParameterMappingRow> rows)
        {
            var target = CopyProfile(profile);
            var supplied = (rows ?? throw new ArgumentNullException("rows")).ToList();
            // Checked before cloning, so blank or duplicate keys in the caller's list fail before
            // anything is built.
            ValidateRows(supplied);
            var originals = target.Rows.ToDictionary(row => row.Key, StringComparer.OrdinalIgnoreCase);
            target.Rows = supplied.Select(CloneRow).ToList();
            var suppliedKeys = new HashSet<string>(target.Rows.Select(row => row.Key), StringComparer.OrdinalIgnoreCase);
            foreach (var row in target.Rows)
            {
                ParameterMappingRow original;
                if (originals.TryGetValue(row.Key, out original))
                {
                    // IsCustom stays true only when both the existing and the supplied row are
                    // custom, so a supplied row cannot make an existing non-custom key custom.
                    row.IsCustom = original.IsCustom && row.IsCustom;
                }
            }
            // A non-custom row missing from the list returns as a deleted marker so Reconcile will
            // not re-add its default; a missing custom row is dropped. These rows are clones from
            // CopyProfile, so marking them leaves the caller's profile untouched.
            foreach (var removed in originals.Values)
            {
                if (!removed.IsCustom && !suppliedKeys.Contains(removed.Key))
                {
                    removed.IsDeleted = true;
                    target.Rows.Add(removed);
                }
            }
            // Custom deleted rows are discarded, as everywhere else in this class.
            target.Rows.RemoveAll(row => row.IsCustom && row.IsDeleted);
            ValidateRows(target.Rows);
            return target;
        }

        /// <summary>
        /// Deleted non-custom rows map to an empty string instead of being omitted; for example a
        /// deleted row with key "Area" yields "Area" to "".
        /// </summary>
        public Dictionary<string, string> BuildEngineMappings(ParameterMappingProfile profile)
        {
            return CopyProfile(profile).Rows
                .Where(row => !row.IsCustom || !row.IsDeleted)
                .ToDictionary(
                    row => row.Key,
                    row => row.IsDeleted ? String.Empty : row.RevitParameterName ?? String.Empty,
                    StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Key equals the trimmed display name; with the default empty arguments the row fails
        /// ValidateRows until a name is filled in.
        /// </summary>
        public static ParameterMappingRow CreateCustomRow(string displayName = "", string parameter = "")
        {
            var name = (displayName ?? String.Empty).Trim();
            return new ParameterMappingRow
            {
                Key = name,
                DisplayName = name,
                RevitParameterName = (parameter ?? String.Empty).Trim(),
                IsCustom = true
            };
        }

        /// <summary>
        /// After trimming and ignoring case, each non-null row other than a custom deleted one
        /// needs a unique non-empty key, and each non-deleted row also a unique non-empty display
        /// name; deleted rows hold their key but not their name.
        /// </summary>
        public static void ValidateRows(IEnumerable<ParameterMappingRow> rows)
        {
            if (rows == null)
            {
                throw new ArgumentNullException("rows");
            }
            var keys = new Dictionary<string, ParameterMappingRow>(StringComparer.OrdinalIgnoreCase);
            var names = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in rows)
            {
                if (row == null)
                {
                    throw new ArgumentException("Список сопоставлений содержит пустую строку.", "rows");
                }
                // Custom deleted rows are ignored entirely, so they neither reserve keys nor need
                // names.
                if (row.IsCustom && row.IsDeleted)
                {
                    continue;
                }
                var key = (row.Key ?? String.Empty).Trim();
                var name = (row.DisplayName ?? String.Empty).Trim();
                if (key.Length == 0)
                {
                    throw new ArgumentException("Укажите логическое имя атрибута.", "rows");
                }
                ParameterMappingRow existing;
                // A clash involving a deleted row gets a message pointing to restoring it, for
                // example a new custom "height" beside a deleted "Height".
                if (keys.TryGetValue(key, out existing))
                {
                    throw new ArgumentException(
                        existing.IsDeleted || row.IsDeleted
                            ? "Атрибут с логическим именем «" + key + "» уже удалён. Восстановите существующий атрибут вместо создания нового."
                            : "Повторяется логическое имя атрибута «" + key + "».",
                        "rows");
                }
                keys.Add(key, row);
                if (row.IsDeleted)
                {
                    continue;
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException("Название атрибута не может быть пустым.", "rows");
                }
                if (!names.Add(name))
                {
                    throw new ArgumentException("Название атрибута «" + name + "» уже используется.", "rows");
                }
            }
        }

        public void Save(string path, ParameterMappingProfile profile)
        {
            Save(path, profile, null);
        }

        /// <summary>
        /// Writes the profile as version-2 JSON, plus optional extra text files keyed by path,
        /// through one call to AtomicParameterProfileFiles.Write, then updates the profile's
        /// SourcePath and SourceBytes.
        /// </summary>
        public void Save(
            string path,
            ParameterMappingProfile profile,
            IDictionary<string, string> additionalTextFiles)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Не задан путь файла сопоставлений.", "path");
            }
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }
            var sourceProfile = CopyProfile(profile);
            var targetPath = Path.GetFullPath(path);
            if (Directory.Exists(targetPath))
            {
                throw new IOException("Вместо файла сопоставлений указана папка: " + targetPath);
            }
            var targetExists = File.Exists(targetPath);
            // A read-only target is reported before any work instead of failing during the write.
            if (targetExists && (File.GetAttributes(targetPath) & FileAttributes.ReadOnly) != 0)
            {
                throw new UnauthorizedAccessException("Файл сопоставлений доступен только для чтения: " + targetPath);
            }
            // Оптимистическая проверка: файл не должен меняться после загрузки.
            var currentBytes = targetExists ? File.ReadAllBytes(targetPath) : null;
            // Applies only when saving back to the file this profile was loaded from; two nulls,
            // as when the file is still absent and no bytes were recorded, count as equal.
            if (String.Equals(profile.SourcePath, targetPath, StringComparison.OrdinalIgnoreCase)
                && !BytesEqual(currentBytes, profile.SourceBytes))
            {
                throw new IOException("Файл сопоставлений изменён другим процессом. Откройте настройки заново перед сохранением.");
            }

            // Sorted keys and rows ordered by key give identical bytes for an unchanged profile,
            // which lets the comparison below skip rewriting the file.
            var payload = new SortedDictionary<string, object>(StringComparer.Ordinal)
            {
                { "version", CurrentVersion },
                { "rows", sourceProfile.Rows
                    .Where(row => !row.IsCustom || !row.IsDeleted)
                    .OrderBy(row => row.Key, StringComparer.Ordinal)
                    .Select(row => new SortedDictionary<string, object>(StringComparer.Ordinal)
                    {
                        { "key", row.Key },
                        { "displayName", row.DisplayName },
                        { "revitParameterName", row.RevitParameterName },
                        { "isCustom", row.IsCustom },
                        { "isDeleted", row.IsDeleted }
                    })
                    .ToArray() }
            };
            // GetPreamble supplies the three-byte UTF-8 byte-order mark, which GetBytes does not
            // emit, so each written file starts with it.
            var utf8WithBom = new UTF8Encoding(true);
            var targetBytes = utf8WithBom.GetPreamble()
                .Concat(utf8WithBom.GetBytes(_serializer.Serialize(payload))).ToArray();
            var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            // An unchanged target file is left out of the write set.
            if (!BytesEqual(currentBytes, targetBytes))
            {
                files.Add(targetPath, targetBytes);
            }

            foreach (var extra in additionalTextFiles ?? new Dictionary<string, string>())
            {
                if (String.IsNullOrWhiteSpace(extra.Key))
                {
                    throw new ArgumentException("Не задан путь дополнительного файла настроек.", "additionalTextFiles");
                }
                var extraPath = Path.GetFullPath(extra.Key);
                var extraBytes = utf8WithBom.GetPreamble()
                    .Concat(utf8WithBom.GetBytes(extra.Value ?? string.Empty)).ToArray();
                // An extra file may share the profile's path only if its content is byte-identical
                // to the profile JSON.
                if (string.Equals(extraPath, targetPath, StringComparison.OrdinalIgnoreCase)
                    && !BytesEqual(extraBytes, targetBytes))
                {
                    throw new ArgumentException("Разным настройкам назначен одинаковый файл.", "additionalTextFiles");
                }
                byte[] previous;
                // Extra entries that resolve to the same full path, ignoring case, must also carry
                // identical content.
                if (files.TryGetValue(extraPath, out previous) && !BytesEqual(previous, extraBytes))
                {
                    throw new ArgumentException("Разным настройкам назначен одинаковый файл.", "additionalTextFiles");
                }
                files[extraPath] = extraBytes;
            }
            AtomicParameterProfileFiles.Write(files);
            // Updated only after Write returns, so a failed write keeps the old change-check
            // values, while a later Save compares against the newly written bytes.
            profile.SourcePath = targetPath;
            profile.SourceBytes = targetBytes;
        }

        /// <summary>
        /// A null profile yields an empty copy; otherwise the version must be 2, rows must pass
        /// ValidateRows, and the copy holds trimmed clones without custom deleted rows. SourceBytes
        /// keeps the same array reference.
        /// </summary>
        private static ParameterMappingProfile CopyProfile(ParameterMappingProfile profile)
        {
            if (profile != null && profile.Version != CurrentVersion)
            {
                throw new InvalidDataException(
                    "Не поддерживается версия профиля сопоставлений: " + profile.Version);
            }
            var rows = (profile?.Rows ?? new List<ParameterMappingRow>()).ToList();
            ValidateRows(rows);
            return new ParameterMappingProfile
            {
                Rows = rows.Where(row => !row.IsCustom || !row.IsDeleted).Select(CloneRow).ToList(),
                SourcePath = profile == null ? null : profile.SourcePath,
                SourceBytes = profile == null ? null : profile.SourceBytes
            };
        }

        /// <summary>
        /// Null text becomes empty and all text is trimmed, so every copied row has non-null
        /// strings.
        /// </summary>
        private static ParameterMappingRow CloneRow(ParameterMappingRow row)
        {
            return new ParameterMappingRow
            {
                Key = (row.Key ?? String.Empty).Trim(),
                DisplayName = (row.DisplayName ?? String.Empty).Trim(),
                RevitParameterName = (row.RevitParameterName ?? String.Empty).Trim(),
                IsCustom = row.IsCustom,
                IsDeleted = row.IsDeleted
            };
        }

        private static string ReadString(IDictionary<string, object> row, string name)
        {
            object value;
            // The field must be present; null reads as an empty string and any non-string value
            // throws.
            if (!row.TryGetValue(name, out value) || (value != null && !(value is string)))
            {
                throw new InvalidDataException("Некорректное поле сопоставления: " + name);
            }
            return (string)value ?? string.Empty;
        }

        private static bool ReadBool(IDictionary<string, object> row, string name)
        {
            object value;
            // The field must be present and a JSON true or false; null throws.
            if (!row.TryGetValue(name, out value) || !(value is bool))
            {
                throw new InvalidDataException("Некорректное поле сопоставления: " + name);
            }
            return (bool)value;
        }

        private static bool BytesEqual(byte[] left, byte[] right)
        {
            // Two nulls compare equal, one null never does, otherwise contents are compared byte
            // by byte.
            return ReferenceEquals(left, right) || left != null && right != null && left.SequenceEqual(right);
        }
    }
}
