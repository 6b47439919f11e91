/*
 * Computes a file's MD5 checksum as text; ModelManager stores the result as each downloaded file's
 * local checksum.
 */
using System.IO;
using System.Security.Cryptography;

namespace SymeLor
{
    /// <summary>
    /// 工具类，提供各种通用工具方法
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// 获取指定文件的MD5哈希值
        /// </summary>
        /// <param name="fileName">要计算MD5的文件路径</param>
        /// <returns>文件的MD5哈希值（小写）</returns>
        public static string GetFileMD5(string fileName)
        {
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream fileStream = File.OpenRead(fileName))
                {
                    byte[] hash = md5.ComputeHash(fileStream);
                    // The 16 hash bytes become 32 lowercase hex characters with no dashes.
                    return System.BitConverter.ToString(hash).Replace("-", "").ToLower();
                }
            }
        }
    }
}
