using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Lansaren.Common.Cryptography
{
    public class CryptoLibrarySHA34
    {
        #region Variables

        private byte[] m_Key;
        private byte[] m_Vector;

        #endregion

        #region Constructors

        public CryptoLibrarySHA34()
        {
        }

        public CryptoLibrarySHA34(string Str)
        {
            GenerateKey(Str);
        }

        #endregion

        #region KeyCreator
        /// <summary>
        /// Creates the key and datavector from the given string.
        /// </summary>
        private void GenerateKey(string Str)
        {
            SHA384Managed sha = new SHA384Managed();
            byte[] pwdhash = sha.ComputeHash(new ASCIIEncoding().GetBytes(Str));
            m_Key = new byte[32];
            m_Vector = new byte[16];
            Array.Copy(pwdhash, 0, m_Key, 0, 32);
            Array.Copy(pwdhash, 32, m_Vector, 0, 16);
        }
        #endregion
        #region Encrypt

        /// <summary>
        /// Encrypts the specified parameter using the given key
        /// </summary>
        public string Encrypt(string plainText, string key)
        {
            GenerateKey(key);
            return Encrypt(plainText);
        }

        /// <summary>
        /// Encrypts the specified parameter using key generated from password
        /// </summary>
        public string Encrypt(string plainText)
        {
            // Raise error if key hasn't been generated
            if (m_Key == null)
            {
                throw new System.InvalidOperationException("ERR: CL0001");
            }

            // Raise error if there is nothing to encrypt
            if (plainText == null)
            {
                throw new System.NullReferenceException("ERR: CL0003");
            }

            // Puts the text into a byte array

            byte[] btArr = new UTF8Encoding().GetBytes(plainText);


            // the function does the encytion on the content of the stream

            RijndaelManaged objRJ = new RijndaelManaged();

            // creates a symetric key of what we are doing right now
            ICryptoTransform objTransform = objRJ.CreateEncryptor(m_Key, m_Vector);

            // A memory stream is created for doing the task
            MemoryStream objMemStream = new MemoryStream();
            CryptoStream objCStream = new CryptoStream(objMemStream, objTransform, CryptoStreamMode.Write);

            // the stream now is encrypted

            objCStream.Write(btArr, 0, btArr.Length);

            objCStream.FlushFinalBlock();
            objCStream.Close();
            objMemStream.Close();

            // Converts the outputted data into a string and changes them to eligible charectors
            return Convert.ToBase64String(objMemStream.ToArray());
        }

        #endregion

        #region Decrypt

        /// <summary>
        /// Decrypts the specified parameter using the given key
        /// </summary>
        public string Decrypt(string encryptedText, string Key)
        {
            GenerateKey(Key);
            return Decrypt(encryptedText);
        }

        /// <summary>
        /// Decrypts the specified parameter using key generated from password
        /// </summary>
        public string Decrypt(string encryptedText)
        {
            // Raise error if key hasn't been generated
            if (m_Key == null)
            {
                throw new System.InvalidOperationException("ERR: CL0002");
            }

            byte[] btArr = Convert.FromBase64String(encryptedText);

            RijndaelManaged objRj = new RijndaelManaged();
            ICryptoTransform objRTransform = objRj.CreateDecryptor(m_Key, m_Vector);
            MemoryStream objMemStr = new MemoryStream(btArr);
            CryptoStream objCStr = new CryptoStream(objMemStr, objRTransform, CryptoStreamMode.Read);

            byte[] objByte = new byte[btArr.Length];

            // A read may return less than is left, so read until the stream is done.
            int decryptedLength = 0, objRead;
            while ((objRead = objCStr.Read(objByte, decryptedLength, objByte.Length - decryptedLength)) > 0)
                decryptedLength += objRead;

            objMemStr.Close();
            objCStr.Close();

            return new UTF8Encoding().GetString(objByte, 0, decryptedLength);
        }
        #endregion

    }
}
