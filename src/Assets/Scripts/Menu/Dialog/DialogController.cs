/*
 * Runs the base dialog flow: Init stores the parameter, and OnLoad fills the optional labels and
 * fires the Open trigger. Close saves the result and fires the Close trigger. When the animation
 * reports End, PostClose passes the result to both callbacks and hides the dialog.
 */
using Common;
using UnityEngine;

namespace Menu
{
	public class DialogController : MonoBehaviour
	{
		public UILabel titleLabel;
		public UILabel contentLabel;
		public UILabel closeButtonLabel;

		public System.Action<string> OnClose;

		protected DialogParameter parameter;
		
		protected AnimationController<DialogAnimationHandler> animController;
		
		protected string resultStr = string.Empty;
		
		protected virtual void Awake()
		{
			// Created in Awake, so Init and Close rely on Awake having run first.
			animController = new AnimationController<DialogAnimationHandler>(gameObject, OnEvent);
		}

		public virtual void Init(DialogParameter param)
		{
			parameter = param;
			
			OnLoad();
		}
		
		protected virtual void OnLoad()
		{
			if(titleLabel != null) {
				titleLabel.text = parameter.Title;
			}
			
			if(contentLabel != null) {
				contentLabel.text = parameter.Content;
			}
			
			if(closeButtonLabel != null) {
				closeButtonLabel.text = parameter.CloseButton;
			}
			
			animController.OnTrigger((int)AnimationTrigger.Open);
		}
		
		public virtual void Close(string result = "")
		{
			resultStr = result;
			animController.OnTrigger((int)AnimationTrigger.Close);
		}
		
		public virtual void PostClose(string result = "")
		{
			if(OnClose != null) {
				OnClose(result);
			}
			
			if(parameter != null && parameter.OnClose != null) {
				parameter.OnClose(result);
			}
			
			gameObject.SetActive(false);
			// OnClose is cleared after use, while the parameter's own callback stays with the
			// parameter.
			OnClose = null;
		}
		
		protected void OnEvent(DialogAnimationHandler sender, string param)
		{
			if(param == "End") {
				PostClose(resultStr);
			}
		}
	}
}
