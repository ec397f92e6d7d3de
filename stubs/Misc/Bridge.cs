// Stand-in for the Batch SDK's native bridge (Batch.Internal.Bridge); the game's Batch modules only
// hold a reference to it and never call it.
namespace Batch.Internal
{
	public class Bridge
	{
	}
}
