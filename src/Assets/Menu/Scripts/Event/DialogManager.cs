/*
 * Queues dialog requests and shows them one at a time: PushDialogQueue enqueues a DialogParameter,
 * Update dequeues one per frame only while no dialog is open, and ShowDialog activates the
 * matching DialogController, loading its prefab from Resources on first use. The dialogs
 * dictionary is seeded in Awake with a null entry for every DialogType and filled lazily, so each
 * type keeps one reused instance. isWaiting is the shared gate: ShowDialog sets it, and Close,
 * reached through the OnClose delegate that ShowDialog assigns, clears it and hides the current
 * dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Menu
{
    public class DialogParameter
    {
        public DialogType Type;

        public string Title = string.Empty;
        public string Content = string.Empty;

        /// <summary>
        /// Default close button label, kept unless the caller overrides it.
        /// </summary>
        public string CloseButton = "閉じる";

        public Action<string> OnClose;

        public DialogParameter()
        { }

        public DialogParameter( string title, string content )
        {
            Title = title;
            Content = content;
        }
    }


    public class DialogManager : MonoBehaviour
    {
        /// <summary>
        /// True while a dialog is on screen; Update leaves the queue alone until Close resets it.
        /// </summary>
        protected bool isWaiting = false;

        protected DialogController currentDialog;

        protected readonly string dialogDirectory = "Menu/Dialog/";

        protected Dictionary<DialogType, DialogController> dialogs = new Dictionary<DialogType, DialogController>();
        protected Queue<DialogParameter> dialogQueue = new Queue<DialogParameter>();

        // =======================================

        void Awake()
        {
            SetupDialog();
        }

        void Start()
        {
        }
        
        void Update ()
        {
            // At most one dialog is started per frame, and none while one is open, so queued
            // requests appear strictly in the order they were pushed.
            if( dialogQueue.Count == 0 || isWaiting )
            { return;   }

            Debug.Log( "Dialog:" + dialogQueue.Count + "," + isWaiting );

            DialogParameter param = dialogQueue.Dequeue();
            ShowDialog( param );
        }

        // =======================================

        public void PushDialogQueue( DialogParameter param )
        {
            dialogQueue.Enqueue(param);
        }

        /// <summary>
        /// ダイアログ生成、表示
        /// </summary>
        protected void ShowDialog( DialogParameter param )
        {
            // Dialog存在チェック
            if( dialogs.ContainsKey( param.Type ) == false )
            { return;   }

            // 存在するか
            DialogController target = dialogs[param.Type];
            // Entries start as null from SetupDialog, so the first request of a type loads the
            // prefab here; a failed load drops this request and leaves isWaiting false, so the
            // next queued one is shown on the following frame.
            if( target == null )
            {
                target = LoadDialog(param.Type);
                if( target == null )
                {
                    Common.Debug.LogError( "Dialog, " + param.Type.ToString() + " can't load." );
                    return;
                }
            }
            
            // Reassigned on every show, replacing any earlier handler; the result string is
            // ignored and only the manager's Close runs.
            target.OnClose = delegate (string result)
            {
                Debug.Log( "OnClose at DialogManager" );
                Close();
            };

            // 表示状態に
            target.gameObject.SetActive( true );
            // 初期化
            target.Init( param );

            // 現在のDialog参照
            currentDialog = target;
            
            isWaiting = true;

            Debug.Log( "IsWaiting:" + isWaiting );
       }                                                        

        /// <summary>
        /// Dialogを閉じる
        /// </summary>
        public void Close()
        {
            // Returns early on a second close, and also when no dialog has been shown and
            // currentDialog is still unset.
            if( isWaiting == false )
            { return;   }

            currentDialog.gameObject.SetActive(false);
            isWaiting = false;
        }

        protected void SetupDialog()
        {
            foreach( DialogType type in Enum.GetValues(typeof(DialogType)) )
            {
                // Every enum value gets a key so ShowDialog's ContainsKey check passes, and the
                // null value marks the type as not yet loaded.
                dialogs.Add( type, null );
            }
        }

        /// <summary>
        /// Dialog読み込み
        /// </summary>
        protected DialogController LoadDialog( DialogType type )
        {
            // contollerがnullだったら
            // Resourcesから読み込んで
            DialogController prefab = Resources.Load<DialogController>( dialogDirectory + type.ToString() );

            // The prefab is looked up at dialogDirectory plus the enum name, so a type named
            // Confirm needs a resource at "Menu/Dialog/Confirm"; when none is found, null is
            // returned and nothing is cached.
            if( prefab == null )
            {
                Common.Debug.LogWarning("Dialog:" + type.ToString() + " is not found." );
                return null;
            }
            GameObject clone = NGUITools.AddChild( gameObject, prefab.gameObject );
            // The clone is parented under this manager and starts hidden; ShowDialog activates it
            // when it is actually displayed.
            clone.gameObject.SetActive(false);

            DialogController controller = clone.GetComponent<DialogController>();
            Debug.Log( "Controller:" + controller );
            if( controller == null )
            { return null;  }

            if( dialogs.ContainsKey(type) )
            {
                // Caching the instance means later requests for this type reuse it instead of
                // loading again.
                dialogs[type] = controller;
            }
            else
            {
                dialogs.Add( type, controller );
            }
            return controller;
        }
    }
}
