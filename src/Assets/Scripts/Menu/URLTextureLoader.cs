using System.Collections;
using UnityEngine;

/// <summary>
/// _imageUrl の画像を WWW で読み込み、同じオブジェクトの UITexture に表示する.
/// URL が変わった時と forceUpdate が立った時に読み込む.
/// </summary>
[RequireComponent(typeof(UITexture))]
public class URLTextureLoader : MonoBehaviour
{
	public string _imageUrl = string.Empty;
	public bool forceUpdate = false;

	protected string loadedUrl = string.Empty;

	void Update()
	{
		if (string.IsNullOrEmpty(_imageUrl))
		{
			return;
		}
		if (forceUpdate || _imageUrl != loadedUrl)
		{
			forceUpdate = false;
			loadedUrl = _imageUrl;
			StartCoroutine(LoadImage(_imageUrl));
		}
	}

	protected IEnumerator LoadImage(string url)
	{
		WWW www = new WWW(url);
		yield return www;

		if (url != loadedUrl)
		{
			// 読み込み中に別の画像が指定された
			yield break;
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			Common.Debug.LogWarning("URLTextureLoader:" + url + " " + www.error);
			yield break;
		}
		GetComponent<UITexture>().mainTexture = www.textureNonReadable;
	}
}
