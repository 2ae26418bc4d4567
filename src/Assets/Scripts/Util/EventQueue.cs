/*
 * Runs queued actions one at a time, with each action deciding when to continue. Start calls Next,
 * and Next dequeues one event and invokes its action with the queue. The action must call Next
 * itself, either at once or later from a callback, for the following event to run. When Next finds
 * the queue empty it calls End, which clears isRunning, sets isEnd and fires OnEnd.
 */
using System;
using System.Collections.Generic;

namespace Util
{
    public class EventQueue
    {
        public class Event
        {
            public Action<EventQueue> EventAction;
        }

        protected Queue<Event> queue;

        public Action OnEnd;

        public bool isRunning;
        /// <summary>
        /// This is set by End and never cleared here.
        /// </summary>
        public bool isEnd;

        public EventQueue()
        {
            queue = new Queue<Event>();
        }

        public void PushEvent(Action<EventQueue> action)
        {
            var evt = new Event();
            evt.EventAction = action;
            PushEvent(evt);
        }

        public void PushEvent(Event evt)
        {
            queue.Enqueue(evt);
        }

        public void Start()
        {
            isRunning = true;
            Next();
        }

        public void Next()
        {
            if (queue.Count == 0)
            {
                End();
                return;
            }

            var evt = queue.Dequeue();
            if (evt != null)
            {
                if (evt.EventAction != null)
                {
                    evt.EventAction(this);
                }
                else
                {
                    // An event with no action is skipped by moving straight on to the next one.
                    Next();
                }
            }
        }

        protected void End()
        {
            isRunning = false;
            isEnd = true;

            if (OnEnd != null)
            {
                OnEnd();
            }
        }
    }
}
