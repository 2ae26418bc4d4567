/*
 * A base store whose default methods do no store work. When given a callback, each one runs an
 * empty delegate asynchronously and reports success, as true or PurchaseState.Complete, from its
 * completion callback. The methods are virtual so a derived bridge can replace them.
 */
using System;
using UnityEngine;

/// <summary>
/// Store bridge.
/// </summary>
public class StoreBridge : MonoBehaviour
{
	/// <summary>
	/// 購入状態.
	/// </summary>
	public enum PurchaseState
	{
		Complete,       //処理完了.
		Error,          //処理エラー.
		AlreadyOwn,     //既に所持していた.
	}
	//初期化.
	public virtual void Setup(Action<bool> onComplete)
	{
		if (onComplete != null)
		{
			Action action = () =>
			{
				System.Threading.Thread.Sleep(0);
			};
			// BeginInvoke's completion callback runs on a thread-pool thread, so onComplete is not
			// called on Unity's main thread. A null callback skips everything.
			action.BeginInvoke(iar =>
					{
						onComplete(true);
					}, null);
		}
	}

	//購入処理(課金).
	public virtual void Purchase(string productId, Action<PurchaseState> onComplete)
	{
		if (onComplete != null)
		{
			Action action = () =>
			{
				System.Threading.Thread.Sleep(0);
			};
			action.BeginInvoke(iar =>
					{
						onComplete(PurchaseState.Complete);
					}, null);
		}
	}

	//在庫処理(過去の購入状態を取得).
	public virtual void Inventory(string productId, Action<bool> onComplete)
	{
		if (onComplete != null)
		{
			Action action = () =>
			{
				System.Threading.Thread.Sleep(0);
			};
			action.BeginInvoke(iar =>
					{
						onComplete(true);
					}, null);
		}
	}

	//消費処理(当バージョンでは消費アイテムは存在しない).
	public virtual void Consume(string productId, Action<bool> onComplete)
	{
		if (onComplete != null)
		{
			Action action = () =>
			{
				System.Threading.Thread.Sleep(0);
			};
			action.BeginInvoke(iar =>
					{
						onComplete(true);
					}, null);
		}
	}
	private static Action pa, pb, pc, pd;

}
