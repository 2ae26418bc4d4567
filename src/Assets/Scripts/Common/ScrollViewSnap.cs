/*
 * Turns a scroll view into a paged carousel. A coroutine moves to the next of contentCount pages
 * every switchDuration seconds, and a finished drag snaps to a page. Page targets are steps of
 * snapLength from snapOffset, and both kinds of move go through SpringPanel on the panel. Ending a
 * drag restarts the timer through PauseSwitch(false).
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIScrollView))]
public class ScrollViewSnap : MonoBehaviour {
    public UIScrollView scrollView;
    protected UIPanel mPanel2;
    public int contentCount = 2;
    public float snapLength = -669f;
    public float snapOffset = 4f;
    public float switchDuration = 5f;
    public float threshold = 100f;
    protected Vector3 dragBeginPos;
    protected bool scrollPaused;

    private void Start() {
        if(mPanel2 == null)
        {
            mPanel2 = GetComponent<UIPanel>();
        }
        scrollView.onDragStarted += OnDragStarted;
        scrollView.onDragFinished += OnDragFinished;
        if(!scrollPaused)
        {
            StartCoroutine(SwitchPanel());
        }
    }

    protected void OnDragStarted()
    {
        dragBeginPos = transform.localPosition;
    }

    protected void OnDragFinished()
    {
        // Nearest page from x, truncated: with offset 4 and length -669, x = -700 gives (-700 - 4
        // - 334.5) / -669 ≈ 1.55, so page 1.
        int index = (int)((transform.localPosition.x - snapOffset + snapLength / 2f) / snapLength);
        float dragDistance = dragBeginPos.x - transform.localPosition.x;
        // A drag longer than threshold overrides this choice: moving the content left picks page
        // 1, and moving it right picks page 0.
        if(dragDistance > threshold)
        {
            index = 1;
        }
        if(dragDistance < -threshold)
        {
            index = 0;
        }
        Vector3 pos = new Vector3(index + snapOffset + snapLength * index, 0f, 0f);
        SpringPanel.Begin(mPanel2.gameObject, pos, 13f).strength = 8f;
        PauseSwitch(false);
    }

    public void PauseSwitch(bool pause)
    {
        scrollPaused = pause;
        // Stopping all coroutines first keeps only one switch timer running.
        StopAllCoroutines();
        if(!pause)
        {
            StartCoroutine(SwitchPanel());
        }
    }

    protected IEnumerator SwitchPanel()
    {
        yield return new WaitForSeconds(switchDuration);
        int index = (int)((transform.localPosition.x - snapOffset + snapLength / 2f) / snapLength);
        ++index;
        // Past the last page the index wraps back to 0, so the carousel loops.
        index %= contentCount;
        Vector3 pos = new Vector3(index + snapOffset + snapLength * index, 0f, 0f);
        SpringPanel.Begin(mPanel2.gameObject, pos, 13f).strength = 8f;
        StartCoroutine(SwitchPanel());
    }
}
