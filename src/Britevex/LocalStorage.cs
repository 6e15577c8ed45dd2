/*
 * Reads and writes the game's own files (the language choice, the save file and its backups) under
 * Application.persistentDataPath. Names are bare file names. Backups are named
 * <name>_<yyyyMMddHHmmss>.<extension>, so ordering them by name orders them by age, newest first
 * here. A failure is logged and reported through the result rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using Common.Logging;
using UnityEngine;

namespace Britevex
{
    public class LocalStorage
    {
        private static readonly ILog logger = LogManager.GetLogger("LocalStorage");

        private static string GetPath(string fileName)
        {
            return Path.Combine(Application.persistentDataPath, fileName);
        }

        /// <summary>
        /// Full paths of the files named prefix*.extension, newest first.
        /// </summary>
        private static string[] GetBackupFiles(string prefix, string extension)
        {
            return Directory.GetFiles(Application.persistentDataPath, string.Format("{0}*.{1}", prefix, extension))
                .OrderByDescending(path => path, StringComparer.Ordinal).ToArray();
        }

        public bool ExistFile(string fileName)
        {
            return File.Exists(GetPath(fileName));
        }

        public string LoadText(string fileName)
        {
            try
            {
                return File.ReadAllText(GetPath(fileName));
            }
            catch (Exception e)
            {
                logger.Error("LoadText failed " + fileName, e);
                return null;
            }
        }

        public bool SaveText(string fileName, string text)
        {
            try
            {
                File.WriteAllText(GetPath(fileName), text);
                return true;
            }
            catch (Exception e)
            {
                logger.Error("SaveText failed " + fileName, e);
                return false;
            }
        }

        public bool CopyFile(string srcFileName, string dstFileName)
        {
            try
            {
                File.Copy(GetPath(srcFileName), GetPath(dstFileName), true);
                return true;
            }
            catch (Exception e)
            {
                logger.Error("CopyFile failed " + dstFileName, e);
                return false;
            }
        }

        /// <summary>
        /// Keeps the newest keepCount files named prefix*.extension and deletes the older ones.
        /// </summary>
        public void DeleteOldBackupFile(string prefix, string extension, int keepCount)
        {
            try
            {
                foreach (var path in GetBackupFiles(prefix, extension).Skip(keepCount))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                logger.Error("DeleteOldBackupFile failed", e);
            }
        }

        /// <summary>
        /// Overwrites fileName.extension with its index-th newest backup (0 is the newest); false
        /// when there is no such backup.
        /// </summary>
        public bool ReplaceFromLastBackupFile(string fileName, string extension, int index)
        {
            try
            {
                var backups = GetBackupFiles(fileName + "_", extension);
                if (index >= backups.Length)
                {
                    return false;
                }
                File.Copy(backups[index], GetPath(fileName + "." + extension), true);
                logger.WarnFormat("ReplaceFromLastBackupFile {0}", Path.GetFileName(backups[index]));
                return true;
            }
            catch (Exception e)
            {
                logger.Error("ReplaceFromLastBackupFile failed", e);
                return false;
            }
        }

        /// <summary>
        /// A save file left empty (cut off while being written) is replaced by the newest backup that
        /// is not empty. True when nothing needed restoring or the restore worked.
        /// </summary>
        public bool RestoreZeroFile(string fileName, string extension)
        {
            try
            {
                var path = GetPath(fileName + "." + extension);
                if (!File.Exists(path) || new FileInfo(path).Length > 0)
                {
                    return true;
                }
                var backup = GetBackupFiles(fileName + "_", extension).FirstOrDefault(p => new FileInfo(p).Length > 0);
                if (backup == null)
                {
                    return false;
                }
                File.Copy(backup, path, true);
                logger.WarnFormat("RestoreZeroFile {0}", Path.GetFileName(backup));
                return true;
            }
            catch (Exception e)
            {
                logger.Error("RestoreZeroFile failed", e);
                return false;
            }
        }
    }
}
