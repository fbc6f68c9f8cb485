using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;
namespace FenmeBex.Activities.HWE2013.Licensing
{
    /// <summary>
    /// One embedded ".bin" license resource. It holds a list of 16-byte MD5 hashes of valid keys,
    /// plus the key type taken from the resource name.
    /// </summary>
    class Bin
    {
        private List<byte[]> hashes;

        /// <summary>
        /// Клиентский ключ
        /// </summary>
        public string KeysType { get; private set; }

        public Bin(Assembly asm, string resourceName)
        {
            // The signature is checked before anything is read, so a modified resource throws
            // SecurityException and no Bin is built.
            CheckBin(asm, resourceName);
            KeysType = GetKeysType(asm, resourceName);
            hashes = new List<byte[]>();
            Stream str = asm.GetManifestResourceStream(resourceName);
            while (true)
            {

                // A fresh buffer is needed for each hash, since the list keeps each array by
                // reference. A trailing chunk shorter than 16 bytes ends the loop and is dropped.
                byte[] buffer = new byte[16];

                //Считали хэш
                if (str.Read(buffer, 0, 16) != 16)
                {
                    break;
                }

                //Добавили в список
                hashes.Add(buffer);
            }
        }

        /// <summary>
        /// Проверка контента бин файла на соответсвие с указанной цифровой подписью из сборки
        /// Метод указывает, что бинарник не был модифицирован
        /// </summary>
        /// <param name="asm">Сборка из которой берётся бинарник</param>
        /// <param name="resourceName">Имя бинарника со всем его окружением по пути In.HarePoint.... .Bin.LicenseKeyBinaries.KeysType.bin</param>
        private void CheckBin(Assembly asm, string resourceName)
        {
            // The signature resource shares the name up to the first ".bin". For example,
            // "X.Trial.bin" pairs with "X.Trial.sign".
            string singResourceName = resourceName.Substring(0, resourceName.IndexOf(".bin")) + ".sign";

            Stream s = asm.GetManifestResourceStream(resourceName);//Поток данных сборки
            var signReader = new StreamReader(asm.GetManifestResourceStream(singResourceName));//Поток текста подписи сборки

            string sign = signReader.ReadLine();//Текст подписи из сборки

            byte[] sumarr;//Контрольная сумма

            using (var md5 = new MD5CryptoServiceProvider())//вычисляем контрольную сумму
            {
                sumarr = md5.ComputeHash(s);
            }

            string checkSum = "";
            for (int i = 0; i < sumarr.Length; i++)//формируем текст цифровой подписи
            {
                if (i != 0)
                {
                    checkSum += ", ";
                }
                // Builds the text form stored in the .sign file: bytes 0x0A and 0xFF give "0x0a,
                // 0xff". Only the first line of that file is compared, ignoring case.
                checkSum += string.Format("0x{0:x2}", sumarr[i]);
            }

            //Сравниваем со значением в сборке
            if (!sign.Equals(checkSum, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new System.Security.SecurityException();
            }
        }

        /// <summary>
        /// Strips the prefix shared by all ".bin" resources, then the ".bin" suffix.
        /// "A.B.Trial.bin" and "A.B.Server.bin" share "A.B.", which gives "Trial".
        /// </summary>
        private string GetKeysType(Assembly asm, string resourceName)
        {
            string[] resourceNames = asm.GetManifestResourceNames();
            int greaterCommonPrefixLength = resourceName.Length;
            foreach (string item in resourceNames)
            {
                if (item.EndsWith(".bin"))
                {
                    greaterCommonPrefixLength = Math.Min(greaterCommonPrefixLength, GreaterCommonPrefixLength(resourceName, item));
                }
            }
            string path = resourceName.Substring(greaterCommonPrefixLength);
            path = path.Substring(0, path.LastIndexOf(".bin"));

            return path;
        }

        private int GreaterCommonPrefixLength(string s, string t)
        {
            int prefix = 0;
            while (prefix < s.Length && prefix < t.Length && s[prefix] == t[prefix]) prefix++;
            return prefix;
        }

        /// <summary>
        /// Проверка наличия переданного параметра в бинарнике
        /// </summary>
        /// <param name="searchKey">Ключ</param>
        /// <returns>true если ключ есть в бинарнике</returns>
        public bool ContainsKey(string searchKey)
        {
            byte[] g;

            using (var md5 = new MD5CryptoServiceProvider())// генерируем хэшкод для ключа
            {
                // Keys are hashed as ASCII, so any non-ASCII character becomes '?' before hashing.
                g = md5.ComputeHash(Encoding.ASCII.GetBytes(searchKey));
            }

            foreach (byte[] item in hashes)//Проверяем ключ на наличие в бинарнике
            {
                if (item.SequenceEqual(g))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Сборка всех данных из ресурсов
        /// </summary>
        /// <param name="asm">Данные из сборки</param>
        /// <returns>Список бинарных данных</returns>
        public static List<Bin> GetAllBins(Assembly asm)
        {
            List<Bin> result = new List<Bin>();
            string[] resourceNames = asm.GetManifestResourceNames();
            foreach (string item in resourceNames)
            {
                if (item.EndsWith(".bin"))
                {
                    try
                    {
                        // A resource that fails the signature check, or throws for any other
                        // reason, is skipped silently, so the result can be empty.
                        result.Add(new Bin(asm, item));
                    }
                    catch {/*Метод вернёт только валидные данные, если есть предположения о подмене - перехватите SecurityException в вызывающем методе*/}
                }
            }
            return result;
        }
    }
}
