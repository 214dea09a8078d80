namespace Verso
{
	/// <summary>
	/// Settings for a secure client connection.
	/// </summary>
	public class SecureClientConfig
	{
		//Name the server's certificate must be issued to
		public string targetHost = "";
		//Client certificate (PKCS#12) to present, if the server asks for one
		public byte[] certificate = null;
		/// <summary>
		/// Password that opens the certificate data above.
		/// </summary>
		public string password = "";
	}
}
