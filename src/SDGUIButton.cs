/*
 * Makes the UIButtonMessage on the same object call Activate here on the chosen trigger. Activate
 * forwards the selected action and its parameter to ViewController unless the button is disabled.
 */
using UnityEngine;
	
//	Class that defines a SDGUI Button. It should be placed in the root of the button (UIButton)
[RequireComponent (typeof (UIButton))]
[RequireComponent (typeof (UIButtonMessage))]
public class SDGUIButton : MonoBehaviour {
	
	//	Indicate which trigger will activate the button
	public UIButtonMessage.Trigger activateOn;
	//	Flag that indicates if the button is disabled
	protected bool _isDisabled=false;
	//	Selected Action, one of the ViewController.SDGUIAction values
	public ViewController.SDGUIAction selectedAction;
	//	Parameter passed along with the selected action
	public string actionParameter;
	
	//	Property that allows to set/ get Disabled the button
	public bool isDisabled {
		get {
			return _isDisabled;
		} set {
			SetDisabled(value);	
		}
	}
	
	void Awake () {
		var thisUIButtonMessage=transform.GetComponent<UIButtonMessage>();
		//setup UIButtonMessage
		thisUIButtonMessage.target=gameObject;
		thisUIButtonMessage.functionName="Activate";
		// activateOn is copied only once, in Awake, so later changes to it do not change the
		// trigger.
		thisUIButtonMessage.trigger=activateOn;
	}
	
	//	Called if the UIButtonMessage hits the according trigger
	private void Activate () {
		if (!isDisabled) {
			ViewController.Instance.ActivateAction(selectedAction, actionParameter);
		}
	}
	
	//	Disables the button
	protected void SetDisabled (bool newDisable) {
		_isDisabled=newDisable;
		// Turning off the collider stops the button from receiving input. This requires a collider
		// on the same object.
		transform.collider.enabled=!newDisable;
	}
}
