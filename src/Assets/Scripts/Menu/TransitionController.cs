/*
 * Runs a timed screen transition. StartTransition picks one transition object by type, reads its
 * material value into target and starts the clock. Update then advances progress each frame until
 * the requested time has passed, and raises OnTransitionEnd once.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class TransitionController : MonoBehaviour
{
  protected float elapsed;
  protected float totalTime;
  protected float progress;
  protected Vector4 target;
  protected bool working;
  private TransitionController.OnTransitionMiddleDelegate onTransitionMiddle;
  private TransitionController.OnTransitionEndDelegate onTransitionEnd;
  public GameObject[] transitionObject;

  public event TransitionController.OnTransitionMiddleDelegate OnTransitionMiddle
  {
    // The add and remove accessors lock on the instance, so subscribers added from different
    // threads are not lost when the delegate is combined.
    [MethodImpl(MethodImplOptions.Synchronized)]
    add
    {
      this.onTransitionMiddle = System.Delegate.Combine(this.onTransitionMiddle, value) as TransitionController.OnTransitionMiddleDelegate;
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    remove
    {
      this.onTransitionMiddle = System.Delegate.Remove(this.onTransitionMiddle, value) as TransitionController.OnTransitionMiddleDelegate;
    }
  }

  public event TransitionController.OnTransitionEndDelegate OnTransitionEnd
  {
    [MethodImpl(MethodImplOptions.Synchronized)]
    add
    {
      this.onTransitionEnd = System.Delegate.Combine(this.onTransitionEnd, value) as TransitionController.OnTransitionEndDelegate;
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    remove
    {
      this.onTransitionEnd = System.Delegate.Remove(this.onTransitionEnd, value) as TransitionController.OnTransitionEndDelegate;
    }
  }

  private void Awake()
  {
  }

  private void Init()
  {
  }

  public void StartTransition(float time, TransitionController.TransitionType type = TransitionController.TransitionType.BlackCircle, bool startMiddle = false)
  {
    // Needs at least three transition objects and one at the type's index, so None (3) needs a
    // fourth. Otherwise only a warning is logged and nothing starts.
    if (this.transitionObject.Length < 3 || this.transitionObject.Length <= (int) type)
    {
      Common.Debug.LogWarning("TransitionObjects are shootage.");
    }
    else
    {
      this.target = this.transitionObject[(int) type].GetComponent<NGUIMaterialBinder>().Value1;
      this.elapsed = 0.0f;
      // totalTime holds half the requested time, so progress runs from 0 to about 2 over the whole
      // transition.
      this.totalTime = time / 2f;
      this.working = true;
    }
  }

  protected void CloseTransition()
  {
  }

  protected void OpenTransition()
  {
  }

  private void Update()
  {
    if (!this.working)
      return;
    this.elapsed += Time.deltaTime;
    this.progress = this.elapsed / this.totalTime;
    // Ends once elapsed reaches twice totalTime, which is the requested time. With time 1.0,
    // totalTime is 0.5 and the end event fires on the first frame at or after 1 s.
    if (this.elapsed < this.totalTime * 2f)
      return;
    this.working = false;
    if (this.onTransitionEnd != null)
      this.onTransitionEnd(this);
  }

  public delegate void OnTransitionMiddleDelegate(TransitionController sender);

  public delegate void OnTransitionEndDelegate(TransitionController sender);

  public enum TransitionType
  {
    BlackPinyo,
    BlackCircle,
    WhiteCircle,
    None,
  }
}
