using UnityEngine;

/// <summary>
/// メッシュ(Renderer)のソーティングレイヤーを名前で指定する.
/// </summary>
public class SortingLayeredMesh : MonoBehaviour
{
	public string sortingLayerName = "Default";

	void Start()
	{
		Apply();
	}

	/// <summary>
	/// ソーティングレイヤーを変えて、すぐ Renderer に反映する.
	/// </summary>
	public void SetSortingLayerName(string name)
	{
		sortingLayerName = name;
		Apply();
	}

	protected void Apply()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.sortingLayerName = sortingLayerName;
		}
	}
}
