/*
 * Spawns and tracks battle effects: world effects go under this object and UI effects under an
 * NGUI panel. Each spawn is recorded in effectInstances and handed to any AutoReleaseEffect on it,
 * and RemoveEffect is the path that destroys a tracked instance. World prefabs are cached by name,
 * while UI prefabs are loaded on each call. Damage popups that share a key are kept in
 * damageEffectStack so that older ones rise as new ones arrive.
 */
using UnityEngine;
using System.Collections.Generic;

using System.IO;

namespace Battle{
///戦闘中のエフェクトを受け持つ
public class EffectManager : MonoBehaviour {
	/// <summary>
	/// Local-space rise applied to every older popup of the same key when another one arrives.
	/// </summary>
	protected const float damageEffectOffset = 30.0f;
	public UIPanel uiEffectRoot;

	//自分が持っているエフェクト
	protected List<GameObject> effectInstances = new List<GameObject>();

	protected Dictionary<string,GameObject> resourceCache = new Dictionary<string,GameObject>();

	/// <summary>
	/// Joined with each effect name, so "Hit" loads "Effect/Hit.prefab".
	/// </summary>
	private static string EffectAssetRoot = "Effect/" ;

	/// <summary>
	/// Popups per caller-chosen key, oldest first; RemoveEffect drops their entries.
	/// </summary>
	private Dictionary< int , List<GameObject> > damageEffectStack = new Dictionary<int, List<GameObject>>();

	//エフェクト追加
	public GameObject AddEffect(string name) {
		return AddEffect (name, Vector3.zero, Quaternion.identity);
	}
	public GameObject AddEffect(string name, Vector3 pos) {
		return AddEffect (name, pos, Quaternion.identity );
	}
	public GameObject AddEffect(string name, Quaternion rot) {
		return AddEffect (name, Vector3.zero, rot );
	}
	public GameObject AddEffect(string name, Vector3 pos, Quaternion rot ) {
		return AddEffect (name, pos, rot , new Vector3(1.0f,1.0f,1.0f));
	}
	public GameObject AddEffect(string name, Vector3 pos, Quaternion rot , Vector3 scale ) {
		// The value -1 lies outside 0 to 5, so the shorter overloads leave sorting layers as
		// authored.
		return AddEffect (name, pos, rot, scale, -1 );
	}
	
	public GameObject AddEffect(string name, Vector3 pos, Quaternion rot , Vector3 scale , int sslIds ) {
		GameObject prefab = GetResource (name);
		if(prefab != null )
		{
			GameObject instance = (GameObject)Instantiate(prefab, pos, rot);
			instance.transform.localScale = scale;
			if (instance != null) {
				effectInstances.Add (instance);
				
				AutoReleaseEffect autoReleaseEffect = instance.GetComponent<AutoReleaseEffect> ();
				if (autoReleaseEffect != null) {
					autoReleaseEffect.SetEffectManager (this);
				}
				
				// Assigning parent keeps the world position and rotation given to Instantiate.
				instance.transform.parent = gameObject.transform;
				
				// Ids 0 to 5 map to the layers "Effect0" to "Effect5"; any other value skips the
				// change.
				if( sslIds >= 0 && sslIds <= 5 )
				{
					string layerName = "Effect" + sslIds.ToString ();
					SetSortingLayerToAll( instance, layerName );
				}
				
				return instance;
			}
		}
		
		return null;
	}
	
	protected GameObject GetResource( string name ){
		string resourceKey = name;
		// A name that failed to load is not cached, so it is tried again on every call.
		if(resourceCache.ContainsKey(resourceKey))
		{
			return resourceCache[resourceKey];
		}
		string resource = Path.Combine(EffectAssetRoot, name);
		GameObject prefab = AssetLoader.Load<GameObject>( resource + ".prefab" );

		if(prefab != null)
		{
			resourceCache[resourceKey] = prefab;
			return prefab;
		}
		return null;
	}
	
