/*
 * Drives a dialog through Animator states: loading jumps straight to "Open", and closing first
 * plays "Close", only calling the base Close when EndAnimation runs, carrying the result string
 * stored by CloseAnimation. DialogAnimatedParameter adds a sound name that PlayAppearSound plays
 * through the sound manager.
 */
using UnityEngine;

namespace Menu
{
    public class DialogAnimatedParameter : DialogParameter
    {
        public string AppearSound = string.Empty;

        public DialogAnimatedParameter()
        { }
        public DialogAnimatedParameter(string title, string content)
            : base(title, content)
        { }
    }


    [RequireComponent(typeof(Animator))]
    public class DialogAnimatedController : DialogController
    {
        protected DialogAnimatedParameter _animatedParam;

        protected Animator _animator;

        protected string _result = string.Empty;

        protected override void Awake()
        {
            base.Awake();

            _animator = GetComponent<Animator>();
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            // The as-cast leaves _animatedParam null when the dialog was given a plain
            // DialogParameter, so AppearSound is only reachable for the animated subtype.
            _animatedParam = parameter as DialogAnimatedParameter;
            // A zero fade time switches to the Open state at once instead of blending.
            _animator.CrossFade("Open", 0.0f);
        }

        public void Next( string timeline )
        {
            _animator.CrossFade(timeline, 0.0f);
        }

        public void PlaySound( string soundName )
        {
            Sound.SoundManager.PlaySE(soundName);
        }

        public void SetAnimLength( string inStr )
        {
        }

        public void PlayAppearSound()
        {
            PlaySound( _animatedParam.AppearSound );
        }

        public void CloseAnimation( string r = "" )
        {
            // Stored so EndAnimation, which closes with no argument, can still report this result
            // once the Close state has played.
            _result = r;
            _animator.CrossFade("Close", 0.0f);
        }

        public void EndAnimation()
        {
            Close();
        }

        override public void Close( string r = "" )
        {
            // An empty argument keeps the stored result: CloseAnimation("yes") followed by
            // EndAnimation ends in base.Close("yes").
            if( r != string.Empty )
            {
                _result = r;
            }
            base.Close( _result );
        }
    }
}
