/*
 * Wraps file access for the save data directory. Each call resolves a relative name against
 * Constants.DataDir and creates missing folders along the way. It offers plain and encrypted reads
 * and writes. Slot backups copy the whole data directory into a numbered folder under
 * Constants.BaseDataDir, with a one-line ".info" summary next to it. Most read methods report a
 * missing file as null or an empty array rather than throwing; the slot methods catch every
 * exception and return false.
 */
using System;
using System.IO;
using System.Text;

namespace 猫娘
{
    public static class SaveHelper
    {
        /// <summary>
        /// Creating the parent folder here means every read or write helper below can make
        /// directories, even for a file that does not exist. Filenames with subfolders work the
        /// same way.
        /// </summary>
        public static string GetPath(string filename)
        {
            string path = Path.Combine(Constants.DataDir, filename);
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return path;
        }

        public static bool FileExists(string filename)
        {
            return File.Exists(GetPath(filename));
        }

        /// <summary>
        /// Opens with append set to false, so it replaces any earlier content.
        /// </summary>
        public static void WriteAllText(string filename, string content)
        {
            using (var sw = new StreamWriter(GetPath(filename), false, Encoding.UTF8))
            {
                sw.Write(content);
                sw.Flush();
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when the file is missing, so callers can tell the two
        /// apart.
        /// </summary>
        public static string ReadAllText(string filename)
        {
            string path = GetPath(filename);
            if (!File.Exists(path)) return null;
            using (var sr = new StreamReader(path, Encoding.UTF8))
                return sr.ReadToEnd();
        }

        public static string ReadFirstLine(string filename)
        {
            string path = GetPath(filename);
            if (!File.Exists(path)) return null;
            using (var sr = new StreamReader(path, Encoding.UTF8))
                return sr.ReadLine();
        }

        /// <summary>
        /// Splitting on both '\r' and '\n' with empty entries dropped handles CRLF and LF files
        /// alike, but it also removes blank lines, so line positions don't survive a round trip.
        /// </summary>
        public static string[] ReadAllLines(string filename)
        {
            string path = GetPath(filename);
            if (!File.Exists(path)) return new string[0];
            using (var sr = new StreamReader(path, Encoding.UTF8))
            {
                return sr.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Writes the plaintext to a temp file and encrypts that into the save location. The
        /// finally block removes the temp file even when encryption throws, and the exception still
        /// reaches the caller.
        /// </summary>
        public static void SaveEncrypted(string filename, string content)
        {
            string tempPath = Path.GetTempFileName();
            string encPath = GetPath(filename);
            // 确保主存档目录存在
            Directory.CreateDirectory(Constants.DataDir);
            File.WriteAllText(tempPath, content, Encoding.UTF8);
            try
            {
                CryptoHelp.EncryptFile(tempPath, encPath, Constants.EncryptPassword);
            }
            finally
            {
                if (File.Exists(tempPath)) File.Delete(tempPath);
            }
        }

        /// <summary>
        /// Any failure, such as a wrong password or a corrupt file, returns null, the same as a
        /// missing file. The decrypted temp copy is deleted in every case.
        /// </summary>
        public static string LoadEncrypted(string filename)
        {
            string encPath = GetPath(filename);
            if (!File.Exists(encPath)) return null;
            string tempPath = Path.GetTempFileName();
            try
            {
                CryptoHelp.DecryptFile(encPath, tempPath, Constants.EncryptPassword);
                return File.ReadAllText(tempPath, Encoding.UTF8);
            }
            catch { return null; }
            finally
            {
                if (File.Exists(tempPath)) File.Delete(tempPath);
            }
        }

        public static void DeleteFile(string filename)
        {
            string path = GetPath(filename);
            if (File.Exists(path)) File.Delete(path);
        }

        /// <summary>
        /// Removes the data directory and everything under it; slot backups under BaseDataDir
        /// outside it are kept.
        /// </summary>
        public static void DeleteDataDir()
        {
            string dir = Constants.DataDir;
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        // ---- 多存档槽位系统 ----

        public static string SlotDir(int slot)
        {
            return Path.Combine(Constants.BaseDataDir, "slot_" + slot);
        }

        /// <summary>
        /// Replaces slot N with a fresh copy of the data directory, then writes its summary.
        /// Returns false on any exception, which can leave the slot half copied after the old one
        /// was already deleted.
        /// </summary>
        public static bool BackupToSlot(int slot)
        {
            try
            {
                string dir = SlotDir(slot);
                // 先清理旧备份
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                Directory.CreateDirectory(dir);

                // 复制存档目录下的全部文件
                string srcDir = Constants.DataDir;
                if (Directory.Exists(srcDir))
                {
                    foreach (string f in Directory.GetFiles(srcDir, "*", SearchOption.AllDirectories))
                    {
                        // Takes the path relative to DataDir by skipping its length plus one
                        // separator, which relies on DataDir having no trailing separator.
                        string rel = f.Substring(srcDir.Length + 1);
                        string dst = Path.Combine(dir, rel);
                        Directory.CreateDirectory(Path.GetDirectoryName(dst));
                        File.Copy(f, dst, true);
                    }
                }

                int day = Program.days?.day ?? 0;
                int aff = Program.haogan?.get() ?? 0;
                int coin = ShopManager.GetCoins();
                // Pipe-separated summary: slot, label, day, affection, coins and time as
                // "yyyy-MM-dd HH:mm". Slot 2 on day 7 with affection 30 and 120 coins gives
                // "2|槽位2|7|30|120|" followed by the time.
                string summary = slot + "|槽位" + slot + "|" + day + "|" + aff + "|" + coin + "|" + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                File.WriteAllText(Path.Combine(Constants.BaseDataDir, "slot_" + slot + ".info"), summary);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns false and leaves current data alone when the slot folder is missing. Otherwise
        /// it deletes the data directory before copying, so a failure partway leaves partial data
        /// and returns false. The ".info" file sits outside the slot folder and is not copied.
        /// </summary>
        public static bool RestoreFromSlot(int slot)
        {
            try
            {
                string dir = SlotDir(slot);
                if (!Directory.Exists(dir)) return false;

                // 清理当前数据
                string dataDir = Constants.DataDir;
                if (Directory.Exists(dataDir))
                    Directory.Delete(dataDir, true);

                // 复制存档回去
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    string rel = f.Substring(dir.Length + 1);
                    string dst = Path.Combine(dataDir, rel);
                    Directory.CreateDirectory(Path.GetDirectoryName(dst));
                    File.Copy(f, dst, true);
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns true even when neither the folder nor the summary existed.
        /// </summary>
        public static bool DeleteSlot(int slot)
        {
            try
            {
                string dir = SlotDir(slot);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                string info = Path.Combine(Constants.BaseDataDir, "slot_" + slot + ".info");
                if (File.Exists(info)) File.Delete(info);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the raw summary line written by BackupToSlot, or null when the slot has none.
        /// </summary>
        public static string GetSlotInfo(int slot)
        {
            string info = Path.Combine(Constants.BaseDataDir, "slot_" + slot + ".info");
            if (File.Exists(info)) return File.ReadAllText(info);
            return null;
        }
    }
}
