// Stand-in for the UnixCrypt class that classes.addHTPasswdUser and editNCSAUser call: traditional
// DES crypt with a random two-letter salt, handed on to the system's libcrypt, so that Debian's
// squid basic_ncsa_auth accepts the htpasswd lines.
using System;
using System.Runtime.InteropServices;

public static class UnixCrypt
{
	private const string SaltChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789./";
	private static readonly Random random = new Random();

	[DllImport("libcrypt.so.1", EntryPoint = "crypt")]
	private static extern IntPtr crypt(string key, string salt);

	public static string Crypt(string password)
	{
		string salt;
		lock (random)
			salt = "" + SaltChars[random.Next(SaltChars.Length)] + SaltChars[random.Next(SaltChars.Length)];
		return Marshal.PtrToStringAnsi(crypt(password, salt));
	}
}
