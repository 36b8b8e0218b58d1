/*
 * Writes a group of files as one unit. Each target is first checked and its current bytes are
 * read, and unchanged targets are skipped. New content, plus a copy of the old content, is then
 * staged beside each target before any target is touched. Targets are swapped in one at a time; if
 * any step fails, committed targets are rolled back in reverse order by rewriting their original
 * bytes. Each PendingWrite carries the state between these phases, and its Committed and
 * KeepBackup flags decide what rollback and final cleanup do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace BimModelChecker.Services
{
    /// <summary>
    /// Commits a small group of files together. Every target write is staged first; if a later
    /// filesystem operation fails, committed files are restored to their original content.
    /// </summary>
    internal static class AtomicParameterProfileFiles
    {
        /// <summary>
        /// Keys are target paths and values are their new bytes; nothing is staged until every key
        /// has passed the checks in the first loop.
        /// </summary>
        internal static void Write(IDictionary<string, byte[]> files)
        {
            var operations = new List<PendingWrite>();
            try
            {
                foreach (var file in files)
                {
                    // These checks run before any file is created, so a folder path or a read-only
                    // target fails the whole group with nothing written.
                    if (Directory.Exists(file.Key))
                        throw new IOException("Вместо файла настроек указана папка: " + file.Key);
                    bool exists = File.Exists(file.Key);
                    if (exists && (File.GetAttributes(file.Key) & FileAttributes.ReadOnly) != 0)
                        throw new UnauthorizedAccessException("Файл настроек доступен только для чтения: " + file.Key);
                    byte[] original = exists ? File.ReadAllBytes(file.Key) : null;
                    // An identical target gets no PendingWrite, so it is never staged, committed
                    // or restored; if every target matches, the method touches no file.
                    if (original != null && original.AsSpan().SequenceEqual(file.Value))
                        continue;
                    // One GUID per target makes the temp and backup names unique, which
                    // WriteNewFile needs because it refuses to overwrite an existing file.
                    string suffix = ".jallefen-param-" + Guid.NewGuid().ToString("N");
                    operations.Add(new PendingWrite
                    {
                        Path = file.Key,
                        Original = original,
                        Written = file.Value,
                        Temp = file.Key + suffix + ".tmp",
                        Backup = file.Key + suffix + ".bak"
                    });
                }

                foreach (var operation in operations)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(operation.Path));
                    WriteNewFile(operation.Temp, operation.Written);
                    // Only existing targets get a backup; for a new target, Original stays null
                    // and rollback deletes the file instead.
                    if (operation.Original != null)
                        WriteNewFile(operation.Backup, operation.Original);
                }

                // Commits start only after every file is staged, so a failure during staging
                // leaves all targets untouched.
                foreach (var operation in operations)
                    Commit(operation);
            }
            catch (Exception writeError)
            {
                var rollbackErrors = new List<Exception>();
                // Only committed targets are undone, newest first; skipped, staged-only or failed
                // writes need no restore.
                foreach (var operation in operations.AsEnumerable().Reverse().Where(item => item.Committed))
                {
                    try
                    {
                        Restore(operation);
                    }
                    catch (Exception rollbackError)
                    {
                        // When the original bytes cannot be written back, the backup file is their
                        // only remaining copy, so cleanup must not delete it.
                        operation.KeepBackup = operation.Original != null;
                        rollbackErrors.Add(new IOException(
                            operation.KeepBackup ? "Исходный файл сохранён: " + operation.Backup
                                : "Не удалось удалить новый файл: " + operation.Path,
                            rollbackError));
                    }
                }
                if (rollbackErrors.Count > 0)
                {
                    // The first error in the aggregate is the one that started the rollback, and
                    // the restore failures follow in reverse commit order.
                    rollbackErrors.Insert(0, writeError);
                    throw new IOException("Не удалось полностью восстановить настройки после ошибки сохранения. Резервные копии оставлены рядом с файлами.",
                        new AggregateException(rollbackErrors));
                }
                // When every rollback succeeded, the first error is rethrown unchanged with its
                // stack.
                throw;
            }
            finally
            {
                foreach (var operation in operations)
                {
                    TryDelete(operation.Temp);
                    // This cleanup runs after success as well as failure; backups are kept only
                    // where a failed restore or an unconfirmed commit set KeepBackup.
                    if (!operation.KeepBackup)
                        TryDelete(operation.Backup);
                }
            }
        }

        private static void Commit(PendingWrite write)
        {
            Retry(() =>
            {
                // The temp file is missing only if an earlier Retry attempt already moved it into
                // place and then failed, so the target is checked for the new bytes instead.
                if (!File.Exists(write.Temp))
                {
                    write.KeepBackup = write.Original != null;
                    if (MatchesFile(write.Path, write.Written))
                    {
                        write.Committed = true;
                        write.KeepBackup = false;
                        return;
                    }
                    throw new IOException("Не удалось подтвердить сохранение настроек."
                        + (write.KeepBackup ? " Исходный файл сохранён: " + write.Backup : ""));
                }
                // This compares the target with the bytes read before staging; a null Original
                // means the target must still be absent. Any other process's change stops the
                // commit, and Retry does not repeat an InvalidOperationException.
                if (!MatchesFile(write.Path, write.Original))
                    throw new InvalidOperationException("Файл настроек изменён другим процессом и не был перезаписан: " + write.Path);
                try
                {
                    // Move creates a new target; Replace swaps the temp over an existing one and
                    // keeps no replace-backup, because the .bak file was already written.
                    if (write.Original == null)
                        File.Move(write.Temp, write.Path);
                    else
                        File.Replace(write.Temp, write.Path, null);
                    write.Committed = true;
                }
                catch (Exception error) when (error is IOException || error is UnauthorizedAccessException)
                {
                    // A share-violation or concurrent create may have happened after content checking.
                    // If the staged file is gone, only this process could have consumed it.
                    if (!File.Exists(write.Temp))
                    {
                        write.KeepBackup = write.Original != null;
                        if (MatchesFile(write.Path, write.Written))
                        {
                            write.Committed = true;
                            write.KeepBackup = false;
                            return;
                        }
                    }
                    throw;
                }
            });
        }

        private static void Restore(PendingWrite write)
        {
            Retry(() =>
            {
                // For a target that did not exist before, undoing the commit means deleting it,
                // and only when it still holds exactly the bytes this call wrote.
                if (write.Original == null)
                {
                    if (!File.Exists(write.Path))
                        return;
                    if (!MatchesFile(write.Path, write.Written))
                        throw new InvalidOperationException("Новый файл изменён другим процессом и не был удалён: " + write.Path);
                    File.Delete(write.Path);
                    return;
                }
                // FileShare.None keeps other processes out between the content check and the
                // rewrite.
                using (var stream = new FileStream(write.Path,
                           FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // If the file already holds the original bytes, for example after an earlier
                    // Retry attempt, nothing is written again.
                    if (Matches(stream, write.Original))
                        return;
                    if (!Matches(stream, write.Written))
                        throw new InvalidOperationException("Файл изменён другим процессом; резервная копия не была записана поверх него: " + write.Path);
                    stream.Position = 0;
                    stream.Write(write.Original, 0, write.Original.Length);
                    // Truncation matters when the original is shorter. For example, with 120 bytes
                    // written and an 80-byte original, bytes 80 to 119 would remain without
                    // SetLength(80).
                    stream.SetLength(write.Original.Length);
                    // Flush(true) pushes the bytes to disk before the stream closes.
                    stream.Flush(true);
                }
            });
        }

        private static void WriteNewFile(string path, byte[] content)
        {
            // FileMode.CreateNew throws an IOException if the path already exists, so a staging
            // file never overwrites anything.
            using (var stream = new FileStream(path,
                       FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(content, 0, content.Length);
                stream.Flush(true);
            }
        }

        private static bool MatchesFile(string path, byte[] expected)
        {
            // A null expectation stands for the absence of the file, matching how Original is null
            // for targets that did not exist.
            if (expected == null)
                return !File.Exists(path);
            if (!File.Exists(path))
                return false;
            using (var stream = new FileStream(path,
                       FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return Matches(stream, expected);
            }
        }

        private static bool Matches(FileStream stream, byte[] expected)
        {
            // The length check rejects most mismatches without reading. A 10000-byte file is then
            // compared in reads of 4096, 4096 and 1808 bytes.
            if (stream.Length != expected.Length)
                return false;
            stream.Position = 0;
            var buffer = new byte[4096];
            int offset = 0;
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    if (buffer[i] != expected[offset + i])
                        return false;
                }
                offset += read;
            }
            // This final comparison returns false if the file ended before expected.Length bytes
            // were read.
            return offset == expected.Length;
        }

        private static void Retry(Action action)
        {
            // Attempts 0 to 2 sleep 75, 150 and 225 ms after an IO or access error; a fourth
            // failure at attempt 3 propagates, and other exception types are never retried.
            for (int attempt = 0; ; attempt++)
            {
                try { action(); return; }
                catch (IOException) when (attempt < 3) { Thread.Sleep(75 * (attempt + 1)); }
                catch (UnauthorizedAccessException) when (attempt < 3) { Thread.Sleep(75 * (attempt + 1)); }
            }
        }

        /// <summary>
        /// Cleanup failures are swallowed so that they cannot hide the write result or the original
        /// exception.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        private sealed class PendingWrite
        {
            internal string Path;
            internal string Temp;
            internal string Backup;
            internal byte[] Original;
            internal byte[] Written;
            /// <summary>
            /// Set once the target holds the new bytes; rollback considers only writes with this
            /// flag.
            /// </summary>
            internal bool Committed;
            /// <summary>
            /// When true, the .bak file survives cleanup because it may be the only copy of the
            /// original content.
            /// </summary>
            internal bool KeepBackup;
        }
    }
}
