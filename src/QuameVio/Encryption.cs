using System.Security.Cryptography;

namespace QuameVio
{
	/// <summary>
	/// The cipher that hides downloaded content from a reader. Its key is not part of this build, so
	/// both directions fail, and callers fall back as they do for any content that cannot be read.
	/// </summary>
	public static class Encryption
	{
		public static string Encrypt(string plainText)
		{
			throw new CryptographicException("The content key is not part of this build.");
		}

		public static string Decrypt(string cipherText)
		{
			throw new CryptographicException("The content key is not part of this build.");
		}
	}
}
