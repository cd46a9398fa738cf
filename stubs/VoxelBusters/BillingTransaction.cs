// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.BillingTransaction (not the plugin): the outcome of a purchase.
namespace VoxelBusters.NativePlugins
{
	public class BillingTransaction
	{
		public string ProductIdentifier { get; set; }
		public eBillingTransactionState TransactionState { get; set; }
		public string TransactionReceipt { get; set; }
	}
}
