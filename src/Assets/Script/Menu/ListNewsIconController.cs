/*
 * One news row: Reload pushes the title, the shortened content and the publish date into
 * AnimationDriver parameters, and EmitClick raises OnClick.
 */
using UnityEngine;
using Util;

public class ListNewsIconController : MonoBehaviour {

	protected AnimationDriver driver;
	
	public Data.NewsData NewsInfo;
	
	public System.Action<ListNewsIconController> OnClick;
	
	void Awake() {
		driver = GetComponent<AnimationDriver>();
	}
	
	public void EmitClick() {
		if(OnClick != null) {
			OnClick(this);
		}
	}
	
	public void Reload() {
		if(NewsInfo == null)
			return;
		
		driver.SetParameter("Title", NewsInfo.Title);
		// Content longer than 10 characters is cut to its first 10 plus "..."; null Content
		// throws.
		driver.SetParameter("Desc", NewsInfo.Content.Length <= 10 ? NewsInfo.Content : NewsInfo.Content.Substring(0, 10) + "...");
		driver.SetParameter("PublishDate", "配信：" + NewsInfo.GetPublishDate());

	}
	
}
