/*
 * Plays effect prefabs loaded from Resources under Titles/Prefabs/, keeping one cached instance
 * per prefab, either at once or after a delay counted down in Update. InstantiateEffect sets each
 * new instance up: it moves it to the Titles layer, parents it, deactivates it and wires its
 * completion handler. AddEffectM reactivates the cached instance and restarts it from frame 0. On
 * completion the effect is hidden and untracked, OnComplete is raised, and the delegate given to
 * AttachEvent is removed.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System;

public class TitleEffectManager : AutoloadSingleton<TitleEffectManager> {

	private static string EffectAssetRoot = "Titles/Prefabs/";
	/// <summary>
	/// Static, so it outlives any single manager; entries are stored under the prefab's own name
	/// and looked up by the name passed in.
	/// </summary>
	private static Dictionary<string,GameObject> instanceCache = new Dictionary<string, GameObject>(); 

	public delegate void OnAnimationCompleteDelegate(TitleEffectManager sender);
	protected TitleEffectManager.OnAnimationCompleteDelegate activeResultDelegate = null;

	public event TitleEffectManager.OnAnimationCompleteDelegate OnComplete;

	/// <summary>
	/// Only one delegate attached this way is kept at a time; handlers added straight to OnComplete
	/// are not removed by DetachEvent.
	/// </summary>
	public void AttachEvent( OnAnimationCompleteDelegate e ) {
		DetachEvent(); 
		OnComplete += e;
		activeResultDelegate = e;
	}


	public void DetachEvent() {
		if( activeResultDelegate != null ) {
			OnComplete -= activeResultDelegate;
			activeResultDelegate = null;
		}
	}




	public static void PreloadEffect(string name)
	{
		TitleEffectManager.Instance.GetEffectInstanc(name);
	}


	/// <summary>
	/// The callback runs after the instance is ready, or after the load fails, and receives
	/// nothing.
	/// </summary>
	public static void PreloadEffectAsync(string name, System.Action callback)
	{
		TitleEffectManager.Instance.StartCoroutine(
			TitleEffectManager.Instance.GetEffectInstancAsync(name,
				new System.Action<GameObject>((GameObject obj)=>{
					if(callback != null)
						callback();
				})
			) 
		);
	}


	public static void AddEffect(string name)
	{
		TitleEffectManager.Instance.AddEffectM(name);
	}

	public static void AddEffect(string name , float delay)
	{
		TitleEffectManager.Instance.AddDelayEffect( name , delay);
	}

	protected class DelayEffect
	{
		public string name = string.Empty;
		public float  delay = 0.0f;
	}

	protected List<DelayEffect> delayEffects = new List<DelayEffect>();
	protected List<GameObject> currentEffects = new List<GameObject>();
	
	void Update()
	{
		if(delayEffects.Count > 0)
		{
			// Finished entries are collected first, because the list cannot be changed while it is
			// being enumerated.
			List<DelayEffect> removeCandidate = new List<DelayEffect>();

			foreach(var item in delayEffects)
			{
				item.delay -= Time.deltaTime;
				if(item.delay <= 0.0f)
				{
					this.AddEffectM(item.name);

					removeCandidate.Add(item);
				}

			}

			foreach(var p in removeCandidate)
			{
				delayEffects.Remove(p);
			}
		}
	}
	
	protected void AddDelayEffect(string name, float delay)
	{
		// A delay of zero or less plays the effect immediately.
		if(delay <= 0.0f)
		{
			TitleEffectManager.Instance.AddEffectM(name);
		}else{
			var effect = new DelayEffect();
			effect.name = name;
			effect.delay = delay;
			delayEffects.Add(effect);
		}
	}

	protected void AddEffectM(string name)
	{
		// Playing the same name again restarts the one cached instance instead of making a second
		// one.
		var newEffect = GetEffectInstanc( name );

		if(newEffect != null)
		{
			
			newEffect.SetActive(true);
			AfterEffectAnimation animation = newEffect.GetComponent<AfterEffectAnimation>();

			// Effects without an AfterEffectAnimation are activated but never tracked, so Reset
			// does not hide them.
			if(animation != null)
			{
				animation.currentFrame = 0; 
				animation.Play();
				currentEffects.Add (newEffect);
			}
		}
	}

	

	protected GameObject GetEffectInstanc(string name)
	{
		if( instanceCache.ContainsKey(name) )
		{
			return instanceCache[name];
		}
		
		string assetPath = Path.Combine(EffectAssetRoot,name);
		GameObject resource = Resources.Load<GameObject>(assetPath) ;
		
		if (resource != null){
			return InstantiateEffect( resource );
		}
		
		// Null when no prefab exists at that path.
		return null;
	}

	protected System.Collections.IEnumerator GetEffectInstancAsync(string name , System.Action<GameObject> callback)
	{
		GameObject instance = null;

		if(instanceCache.ContainsKey(name))
		{
			// Waits a frame even on a cache hit, so the callback never runs before the first
			// yield.
			yield return null;
			instance = instanceCache[name];
		}else{
		
		
			string assetPath = Path.Combine(EffectAssetRoot,name);
			ResourceRequest req = Resources.LoadAsync<GameObject>(assetPath);

			while(!req.isDone)
			{
				yield return null;
			}

			if(req.asset != null)
			{
				instance = InstantiateEffect(req.asset as GameObject);
			}
		}

	
		if(callback != null)
			callback(instance);
		
		yield break;
	}





	protected GameObject InstantiateEffect(GameObject resource)
	{
		GameObject ins = null;
		
		// Exceptions from Instantiate are swallowed, so a failed instantiate returns null.
		try{
			ins = GameObject.Instantiate(resource) as GameObject;
		}catch{}
		
		if (ins != null)
		{
			AfterEffectAnimation animation = ins.GetComponent<AfterEffectAnimation>();
			
			// Only instances with an AfterEffectAnimation are set up and cached; any other
			// instance is returned active and unparented.
			if(animation != null)
			{
				animation.OnAnimationDataChange();

				SetLayerToAllChildren(ins,LayerMask.NameToLayer("Titles"));

				ins.transform.parent	= this.gameObject.transform;
				ins.SetActive(false);

				animation.OnAnimationComplete = ()=>{

					this.RemoveEffect(ins);
					this.currentEffects.Remove(ins);

					if(this.OnComplete != null) {
						this.OnComplete(this);
					}

					// Explictly remove attached delegate
					this.DetachEvent();
				};
				
				instanceCache[resource.name] = ins;
			}
		}
		
		return ins;
	}
	
	protected void SetLayerToAllChildren(GameObject obj, int layer)
	{
		obj.layer = layer;
		
		for(int i = 0 ; i < obj.transform.childCount ; i++)
		{
			Transform tran = obj.transform.GetChild(i);
			this.SetLayerToAllChildren(tran.gameObject , layer);
		}
	}
	
	
	public static void Reset()
	{
		TitleEffectManager.Instance.ResetEffects();
	}
	
	/// <summary>
	/// Stops and hides every tracked effect but keeps the cached instances for reuse.
	/// </summary>
	protected void ResetEffects()
	{
		foreach(var ins in currentEffects)
		{
			this.RemoveEffect (ins);
		}
		
		currentEffects.Clear();
	}
	
	protected void RemoveEffect( GameObject ins )
	{
		AfterEffectAnimation animation = ins.GetComponent<AfterEffectAnimation>();
		
		if(animation)
		{
			animation.Stop ();
		}
		
		
		ins.SetActive(false);
	}
	
}
