/*
 * Loads assemblies that ship as manifest resources of the running assembly and keeps them in a
 * static map keyed by full name for Get. Load first tries loading straight from the resource
 * bytes. If that throws, it writes the bytes to a file in the temp folder, reusing an existing
 * file whose SHA-1 matches, and loads from that file instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace RentaZo.Helpers
{
    /// <summary>
    /// DLLの埋め込みリソースからアセンブリロードするクラス
    /// </summary>
    class EmbeddedAssembly
    {
        /// <summary>
        /// Created on the first Load; Get returns null before that, or when the name was never
        /// loaded.
        /// </summary>
        static Dictionary<string, Assembly> dic = null;

        public static void Load(string embeddedResource, string fileName)
        {
            if (dic == null)
            {
                dic = new Dictionary<string, Assembly>();
            }

            byte[] assemblyBytes = null;
            Assembly asm = null;

            using (var stm = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource))
            {
                if (stm == null)
                {
                    throw new Exception(embeddedResource + " is not found in Embedded Resources.");
                }

                assemblyBytes = new byte[(int)stm.Length];
                stm.Read(assemblyBytes, 0, (int)stm.Length);
                try
                {
                    asm = Assembly.Load(assemblyBytes);
                    // Dictionary.Add throws for a full name already present, so loading the same
                    // assembly twice fails.
                    dic.Add(asm.FullName, asm);
                    return;
                }
                catch (Exception e)
                {
                    Log.w("Assembly", e.StackTrace);
                }
            }

            bool isSameFile = false;
            string tempFile = "";
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                // The hash only decides whether the temp copy must be rewritten; an unchanged file
                // is left in place.
                var resourceHash = BitConverter.ToString(sha1.ComputeHash(assemblyBytes)).Replace("-", string.Empty);
                tempFile = Path.GetTempPath() + fileName;
                if (File.Exists(tempFile))
                {
                    var fileBytes = File.ReadAllBytes(tempFile);
                    var fileHash = BitConverter.ToString(sha1.ComputeHash(fileBytes)).Replace("-", string.Empty);
                    if (resourceHash == fileHash)
                    {
                        isSameFile = true;
                    }
                    else
                    {
                        isSameFile = false;
                    }
                }
                else
                {
                    isSameFile = false;
                }
            }
            if (!isSameFile)
            {
                File.WriteAllBytes(tempFile, assemblyBytes);
            }
            // Loading from a file path is the fallback, used only when loading from the raw bytes
            // threw.
            asm = Assembly.LoadFile(tempFile);
            dic.Add(asm.FullName, asm);
        }

        static public Assembly Get(string assemblyFullName)
        {
            if (dic == null || dic.Count == 0)
            {
                return null;
            }

            if (dic.ContainsKey(assemblyFullName))
            {
                return dic[assemblyFullName];
            }

            return null;
        }
    }
}
