// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.Billing (not the plugin): records purchase attempts and answers them unpaid on the next frame, unless a test has called SetPaid.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public class Billing : MonoBehaviour
	{
		public delegate void BuyProductCompletion(BillingTransaction _transaction);

		public static event BuyProductCompletion DidFinishProductPurchaseEvent;

		bool paid;

		public readonly List<BillingProduct> PurchaseAttempts = new List<BillingProduct>();

		// Test-only: whether later purchases are paid for (the store otherwise answers unpaid).
		public void SetPaid(bool isPaid)
		{
			paid = isPaid;
		}

		public void BuyProduct(BillingProduct _product)
		{
			PurchaseAttempts.Add(_product);
			BillingTransaction transaction = new BillingTransaction { ProductIdentifier = _product.ProductIdentifier };
			if (paid)
			{
				transaction.TransactionState = eBillingTransactionState.PURCHASED;
				transaction.TransactionReceipt = "test-receipt-" + _product.ProductIdentifier;
			}
			else
			{
				transaction.TransactionState = eBillingTransactionState.FAILED;
			}
			StartCoroutine(Answer(transaction));
		}

		IEnumerator Answer(BillingTransaction transaction)
		{
			yield return null;
			if (DidFinishProductPurchaseEvent != null)
			{
				DidFinishProductPurchaseEvent(transaction);
			}
		}
	}
}
