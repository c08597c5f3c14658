/*
 * Hides the database user name and password in a JSON config by shifting each character code up by
 * a fixed key and writing the result back into the same file. Parse loads the file and reads
 * db.user and db.password, Encrypt turns the plain fields into cipher fields, and WriteInFile
 * stores them over the originals. Decrypt reverses the shift for given cipher strings. Parse must
 * run before WriteInFile, because only Parse sets jsonContent.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
namespace SecretHider
{
    class SecretHider
    {
        private string plainUser;
        private string plainPass;
        private string cipherUser;
        private string cipherPass;
        private string fPath;
        private JObject jsonContent;
        /// <summary>
        /// The shift amount, 119. Every character moves by it in both directions.
        /// </summary>
        private static byte key = 0b01110111;

        public SecretHider(string fPath)
        {
            this.fPath = fPath;
            Parse();
            Encrypt();
            WriteInFile();
        }

        /// <summary>
        /// Only fills the plain fields from the given cipher text. No file is read or written.
        /// </summary>
        public SecretHider(string encUser, string encPass)
        {
            cipherUser = encUser;
            cipherPass = encPass;
            Decrypt();
        }

        public SecretHider(string plainUser, string plainPass, string fPath)
        {
            this.fPath = fPath;
            // Parse runs first so that jsonContent exists. The given values then replace the
            // file's ones before encryption.
            Parse();
            this.plainUser = plainUser;
            this.plainPass = plainPass;
            jsonContent["db"]["user"] = this.plainUser;
            jsonContent["db"]["password"] = this.plainPass;
            Encrypt();
            WriteInFile();
        }

        public void Parse()
        {
            using (StreamReader sr = new StreamReader(fPath))
            {
                string jsonString = sr.ReadToEnd();
                jsonContent = JObject.Parse(jsonString);
            }

            plainUser = (string)jsonContent["db"]["user"];
            plainPass = (string)jsonContent["db"]["password"];
        }

        public void Encrypt()
        {
            cipherUser = "";
            cipherPass = "";

            for (int i = 0; i < plainUser.Length; i++)
            {
                // For example, 'a' (97) becomes 97 + 119 = 216. Codes above 65416 overflow, and
                // Convert.ToChar throws.
                cipherUser += Convert.ToChar(plainUser[i] + key);
            }

            for (int i = 0; i < plainPass.Length; i++)
            {
                cipherPass += Convert.ToChar(plainPass[i] + key);
            }
        }

        public void WriteInFile()
        {
            jsonContent["db"]["user"] = cipherUser;
            jsonContent["db"]["password"] = cipherPass;
            using (StreamWriter sw = new StreamWriter(fPath))
            {
                sw.Write(jsonContent);
            }
        }

        public void Decrypt()
        {
            plainUser = "";
            plainPass = "";

            for (int i = 0; i < cipherUser.Length; i++)
            {
                // Reverses Encrypt: 216 - 119 = 97 gives 'a' back. Codes below 119 give a negative
                // value, which throws.
                plainUser += Convert.ToChar(cipherUser[i] - key);
            }

            for (int i = 0; i < cipherPass.Length; i++)
            {
                plainPass += Convert.ToChar(cipherPass[i] - key);
            }
        }

        private static void Main(string[] args)
        {
            // One argument encrypts the credentials already in the file, and three arguments
            // supply new ones.
            if (args.Length == 1)
            {
                new SecretHider(args[0]); // <json path>
                Console.WriteLine("Successfully encrypted");
            }
            else if (args.Length == 3)
            {
                new SecretHider(args[0], args[1], args[2]); // <plain user> <plain pass> <json path>
                Console.WriteLine("Successfully encrypted");
            }
            else
            {
                Console.WriteLine("Correct usage: \n 1. SecretHider <Json File Path> \n 2. SecretHider <username> <password> <Json File Path>");
            }
        }
    }
}