	/// <summary>
	/// Walks the object and all its descendants and renames only layers whose current name starts
	/// with "Effect", so renderers on other layers keep their order.
	/// </summary>
	protected void SetSortingLayerToAll( GameObject obj, string layerName )
	{
		if( obj != null )
		{
			SortingLayeredMesh[] layerMeshes = obj.GetComponents<SortingLayeredMesh>();
			foreach( SortingLayeredMesh mesh in layerMeshes )
			{
				if( mesh.sortingLayerName.StartsWith( "Effect" ) )
				{
					mesh.sortingLayerName = layerName;
				}
			}
			
			SortingLayerSetter[] layerSetters = obj.GetComponents<SortingLayerSetter>();
			foreach( SortingLayerSetter setter in layerSetters )
			{
				if( setter.SortingLayerName.StartsWith( "Effect" ) )
				{
					setter.SortingLayerName = layerName;
				}
			}
			
			Renderer[] renderers = obj.GetComponents<Renderer>();
			foreach( Renderer renderer in renderers )
			{
				if( renderer.sortingLayerName.StartsWith( "Effect" ) )
				{
					renderer.sortingLayerName = layerName;
				}
			}
		}
		
		for( int i = 0; i < obj.transform.childCount; i++ )
		{
			Transform t = obj.transform.GetChild(i);
			SetSortingLayerToAll( t.gameObject, layerName );
		}
	}


	/// <summary>
	/// Stacks are purged either way, but the method returns false and destroys nothing when the
	/// instance was not spawned through this manager.
	/// </summary>
	public bool RemoveEffect( GameObject instance ){
		//新方式
		foreach( int key in damageEffectStack.Keys ){
			if( damageEffectStack[key].Contains(instance) ){
				damageEffectStack[key].Remove( instance );
			}
		}

		if(effectInstances.Contains(instance)){
			effectInstances.Remove(instance);
			Destroy(instance);
			return true;
		}
		return false;
	}

	public GameObject AddDamageUIEffect( GameObject effect , Vector3 pos ,int key){
		if(damageEffectStack.ContainsKey(key)){
			foreach( GameObject ins in damageEffectStack[key]){
				// With two popups already under a key, after this call the oldest sits 60 units up
				// and the next 30 units up, and the new one sits at pos.
				ins.transform.localPosition += Vector3.up * damageEffectOffset;
			}
		}

		GameObject obj = AddUIEffect( effect , pos );

		if( damageEffectStack.ContainsKey(key) == false ){
			damageEffectStack[key] = new List<GameObject>();
		}
		damageEffectStack[key].Add(obj);
		return obj;
	}

	// ノンヒットUI（主にダメージエフェクト）を作成する関数
	public GameObject AddUIEffect(string name, Vector3 pos) {
		return AddUIEffect (name, pos, Quaternion.identity);
	}
	public GameObject AddUIEffect(string name, Vector3 pos, Quaternion rot ) {
		if (uiEffectRoot == null) {
			return null;
		}

		string resource = Path.Combine(EffectAssetRoot, name);
		// Unlike GetResource, this load is not cached.
		GameObject effect = AssetLoader.Load<GameObject> (resource + ".prefab");
		return AddUIEffect(effect, pos, rot);
	}
	public GameObject AddUIEffect(GameObject effect, Vector3 pos) {
		return AddUIEffect (effect, pos, Quaternion.identity );
	}
	public GameObject AddUIEffect(GameObject effect, Vector3 pos, Quaternion rot ) {
		if (uiEffectRoot == null) {
			return null;
		}
		
		if (effect != null) {
			GameObject instance = NGUITools.AddChild(uiEffectRoot.gameObject , effect);
			if (instance != null) {
				effectInstances.Add (instance);
				
				AutoReleaseEffect autoReleaseEffect = instance.GetComponent<AutoReleaseEffect> ();
				if (autoReleaseEffect != null) {
					autoReleaseEffect.SetEffectManager (this);
				}
				
				// The position is local to uiEffectRoot, set after NGUITools.AddChild has attached
				// the instance.
				instance.transform.localPosition = pos;
				
				return instance;
			}
		}
		return null;
	}
}
}
