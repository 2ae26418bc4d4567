/*
 * Applies the serialized sorting layer name to this object's Renderer once, in Start; a Renderer
 * must be present, and later changes to SortingLayerName are not reapplied.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortingLayerSetter : MonoBehaviour {

	[SerializeField]
	private string _sortingLayerName = "Default";

	public string SortingLayerName {
		set {
			this._sortingLayerName = value;
		}
		get {
			return this._sortingLayerName;
		}
	}

	// Called by Unity .
	void Start () {
		var r = this.GetComponent<Renderer>();
		r.sortingLayerName = this._sortingLayerName;
	}
}
