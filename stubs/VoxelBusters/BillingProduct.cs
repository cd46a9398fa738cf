// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.BillingProduct (not the plugin): an in-app product's identity and price.
namespace VoxelBusters.NativePlugins
{
	public class BillingProduct
	{
		public string Name { get; set; }
		public string ProductIdentifier { get; set; }
		public bool IsConsumable { get; set; }
	}
}
