/*
 * Declares an empty internal event-argument type whose constructor takes and stores nothing.
 */
namespace Verso.Core
{
	internal class ConnectedEventArgs
	{
		public ConnectedEventArgs()
		{
		}
	}
}
