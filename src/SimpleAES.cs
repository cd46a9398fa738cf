using System.Text;
using System.Security.Cryptography;
using System.IO;
using System;

public class SimpleAES {
	public string encodedIV;
	byte[] key;
	byte[] iv;
	ICryptoTransform encryptor;
	ICryptoTransform decryptor;
	UTF8Encoding encoder;

	/// <summary>
	/// Each instance gets a new random IV, exposed Base64 in encodedIV. Decrypting needs the same
	/// key and this IV: set encodedIV to it and call GenerateAES again.
	/// </summary>
	public SimpleAES(byte[] _key) {

		key = _key;
		iv = GenerateEncryptionIV();
		encodedIV = Convert.ToBase64String(iv);

		GenerateAES ();
    }

	public void GenerateAES() {

		iv = Convert.FromBase64String(encodedIV);
		RijndaelManaged rm = new RijndaelManaged ();

		encryptor = rm.CreateEncryptor(key, iv);
		decryptor = rm.CreateDecryptor(key, iv);
		encoder = new UTF8Encoding();
	}

	/// <summary>
	/// A Simple AES encryptor for single string encryption
	/// </summary>
	/// <param name="unencrypted">The string to encrypt in AES</param>
    public string Encrypt(string unencrypted) {

        // Text goes to UTF-8 bytes, and the cipher bytes come back as Base64.
        return Convert.ToBase64String(Encrypt(encoder.GetBytes(unencrypted)));
	}
	/// <summary>
	/// Decrypt an Encrypted string
	/// </summary>
	/// <param name="encrypted">A Former AES encrypted string</param>
	/// <returns>The Decrypted String</returns>
	public string Decrypt(string encrypted) {

		return encoder.GetString( Decrypt(Convert.FromBase64String(encrypted)) );
	}
	/// <summary>
	/// Encrypt a byte array into a byte array using a key and an IV 
	/// </summary>
	/// <param name="buffer">Bytes to be encrypted</param>
	public byte[] Encrypt(byte[] buffer) {

		return Transform(buffer, encryptor);
	}
	/// <summary>
	/// Decrypt a byte array into a byte array using a key and an IV 
	/// </summary>
	/// <param name="buffer">Bytes to be decrypted</param>
	public byte[] Decrypt(byte[] buffer) {

		return Transform(buffer, decryptor);
	}
	/// <summary>
	/// General Transform used for encryption and decryption of byte arrays
	/// </summary>
	protected byte[] Transform(byte[] buffer, ICryptoTransform transform) {
		MemoryStream stream = new MemoryStream();
		// Disposing the CryptoStream writes the final padded block, so ToArray must come after the
		// using block.
		using ( CryptoStream cs = new CryptoStream( stream, transform, CryptoStreamMode.Write ) )
		{
			cs.Write(buffer, 0, buffer.Length);
		}
		return stream.ToArray();
	}
	/// <summary>
	/// Generates an encryption key.
	/// </summary>
	public byte[] GenerateEncryptionKey() {

		RijndaelManaged rm = new RijndaelManaged();

		rm.GenerateKey();
		
		return rm.Key;
	}
	/// <summary>
	/// Generates a unique encryption vector
	/// </summary>
	public byte[] GenerateEncryptionIV() {

		RijndaelManaged rm = new RijndaelManaged();

		rm.GenerateIV();

		return rm.IV;
	}

	/// <summary>
	/// Generates a hexadecimal MD5 Sum
	/// </summary>
	public static string MD5Sum(string strToEncrypt) {

		UTF8Encoding encoder = new UTF8Encoding ();
		byte[] bytes = encoder.GetBytes (strToEncrypt);

		MD5CryptoServiceProvider md5ssp = new MD5CryptoServiceProvider ();
		byte[] hash = md5ssp.ComputeHash (bytes);

		string returnVal = string.Empty;
		for (int i = 0; i < hash.Length; i++) {
			// Each byte becomes two lowercase hex digits, for example 10 becomes "0a". The 16-byte
			// hash gives 32 characters.
			returnVal += Convert.ToString (hash [i], 16).PadLeft (2, '0');
		}

		return returnVal.PadLeft (32, '0');

	}


}
