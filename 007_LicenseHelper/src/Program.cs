/*
 * Writes an encrypted license file from command-line arguments of the form /name:value. Main
 * splits the arguments into a dictionary and, when /method is create, builds an XML document of
 * item elements through AddItemElement. It then encrypts the UTF-8 XML text with Rijndael and
 * writes it to the /out path. The key and IV come from GenerateRijndaelManaged and GenerateKey, so
 * every run derives the same pair from the same fixed password and salt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

namespace LicenseHelper
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("License Helper 1.0");

            // With no arguments there is nothing to parse, so the run stops early with exit code
            // -1.
            if (args.Length == 0)
            {
                Console.WriteLine("Argument Error");
                Environment.Exit(-1);
            }

            RijndaelManaged aes = GenerateRijndaelManaged();

            Dictionary<string, string> dic = new Dictionary<string, string>();

            for (int i = 0; i < args.Length; i++)
            {
                try
                {
                    // Only the first colon splits, so "/out:C:\a.lic" gives key "/out" and value
                    // "C:\a.lic".
                    int n = args[i].IndexOf(":");

                    // A colon at position 0 or no colon at all (n of 0 or -1) counts as a
                    // malformed argument.
                    if (n > 0)
                    {
                        string key = args[i].Substring(0, n);
                        string val = args[i].Substring(n + 1);

                        // A repeated name makes Add throw, and the catch below reports it as an
                        // argument error.
                        dic.Add(key, val);
                    }
                    else
                    {
                        Console.WriteLine("Argument Error");
                        Environment.Exit(-1);
                    }
                }
                catch
                {
                    Console.WriteLine("Argument Error");
                    Environment.Exit(-1);
                }
            }

            string method;
            // If /method is absent, method stays null, and the switch sends null to the default
            // branch.
            dic.TryGetValue("/method", out method);

            switch (method)
            {
                case "create":
                    try
                    {
                       // Any missing name among these makes the indexer throw
                       // KeyNotFoundException, which ends in "Error" and exit code -1.
                       string key = dic["/key"];
                       string name = dic["/name"];
                       string val = dic["/value"];
                       string license = dic["/license"];
                       string outp = dic["/out"];

                        // FileMode.Create overwrites an existing file at this path.
                        FileStream fs = new FileStream(outp, FileMode.Create, FileAccess.Write);
                        XmlDocument ld = new XmlDocument();

                        XmlElement rootElem = ld.CreateElement("root");
                        rootElem.SetAttribute("version", "1.0");
                        ld.AppendChild(rootElem);

                        AddItemElement(rootElem, "key", key);
                        AddItemElement(rootElem, "name", name);
                        AddItemElement(rootElem, "value", val);
                        AddItemElement(rootElem, "license", license);
                        // The invariant culture keeps the date text the same whatever the
                        // machine's locale is.
                        AddItemElement(rootElem, "date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));

                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(ld.OuterXml);

                        ICryptoTransform encryptor = aes.CreateEncryptor();

                        // CryptoStreamの作成。
                        CryptoStream cs = new CryptoStream(
                            fs, encryptor, CryptoStreamMode.Write);
                        // 暗号化されたデータを書き込む。
                        cs.Write(bytes, 0, bytes.Length);

                        // 終了処理。
                        cs.Close();
                        // This Close flushes the final padded block, so it must run before the
                        // file stream is closed.
                        encryptor.Dispose();

                        // ストリームを閉じる。
                        fs.Close();
                    }
                    catch
                    {
                        Console.WriteLine("Error");
                        Environment.Exit(-1);
                    }
                    break;

                default:
                    Console.WriteLine("Argument Error");
                    Environment.Exit(-1);
                    break;

            }

            Environment.Exit(0);

        }

        /// <summary>
        /// Each value becomes an item element whose key and val attributes hold the pair, appended
        /// to the root.
        /// </summary>
        private static void AddItemElement(XmlElement elem, string name, string val)
        {
            XmlDocument doc = elem.OwnerDocument;

            XmlElement itemElem = doc.CreateElement("item");
            itemElem.SetAttribute("key", name);
            itemElem.SetAttribute("val", val);

            elem.AppendChild(itemElem);

        }

        private static RijndaelManaged GenerateRijndaelManaged()
        {
            byte[] key, iv;

            RijndaelManaged aes = new RijndaelManaged();

            // With Rijndael's default 256-bit key and 128-bit block, this asks for 32 key bytes
            // and 16 IV bytes.
            GenerateKey("PASSWORD_PLACEHOLDER", aes.KeySize, out key, aes.BlockSize, out iv);

            aes.Key = key;
            aes.IV = iv;

            return aes;
        }

        private static void GenerateKey(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            // パスワードから共通鍵を生成する
            // saltは8バイト以上必要. 今回は適当に手入力.
            // Passwordが同じでもsaltが違うとkeyが違うことに.
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

            Rfc2898DeriveBytes kgen = new Rfc2898DeriveBytes(password, salt);

            kgen.IterationCount = 1000;
            
            key = kgen.GetBytes(keySize / 8);
            // GetBytes continues the same derived stream, so the IV is the next 16 bytes after the
            // key.
            iv = kgen.GetBytes(blockSize / 8);
        }

    }

}
