using UnityEngine;
using Common;
using Util;

namespace Demo
{
	/// <summary>
	/// Story element.
	/// StoryPlayerによって呼び出される、それぞれのスクリプトの基本となるクラス
	/// This is a basic class for another storyplayers.
	/// </summary>
	public class StoryElement : MonoBehaviour
	{
	
	    protected StoryPlayer _player;

	    /// <summary>
	    /// Gets the player.
	    /// </summary>
	    /// <returns>The player.</returns>
	    public StoryPlayer GetPlayer()
	    {
	        return _player;
	    }
	
	    /// <summary>
	    /// Sets the player.
	    /// </summary>
	    /// <param name='p'>
	    /// P.
	    /// </param>
	    public void SetPlayer(StoryPlayer p)
	    {
	        _player = p;
	    }
	
	    protected StoryStage _stage;

	    /// <summary>
	    /// スクリプトを装備しているステージを返す。
	    /// Gets the stage.
	    /// </summary>
	    /// <returns>The stage.</returns>
	    public StoryStage GetStage()
	    {
	        return _stage;
	    }
	
	    /// <summary>
	    /// Sets the stage.
	    /// </summary>
	    /// <param name='p'>
	    /// P.
	    /// </param>
	    public void SetStage(StoryStage p)
	    {
	        _stage = p;
	    }
	
	    protected enum State
	    {
	        InActive,
	        Active
	    }
	
	    protected State currentState;
	    protected AnimationDriver selfDriver;
	    
	    void Awake ()
	    {
	        selfDriver = this.GetComponent<AnimationDriver> ();
	        // Awake starts every element InActive through Init.
	        Init ();
	    }
	
	    /// <summary>
		/// 状態を初期化する。
		/// </summary>
	    public void Init ()
	    {
	        currentState = State.InActive;
	        OnInit ();
	    }
	
	    public virtual void OnInit(){}
	
	
	    /// <summary>
	    /// Next this instance.
	    /// 次のスクリプトへ行くときに呼び出される
	    /// </summary>
	    public void DelayNext (float delayTime)
	    {
	        // Invoke calls by name, so an override of Next runs after delayTime seconds.
	        Invoke ("Next", delayTime);
	    }
	
	    public virtual void Next()
		{
			// This guard makes Next advance the player once per activation. Repeated or late
			// delayed calls do nothing.
			if (currentState == State.InActive) {
				return;
			}
			// The state is cleared before p.Next, so a re-entrant call returns early.
			currentState = State.InActive;
			StoryPlayer p = GetPlayer ();
			if (p != null) {
				p.Next ();
			} else {
				Common.Debug.LogWarning ("Element doesn't have Player!");
			}
		}
		
		public virtual void ReceiveEvent(ScriptCommand cmd){
			currentState = State.Active;
			// By default an element activates and advances at once; an override must hold off to
			// wait.
			Next();
		}
		
		public virtual void ReceiveTap(){}
	}
}
