// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.eBillingTransactionState (not the plugin): how a purchase ended.
namespace VoxelBusters.NativePlugins
{
	public enum eBillingTransactionState
	{
		PURCHASED,
		FAILED
	}
}
