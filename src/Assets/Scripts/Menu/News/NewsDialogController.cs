/*
 * Displays a news item: OnLoad fills the title, the content and the publish date line. If the
 * image field is an http or https URL, it shows a placeholder and lets the next Update start the
 * LoadImage coroutine, which downloads the picture and resizes it. Otherwise the image is hidden
 * and the text moves to the top.
 */
using System.Collections;
using Common;
using UnityEngine;
using Data;
using Network;

namespace Menu
{
	public class NewsDialogParameter : DialogAnimatedParameter
	{
		public NewsData newsData;
		
		public NewsDialogParameter():
			base()
		{}
		
		public NewsDialogParameter(string title, string content):
			base(title, content)
		{}
	}
	
	public class NewsDialogController : DialogAnimatedController
	{
		private NewsDialogParameter _param;
	
		public Texture2D defaultTexture = null;
		public Texture2D noTexture = null;
		public UILabel DistributeLabel;
		public UITexture imageTexture;
		public UIScrollView scrollView;
		public int baseWidth = 540;
		
		protected bool willLoadImage;
		
		
		protected override void OnLoad()
		{
			_param = parameter as NewsDialogParameter;
			NewsData newsData = _param.newsData;
			
			_param.Title = newsData.Title;
			_param.Content = newsData.Content;
			
			_animatedParam = parameter as DialogAnimatedParameter;
			
			// Fills the labels itself instead of calling base.OnLoad, and jumps straight into the
			// Open state with a zero-length crossfade.
			_animator.CrossFade("Open", 0);

			if(this.titleLabel != null) {
				this.titleLabel.text = parameter.Title;
			}
			
			if(this.contentLabel != null) {
				this.contentLabel.text = parameter.Content;
			}
			
			if(this.closeButtonLabel != null) {
				this.closeButtonLabel.text = parameter.CloseButton;
			}
			
			DistributeLabel.text = string.Format(LocalizeManager.GetLocalizeString("SysMsg_NewsDialog_Rec"), newsData.GetPublishDate());
			
			// イメージテクスチャはTextureNonReadableで読み込むようにする
			// 設定を忘れないように他の人が触る場合は下記コメント付近の処理を見る
			
			if(newsData.Image != null && newsData.Image.StartsWith("http")) {
				this.imageTexture.gameObject.SetActive(true);
				SetTexture(defaultTexture);
				this.willLoadImage = true;
			} else {
				this.imageTexture.gameObject.SetActive(false);
				SetContentPosition(0);
				this.willLoadImage = false;
			}
			
			scrollView.ResetPosition();
		}
		
		private void Update()
		{
			if(this.willLoadImage) {
				_param = parameter as NewsDialogParameter;
				NewsData newsData = _param.newsData;

				// URLより画像読み込み
				StartCoroutine("LoadImage", newsData.Image);
				this.willLoadImage = false;
			}
		}
		
		protected void SetContentPosition(int paddingTop)
		{
			Vector3 cp = this.contentLabel.transform.localPosition;
			// The label is placed paddingTop + 10 below the origin; with no image that is y = -10.
			this.contentLabel.transform.localPosition = new Vector3(cp.x, -(paddingTop +10), cp.z);
		}
		
		protected void SetTexture(Texture2D texture)
		{
			imageTexture.mainTexture = texture;
			imageTexture.width = baseWidth;  // UITextureのwidthはInspectorで設定する 
			// Keeps the aspect ratio at the fixed width, e.g. a 1080x540 texture at width 540
			// becomes 270 high; the content offset below uses the texture's own pixel height, not
			// this scaled one.
			imageTexture.height = (int)((float)baseWidth / texture.width * texture.height);
			SetContentPosition(texture.height + (int)(-1.0f * this.imageTexture.transform.localPosition.y));
		}
		
		private IEnumerator LoadImage(string url)
		{
			WWW www = new WWW(url);
			yield return www;
			
			Texture2D texture = www.textureNonReadable;
			
			if(texture != null) {
				this.imageTexture.gameObject.SetActive(true);
				SetTexture(texture);
			} else {
				this.imageTexture.gameObject.SetActive(false);
				SetContentPosition(0);
			}
		}
	};
}
