/*
 * Downloads each asset bundle from the table manager's asset list that is not already cached, one
 * at a time from a queue, and reports overall progress to the loading screen and login listeners.
 * A bundle reaching progress 1 starts the next one, and an empty queue runs the completion
 * callback. Update acts as a watchdog: after 20 seconds with no change in progress it stops all
 * loads and shows a retry dialog. The dialog's button sets a flag that the next Update turns into
 * a restart of the current asset.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Network
{
	public class DownloadController : AutoloadSingleton<DownloadController>
	{
		/// <summary>
		/// Seconds without a change in reported progress before the current download counts as
		/// stalled.
		/// </summary>
		protected const float timeout = 20f;
		protected int assetCount = 0;
		/// <summary>
		/// Set by the retry dialog and consumed in Update, which restarts only the current asset,
		/// not the whole queue.
		/// </summary>
		protected bool downloadAgain = false;
		protected float timeSinceLastResponse = 0f;
		protected float lastProgress = 0f;
		protected bool isTimeout = false;
		protected Queue<string> downloadQueue = new Queue<string>();
		protected string currentDownloadAsset = string.Empty;
		private System.Action onCompleteCallback = null;
		private void Update()
		{
			timeSinceLastResponse += Time.deltaTime;

			// lastProgress below 1 keeps a finished download from timing out, and isTimeout keeps
			// the dialog from reopening every frame.
			if (timeSinceLastResponse > timeout
				&& string.IsNullOrEmpty(currentDownloadAsset) == false
				&& isTimeout == false
				&& lastProgress < 1f)
			{
				ShowDownloadError();
				isTimeout = true;
			}

			if (downloadAgain)
			{
				BeginCurrentDownload();
				downloadAgain = false;
			}
		}


		static public void BeginAssetDownload( System.Action callback = null )
		{
			Instance.onCompleteCallback = callback;
			Instance.BeginAssetDownloadSingle();
		}
		protected void BeginAssetDownloadSingle()
		{
			var assets = Table.TableManager.GetAssetList();

			// With no asset list, assetCount is 0 and the empty queue goes straight to completion.
			if (assets == null)
			{
				assetCount = 0;
				BeginNextDownload();
				return;
			}

			foreach (var asset in assets)
			{
                if ( AssetLoader.IsCached( asset.Name ) == false )
                {
					downloadQueue.Enqueue(asset.Name);
				}
			}

			// Only uncached assets are counted, so progress covers just what is actually
			// downloaded.
			assetCount = downloadQueue.Count;
			
			BeginNextDownload();
		}

		protected void BeginNextDownload()
		{
			Common.Debug.Log("BeginNextDownload: " + currentDownloadAsset);

			if (downloadQueue.Count > 0)
			{
				currentDownloadAsset = downloadQueue.Dequeue();

				BeginCurrentDownload();
			}
			else
			{
				OnCompleteAssetLoad();
			}
		}

		protected void BeginCurrentDownload()
		{
			downloadAgain = false;
			timeSinceLastResponse = 0f;
			isTimeout = false;
			
			Common.Debug.Log("BeginCurrentDownload: " + currentDownloadAsset);
			if (string.IsNullOrEmpty(currentDownloadAsset) == false)
			{

                Common.Debug.LogFormat("BeginDL:{0}", currentDownloadAsset);
                AssetLoader.DownloadAssetBundle( currentDownloadAsset, (string name, float progress, string error ) => 
				{
					if (string.IsNullOrEmpty(error) == false)
					{
						ShowDownloadError();
						return;
					}

					// The current asset is already dequeued, so it is counted here: with 4 assets
					// and 2 still queued, current is 2 and rate is 1/4 + progress/4, which is
					// 0.375 at half progress.
					var current = assetCount - downloadQueue.Count;
					var rate = (float)(current - 1) / (float)assetCount + progress / assetCount;
					var message = string.Format("Files: {0}/{1} ({2:F2}%)", current, assetCount, rate * 100f);
					LoadingController.SetDownloadProgress(message, rate);
					
					if (LoginController.OnProgressAction != null)
					{
						LoginController.OnProgressAction(LoginController.PhaseType.DownloadAsset, rate, message);
					}

					if (lastProgress != rate)
					{
						timeSinceLastResponse = 0f;
						lastProgress = rate;
					}

					if (progress >= 1f)
					{
						BeginNextDownload();
					}
				});
			}
		}

		protected void OnCompleteAssetLoad()
		{
			// Clearing the name keeps the watchdog from firing after everything is done.
			currentDownloadAsset = string.Empty;
			if (onCompleteCallback != null)
			{
				onCompleteCallback();
			}
		}

		protected void ShowDownloadError()
		{
            AssetLoader.StopAll();
			LoadingController.ShowDialog("Download faild.", Common.LocalizeManager.GetLocalizeString("SysMsg_DownloadController_Faild"), "Retry", delegate
			{
				downloadAgain = true;
			});
		}
	}
}
