namespace Verso
{
	/// <summary>
	/// Without a secureConfig, Connect opens a plain TCP connection.
	/// </summary>
	public class ClientConfig
	{
		//When set, the connection goes through TLS
		public SecureClientConfig secureConfig = null;
	}
}
