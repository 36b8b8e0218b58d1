/*
 * Keeps two editable sets of parameter requirements, a main one and a custom one, in memory, with
 * undo, a reset to the last saved state, and a save to JSON files. Every state is captured as four
 * canonical JSON strings, so snapshots and save decisions compare plain text. BeforeChange pushes
 * the current state onto the undo stack and NotifyChanged raises Changed; the session itself never
 * calls BeforeChange. Save first stages each changed file as a temporary copy beside a backup,
 * then replaces the targets one by one. If that fails, it rolls back the files already replaced
 * and keeps any backup it could not restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BimModelChecker.Models;

namespace BimModelChecker.Services
{
    /// <summary>
    /// Локальное состояние настроек параметров.
    /// Изменения накапливаются в памяти и сохраняются явной операцией пользователя.
    /// </summary>
    public sealed class EirEditingSession
    {
        /// <summary>
        /// The state as last loaded or saved, which Reset returns to.
        /// </summary>
        private Snapshot _saved;
        /// <summary>
        /// Each entry is the state before one change. Reset and AcceptChanges clear the stack, so
        /// undo never reaches past a save.
        /// </summary>
        private readonly Stack<Snapshot> _undo = new Stack<Snapshot>();

        public EirEditingSet Eir { get; }
        public EirEditingSet Custom { get; }
        public bool IsDirty => Eir.IsDirty || Custom.IsDirty;
        public bool CanUndo => _undo.Count > 0;
        public event EventHandler Changed;

        /// <summary>
        /// A null custom matrix or mapping falls back to the main one. The closing AcceptChanges
        /// marks both sets clean and empties undo, so a new session is not dirty.
        /// </summary>
        public EirEditingSession(CorporateEirMatrix matrix, IEnumerable<CorporateEirMappingRow> mapping,
                                 CorporateEirMatrix customMatrix, IEnumerable<CorporateEirMappingRow> customMapping)
        {
            if (matrix == null) throw new ArgumentNullException("matrix");
            Eir = new EirEditingSet(this, matrix, mapping);
            Custom = new EirEditingSet(this, customMatrix ?? matrix, customMapping ?? mapping);
            _saved = Capture();
            AcceptChanges();
        }

        /// <summary>
        /// The main files must exist and hold non-null JSON, or Read throws. A custom path that is
        /// blank or points to a missing file reuses the main matrix or mapping object.
        /// </summary>
        public static EirEditingSession Load(CorporateEirSettings settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            var matrix = Read<CorporateEirMatrix>(settings.MatrixPath);
            var mapping = Read<List<CorporateEirMappingRow>>(settings.MappingPath);
            var custom = !string.IsNullOrWhiteSpace(settings.CustomRequirementsPath) && File.Exists(settings.CustomRequirementsPath)
                ? Read<CorporateEirMatrix>(settings.CustomRequirementsPath) : matrix;
            var customMapping = !string.IsNullOrWhiteSpace(settings.CustomMappingPath) && File.Exists(settings.CustomMappingPath)
                ? Read<List<CorporateEirMappingRow>>(settings.CustomMappingPath) : mapping;
            return new EirEditingSession(matrix, mapping, custom, customMapping);
        }

        /// <summary>
        /// Returns false when there is nothing to undo. Otherwise it restores the state from before
        /// the last change and raises Changed; nothing is kept for a redo.
        /// </summary>
        public bool Undo()
        {
            if (!CanUndo) return false;
            Restore(_undo.Pop());
            NotifyChanged();
            return true;
        }

        /// <summary>
        /// Also drops the whole undo history, so the discarded edits cannot be undone back.
        /// </summary>
        public void Reset()
        {
            Restore(_saved);
            _undo.Clear();
            NotifyChanged();
        }

        public void Save(CorporateEirSettings settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            // A clean session writes nothing, even if files on disk were changed or deleted
            // meanwhile.
            if (!IsDirty) return;

            // This list is never committed. Because previous is null, every set is listed, so it
            // fails early on a blank main path or on two sets mapped to one file with different
            // contents.
            var writes = new List<PendingWrite>();
            AddWrite(writes, settings.MatrixPath, Eir.MatrixJson, null);
            AddWrite(writes, settings.MappingPath, Eir.MappingJson, null);
            // Unset custom paths are left out of this check, as Load falls back to the main files.
            if (!string.IsNullOrWhiteSpace(settings.CustomRequirementsPath)) AddWrite(writes, settings.CustomRequirementsPath, Custom.MatrixJson, null);
            if (!string.IsNullOrWhiteSpace(settings.CustomMappingPath)) AddWrite(writes, settings.CustomMappingPath, Custom.MappingJson, null);

            // Only files whose JSON differs from the saved baseline are written. MissingBaseline
            // forces a write when the set is dirty but its file is gone. For example, if only the
            // Eir mapping changed and the matrix file was deleted, the matrix is rewritten too.
            var guarded = new List<PendingWrite>();
            AddWrite(guarded, settings.MatrixPath, Eir.MatrixJson, MissingBaseline(settings.MatrixPath, Eir.IsDirty, Eir.SavedMatrixJson));
            AddWrite(guarded, settings.MappingPath, Eir.MappingJson, MissingBaseline(settings.MappingPath, Eir.IsDirty, Eir.SavedMappingJson));
            // With a blank custom path, a clean Custom set is skipped. When Custom is dirty,
            // File.Exists is false for the blank path, so AddWrite reaches its path check and
            // throws.
            AddWrite(guarded, settings.CustomRequirementsPath, Custom.MatrixJson, MissingBaseline(settings.CustomRequirementsPath, Custom.IsDirty, Custom.SavedMatrixJson));
            AddWrite(guarded, settings.CustomMappingPath, Custom.MappingJson, MissingBaseline(settings.CustomMappingPath, Custom.IsDirty, Custom.SavedMappingJson));
            Commit(guarded);
            // This runs only after Commit succeeds. On failure the session stays dirty and keeps
            // its undo history.
            AcceptChanges();
            NotifyChanged();
        }

        /// <summary>
        /// Internal hooks: the state is captured before the edit, so Undo returns to it.
        /// </summary>
        internal void BeforeChange() { _undo.Push(Capture()); }
        internal void NotifyChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

        /// <summary>
        /// Round-trips the value through an untyped object and sorts the keys, so equal data always
        /// gives identical text. AddWrite and the snapshots rely on this plain string equality.
        /// </summary>
        internal static string Serialize<T>(T value)
        {
            var serializer = Serializer();
            object dynamicValue = serializer.DeserializeObject(serializer.Serialize(value));
            return serializer.Serialize(Canonicalize(dynamicValue));
        }

        /// <summary>
        /// Works recursively: string-keyed dictionaries become ordinally sorted and lists become
        /// arrays. For example, {"b":1,"a":2} becomes {"a":2,"b":1}; other values are returned as
        /// they are.
        /// </summary>
        private static object Canonicalize(object value)
        {
            var dictionary = value as IDictionary<string, object>;
            if (dictionary != null)
            {
                var ordered = new SortedDictionary<string, object>(StringComparer.Ordinal);
                foreach (var pair in dictionary) ordered.Add(pair.Key, Canonicalize(pair.Value));
                return ordered;
            }
            var list = value as IList;
            if (list != null)
            {
                var values = new List<object>(list.Count);
                foreach (var item in list) values.Add(Canonicalize(item));
                return values.ToArray();
            }
            return value;
        }

        /// <summary>
        /// A deep copy made through the canonical JSON text.
        /// </summary>
        internal static T Clone<T>(T value)
        {
            return Serializer().Deserialize<T>(Serialize(value));
        }

        private static JsonDataSerializer Serializer()
        {
            // The raised limits let large settings files and nesting up to 256 levels go through.
            return new JsonDataSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 256 };
        }

        /// <summary>
        /// Throws ArgumentException for a blank path and InvalidDataException when the content
        /// deserializes to null; file errors pass through.
        /// </summary>
        private static T Read<T>(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Не задан путь к настройкам параметров.");
            var value = Serializer().Deserialize<T>(File.ReadAllText(path, Encoding.UTF8));
            if (value == null) throw new InvalidDataException("Файл настроек параметров пуст: " + path);
            return value;
        }

        private void AcceptChanges()
        {
            Eir.AcceptChanges();
            Custom.AcceptChanges();
            _saved = Capture();
            _undo.Clear();
        }

        private Snapshot Capture()
        {
            return new Snapshot { Matrix = Eir.MatrixJson, Mapping = Eir.MappingJson, CustomMatrix = Custom.MatrixJson, CustomMapping = Custom.MappingJson };
        }

        private void Restore(Snapshot snapshot)
        {
            Eir.Restore(snapshot.Matrix, snapshot.Mapping);
            Custom.Restore(snapshot.CustomMatrix, snapshot.CustomMapping);
        }

        /// <summary>
        /// Skips text equal to previous. Paths are made absolute and compared case-insensitively,
        /// so two spellings of one file are caught. The same text for the same file is merged into
        /// one write; different text throws.
        /// </summary>
        private static void AddWrite(List<PendingWrite> writes, string path, string json, string previous)
        {
            if (json == previous) return;
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Не задан путь для сохранения настроек параметров.");
            string absolute = Path.GetFullPath(path);
            var existing = writes.FirstOrDefault(w => string.Equals(w.Path, absolute, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (existing.Json != json) throw new InvalidOperationException("Для разных наборов настроек требуется указать разные файлы: " + absolute);
                return;
            }
            writes.Add(new PendingWrite { Path = absolute, Json = json });
        }

        /// <summary>
        /// Returns null, which counts as "always write", only for a dirty set whose file does not
        /// exist.
        /// </summary>
        private static string MissingBaseline(string path, bool changedSet, string baseline)
        {
            return changedSet && !File.Exists(path) ? null : baseline;
        }

        /// <summary>
        /// Временные и резервные файлы создаются в той же папке с уникальным именем.
        /// </summary>
        private static void Commit(List<PendingWrite> writes)
        {
            // The first pass touches no target: for each write it creates the folder, backs up an
            // existing file, and writes the new text to a temporary file flushed to disk. The
            // second pass then replaces the targets.
            try
            {
                foreach (var write in writes)
                {
                    if (Directory.Exists(write.Path)) throw new IOException("Вместо файла настроек указана папка: " + write.Path);
                    Directory.CreateDirectory(Path.GetDirectoryName(write.Path));
                    string token = Guid.NewGuid().ToString("N");
                    write.Temp = write.Path + ".jallefen-" + token + ".tmp";
                    write.Backup = write.Path + ".jallefen-" + token + ".bak";
                    write.Existed = File.Exists(write.Path);
                    if (write.Existed)
                    {
                        // Resetting the attributes lets the finally block delete the backup even
                        // when the original was read-only.
                        File.Copy(write.Path, write.Backup); // without overwrite
                        File.SetAttributes(write.Backup, FileAttributes.Normal);
                    }
                    // CreateNew fails rather than reuse a file, and Flush(true) pushes the bytes
                    // to disk before any target is replaced.
                    using (var fs = new FileStream(write.Temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    using (var sw = new StreamWriter(fs, new UTF8Encoding(true)))
                    {
                        sw.Write(write.Json);
                        sw.Flush();
                        fs.Flush(true);
                    }
                }

                // Runs in list order; the first failure stops later writes, and their targets stay
                // as they were.
                foreach (var write in writes) CommitFile(write);
            }
            catch (Exception ex)
            {
                var restoreFailures = new List<Exception>();
                // Undoes only committed writes, newest first. A failed restore sets KeepBackup so
                // the finally block leaves that backup in place.
                foreach (var write in writes.AsEnumerable().Reverse().Where(w => w.Committed))
                {
                    try
                    {
                        if (write.Existed) RestoreOriginal(write);
                        else RemoveCreatedFile(write);
                    }
                    catch (Exception restoreEx)
                    {
                        write.KeepBackup = true;
                        string action = write.Existed ? "Резервная копия сохранена: " + write.Backup
                            : "Новый файл не был удалён: " + write.Path;
                        restoreFailures.Add(new IOException(action, restoreEx));
                    }
                }
                // The original error comes first, followed by each restore failure. Without
                // restore failures, the original exception is rethrown unchanged.
                if (restoreFailures.Count > 0)
                {
                    restoreFailures.Insert(0, ex);
                    throw new IOException("Не удалось полностью восстановить настройки после ошибки сохранения. Резервные копии оставлены рядом с файлами.", new AggregateException(restoreFailures));
                }
                throw;
            }
            finally
            {
                // Temporary files are removed in every case; backups are removed unless a write
                // was marked KeepBackup.
                foreach (var write in writes)
                {
                    TryDelete(write.Temp);
                    if (!write.KeepBackup) TryDelete(write.Backup);
                }
            }
        }

        private static void CommitFile(PendingWrite write)
        {
            // The expected bytes equal the temporary file's contents, preamble included.
            byte[] expected = WrittenBytes(write.Json);
            // The backup copy is already a snapshot. Compare/recover against it rather than
            // rereading the original while a transient lock is being released.
            byte[] original = write.Existed ? File.ReadAllBytes(write.Backup) : null;
            // When a retry finds the target already holding the expected bytes, the earlier
            // Replace or Move took effect before throwing, so the write counts as committed.
            bool attempted = false;
            RetryRecovery(delegate
            {
                if (attempted && File.Exists(write.Path) && MatchesFile(write.Path, expected))
                {
                    write.Committed = true;
                    return;
                }
                // If the temporary file is gone and the target does not match, the outcome cannot
                // be confirmed, so the backup is kept.
                if (!File.Exists(write.Temp))
                { write.KeepBackup = write.Existed; throw new IOException("Не удалось подтвердить результат сохранения; исходная резервная копия сохранена: " + write.Path); }
                if (write.Existed)
                {
                    // File.Replace has no semantic compare-and-replace; after regaining the
                    // original's lock, avoid overwriting an injected external state.
                    if (!MatchesFile(write.Path, original)) throw new InvalidOperationException("Файл настроек изменён другой программой и не был перезаписан: " + write.Path);
                    // Set before the call, so a retry after a throw knows the replace may already
                    // have happened.
                    attempted = true;
                    // No backup name is passed because the backup was made in the first pass.
                    File.Replace(write.Temp, write.Path, null);
                }
                else
                {
                    attempted = true;
                    File.Move(write.Temp, write.Path); // cannot overwrite an existing file
                }
                write.Committed = true;
            });
        }

        /// <summary>
        /// Opens for reading and shares reading only, so writers are blocked during the compare.
        /// </summary>
        private static bool MatchesFile(string path, byte[] expected)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                return Matches(fs, expected);
        }

        /// <summary>
        /// Holds the file exclusively during the check and the write. It does nothing if the file
        /// already holds the original and refuses if the file holds something else. Otherwise it
        /// writes the original back in place.
        /// </summary>
        private static void RestoreOriginal(PendingWrite write)
        {
            byte[] original = File.ReadAllBytes(write.Backup);
            byte[] written = WrittenBytes(write.Json);
            RetryRecovery(delegate
            {
                using (var fs = new FileStream(write.Path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    if (Matches(fs, original))
                        return;
                    if (!Matches(fs, written))
                        throw new InvalidOperationException("Файл настроек изменён другой программой; он не был перезаписан при восстановлении: " + write.Path);
                    fs.Position = 0;
                    fs.Write(original, 0, original.Length);
                    // Trims the tail when the new content was longer. For example, 10 original
                    // bytes over 40 written bytes leave 30 stale bytes without this.
                    fs.SetLength(original.Length);
                    fs.Flush(true);
                }
            });
        }
        /// <summary>
        /// A file that is already missing counts as removed. The read stream closes before Delete,
        /// because the using covers only the check.
        /// </summary>
        private static void RemoveCreatedFile(PendingWrite write)
        {
            byte[] written = WrittenBytes(write.Json);
            RetryRecovery(delegate
            {
                if (!File.Exists(write.Path)) return;
                using (var fs = new FileStream(write.Path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    if (!Matches(fs, written)) throw new InvalidOperationException("Файл настроек изменён другой программой; он не был удалён при восстановлении: " + write.Path);
                File.Delete(write.Path);
            });
        }
        /// <summary>
        /// The UTF-8 preamble plus the JSON bytes, the same bytes StreamWriter puts into a new file
        /// with UTF8Encoding(true).
        /// </summary>
        private static byte[] WrittenBytes(string json)
        {
            var encoding = new UTF8Encoding(true);
            return encoding.GetPreamble().Concat(encoding.GetBytes(json)).ToArray();
        }

        /// <summary>
        /// A length mismatch returns false before anything is read. The compare then rewinds and
        /// checks 4096-byte chunks against expected.
        /// </summary>
        private static bool Matches(FileStream stream, byte[] expected)
        {
            if (stream.Length != expected.Length) return false;
            stream.Position = 0;
            var buffer = new byte[4096];
            int index = 0;
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                    if (buffer[i] != expected[index + i]) return false;
                index += read;
            }
            return index == expected.Length;
        }

        /// <summary>
        /// Makes at most four attempts. IOException or UnauthorizedAccessException on the first
        /// three waits 75, 150, then 225 ms. The fourth failure, or any other exception type such
        /// as InvalidOperationException, passes straight out.
        /// </summary>
        private static void RetryRecovery(Action action)
        {
            for (int attempt = 0; ; attempt++)
            {
                try { action(); return; }
                catch (IOException) when (attempt < 3) { System.Threading.Thread.Sleep(75 * (attempt + 1)); }
                catch (UnauthorizedAccessException) when (attempt < 3) { System.Threading.Thread.Sleep(75 * (attempt + 1)); }
            }
        }
        private static void TryDelete(string path)
        {
            // Null covers writes whose Temp or Backup was never set because the first pass stopped
            // earlier.
            if (string.IsNullOrEmpty(path)) return;
            try { if (File.Exists(path)) File.Delete(path); }
            // Cleanup is best effort: do not turn a successful save into a misleading error.
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// The four JSON strings in the order Capture reads them.
        /// </summary>
        private sealed class Snapshot { public string Matrix, Mapping, CustomMatrix, CustomMapping; }
        /// <summary>
        /// Existed selects restore or delete during rollback; Committed marks a replaced target;
        /// KeepBackup spares the backup in cleanup.
        /// </summary>
        private sealed class PendingWrite { public string Path, Json, Temp, Backup; public bool Existed, Committed, KeepBackup; }
    }
}
