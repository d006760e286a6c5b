/// <summary>
/// Lazily creates one shared SHA1 instance on first access and returns it on later calls.
/// </summary>
internal class Hasher
{
	private static System.Security.Cryptography.SHA1 m_hasher = (System.Security.Cryptography.SHA1)null;
	public static System.Security.Cryptography.SHA1 Instance
	{
		get
		{
			if (Hasher.m_hasher == null)
				Hasher.m_hasher = System.Security.Cryptography.SHA1.Create();
			return Hasher.m_hasher;
		}
	}
}
