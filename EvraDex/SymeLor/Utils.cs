/*
 * Computes a file's MD5 by streaming its contents and returns 32 lowercase hex characters, with
 * BitConverter's dashes removed, for comparison with the server's md5sum.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SymeLor
{
    public class Utils
    {
        public static string GetFileMD5(string fileName)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(fileName))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream))
                                       .Replace("-", "").ToLower();
                }
            }
        }
    }

}
