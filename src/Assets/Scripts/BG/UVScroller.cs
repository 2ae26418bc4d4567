using UnityEngine;
 
namespace BG {
	/// <summary>
	/// UVScrollerクラス : MonoBehaviour
	/// UVスクロールを行う
	/// </summary>
	public class UVScroller : MonoBehaviour {

		/// <summary>
		/// スクロールスピード
		/// </summary>
		public Vector2 speed;

		/// <summary>
		/// スクロールさせるMaterial
		/// </summary>				
		public Material material;

		/// <summary>
		/// uvスクロール量
		/// </summary>	
		protected Vector2 uvOffset_ = new Vector2(0F, 0F);

		/// <summary>
		/// オブジェクトが表示されるたびに0.0f~1.0fの範囲でUV座標を動かす
		/// </summary>
		void Update()
		{
			if(material != null){
				uvOffset_ += speed * Time.deltaTime;
		
				// 範囲を制限する
				if(uvOffset_.x < 0.0f) { uvOffset_.x += 1.0f; }
				// Each axis gets one correction per frame. The offset stays within [0,1] as long
				// as speed * deltaTime stays below 1.
				if(uvOffset_.x > 1.0f) { uvOffset_.x -= 1.0f; }
				if(uvOffset_.y < 0.0f) { uvOffset_.y += 1.0f; }
				if(uvOffset_.y > 1.0f) { uvOffset_.y -= 1.0f; }
										
				// Materialにuv座標を設定する
				material.SetTextureOffset("_MainTex", uvOffset_);
			}
		}
	}
}
