/*
 * Encrypts and decrypts strings with DES so they can be stored in the configuration file. Text
 * becomes UTF-16 bytes, is encrypted and is written as Base64, and UnFormatString reverses each
 * step. The key and IV are both the ASCII bytes of the same formatter string, so a value only
 * decodes with the formatter that encoded it. The one-argument overloads use the shared Formatter,
 * which is set lazily on first use, and map an empty string straight to an empty string.
 */
namespace Quest.LogReader.SqlServer.Wrappers
{
    #region Using directives.

    using System;
    using System.IO;
    using System.Text;
    using System.Security.Cryptography;

    #endregion Using directives.

    internal class StringFormatter
    {
        public StringFormatter() { }

        private static string s_formatter;
        private static void DefineFormatter()
        {
            s_formatter = "CHANGEME";
        }
        /// <summary>
        /// Filled on first read; later reads return the same value.
        /// </summary>
        internal static string Formatter
        {
            get
            {
                if (s_formatter == null)
                {
                    DefineFormatter();
                }

                return s_formatter;
            }
        }

        public static string FormatString(string strString)
        {
			if (strString == String.Empty)
				return String.Empty;
			return FormatString(Formatter, strString);
        }

        public static string FormatString(string strFormatter, string strString)
        {
            string strReturn;
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            // DES takes 8-byte keys and IVs, so the formatter must give exactly 8 ASCII bytes or
            // these assignments throw.
            des.Key = Encoding.ASCII.GetBytes(strFormatter);
            des.IV = Encoding.ASCII.GetBytes(strFormatter);
            ICryptoTransform ict = des.CreateEncryptor();
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
            // UTF-16 doubles the input: "abc" gives 6 bytes, which the default PKCS7 padding fills
            // out to one 8-byte block. The result is 12 Base64 characters.
            byte[] bString = Encoding.Unicode.GetBytes(strString);
            try
            {
                cs.Write(bString, 0, bString.Length);
            }
            catch (System.Exception ex)
            {
                // Rethrown as a plain Exception that keeps only the message, so the original
                // exception type is lost.
                throw new Exception(ex.Message);
            }
            cs.FlushFinalBlock();
            if (ms.Length == 0)
                strReturn = "";
            else
            {
                byte[] bCipher = ms.ToArray();
                strReturn = Convert.ToBase64String(bCipher, 0, bCipher.Length);
            }
            try
            {
                cs.Close();
            }
            catch (System.Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return strReturn;
        }

        public static string UnFormatString(string strString)
        {
			if (strString == String.Empty)
				return String.Empty;
			return UnFormatString(Formatter, strString);
        }
        
        public static string UnFormatString(string strFormatter, string strString)
        {
            string strReturn;
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Key = Encoding.ASCII.GetBytes(strFormatter);
            des.IV = Encoding.ASCII.GetBytes(strFormatter);
            ICryptoTransform ict = des.CreateDecryptor();
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
            char[] chars = strString.ToCharArray();
            // Invalid Base64 throws FormatException here, before any decryption takes place.
            byte[] bCipher = Convert.FromBase64CharArray(chars, 0, chars.Length);
            try
            {
                cs.Write(bCipher, 0, bCipher.Length);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            // Padding is checked here, so text encrypted with another formatter, or corrupted
            // text, usually throws instead of returning garbage.
            cs.FlushFinalBlock();
            UnicodeEncoding uc = new UnicodeEncoding();
            strReturn = uc.GetString(ms.ToArray());
            try
            {
                cs.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return strReturn;
        }    
    }
}
