/*
 * Composes and sends product screenshot shares to Twitter, Facebook and e-mail. Message templates
 * hold {key} placeholders filled from product data when the composer opens. Each network has a
 * shareTo flag set by the toggle buttons and a LoggedIn flag set by login callbacks; Share posts
 * only where both are true, and the login and logout callbacks keep the UI toggles and loaders in
 * step with them. Posting results arrive through FacebookMessagePosted and TwitterMessagePosted.
 */
using UnityEngine;
using AssemblyCSharp;

public class SharingController : MonoBehaviour
{
	private static SharingController instance;
	public static SharingController Instance { get { return instance; } }

	/// <summary>
	/// Temporary cache path joined directly to the screenshot file name with no separator added;
	/// Email attaches this file.
	/// </summary>
	public string pathToImage;
	
	//message data
	public string sharingURL;
	private bool shareToTwitter;
	private bool shareToFacebook;
	private bool facebookPosted = false;
	private bool twitterPosted = false;
	
	private string twitterError;
	private string facebookError;
	
	private bool facebookLoggedIn = false;
	private bool twitterLoggedIn = false;
	
	public string facebookMessage = string.Empty;
	public string twitterMessage = string.Empty;
	
	public string emailMessage = string.Empty;
	public string emailTitle = string.Empty;
	public string emailAddress = string.Empty;
	
	void Awake()
	{
		if (Instance != null)
		{
			Debug.Log("SharingController found, destroying duplicate.");
			Destroy(this);
			return;
		}
		
		twitterError = string.Empty;
		facebookError = string.Empty;
		
		facebookPosted = false;
		twitterPosted = false;
		
		pathToImage = Application.temporaryCachePath + AssetController.Instance.screenshotFileName;
		instance = this;
	}
	
	public void OpenShareComposer()
	{
		// The templates are read again from the config, then each field is overwritten with its filled text.
		FetchProductSpecificInfo();
		ViewController.Instance.contentCtrl.SetInitialComposerText(twitterMessage);
		ViewController.Instance.ToggleShareComposer(true);
	}

	void FetchProductSpecificInfo()
	{	
		AssetController.Instance.GetSharingMessages();
		twitterMessage = ParseProductInfo(twitterMessage);
		facebookMessage = ParseProductInfo(facebookMessage);
		emailMessage = ParseProductInfo(emailMessage);
		emailTitle = ParseProductInfo(emailTitle);
		sharingURL = ParseProductInfo(sharingURL);
	}
	
	/// <summary>
	/// Splitting on braces puts placeholder keys at odd indices: "Buy {name} now" gives "Buy ",
	/// "name", " now", and index 1 is replaced through GetFromProductData by ref before the parts
	/// are joined. Unmatched braces still alternate by position, and an empty string yields one
	/// empty part.
	/// </summary>
	string ParseProductInfo(string origString)
	{
		char[] delimeters = {'{', '}'}; 
		string[] words = origString.Split(delimeters);
		for(int i = 0; i < words.Length; i++)
		{
			if (i%2 == 1)
			{
				AssetController.Instance.GetFromProductData(words[i], ref words[i]);
			}
		}
		return string.Join(string.Empty, words);
		
	}

	public void CloseShareComposer()
	{
		ViewController.Instance.ToggleShareComposer(false);
		if (ViewController.Instance.keyboard != null)
		{
			ViewController.Instance.keyboard.active = false;
			ViewController.Instance.keyboard = null;
		}
	}

	/// <summary>
	/// The composer text replaces the message of each network posted to; StartShare runs even when
	/// neither network qualifies.
	/// </summary>
	public void Share()
	{

		if (shareToTwitter && twitterLoggedIn)
		{
			twitterMessage = ViewController.Instance.contentCtrl.composerText;
			Debug.Log("Tweeting.");
			Tweet();
		}

		if (shareToFacebook && facebookLoggedIn)
		{
			facebookMessage = ViewController.Instance.contentCtrl.composerText;
			Debug.Log("Sending facebook message.");
			SendFBMessage();
		}
		ViewController.Instance.contentCtrl.StartShare();
	}

	/// <summary>
	/// Turning sharing on when logged out starts a login and shows the loader; UserLoggedInFacebook
	/// then sets the toggle.
	/// </summary>
	public void ToggleFacebook()
	{
		if(!shareToFacebook)
		{
			shareToFacebook = true;
			if(facebookLoggedIn)
			{
				ViewController.Instance.contentCtrl.ToggleFacebook(true);
			}else{
				FacebookSNS.Instance().Login();
				ViewController.Instance.contentCtrl.ToggleFacebookLoader(true);
			}
		}else{
			shareToFacebook = false;
			ViewController.Instance.contentCtrl.ToggleFacebookLoader(false);
			ViewController.Instance.contentCtrl.ToggleFacebook(false);
		}
	}
	
	public void ToggleTwitter()
	{
		if(!shareToTwitter)
		{
			shareToTwitter = true;
			if(twitterLoggedIn)
			{
				ViewController.Instance.contentCtrl.ToggleTwitter( true );
			}else{
				ViewController.Instance.contentCtrl.ToggleTwitterLoader( true );
				TwitterSNS.Instance().Login();
			}
				
		}else{
			ViewController.Instance.contentCtrl.ToggleTwitterLoader( false );
			ViewController.Instance.contentCtrl.ToggleTwitter( false );
			shareToTwitter = false;
		}
	}
	
	private void Tweet()
	{
		TwitterSNS.Instance().PostImage(AssetController.Instance.screenshotTexture.EncodeToPNG(), twitterMessage + " " + sharingURL);
	}
	
	public void SendFBMessage()
	{
		FacebookSNS.Instance().PostImage(AssetController.Instance.screenshotTexture.EncodeToPNG(), facebookMessage + " " + sharingURL);
	}
	
	public void Email()
	{
		EtceteraAndroid.showEmailComposer( emailAddress, emailTitle, emailMessage + " " + sharingURL, true, pathToImage );
	}
	
	/// <summary>
	/// A success with sharing still requested shows the toggle; any other outcome clears the
	/// request. The login state is recorded either way.
	/// </summary>
	public void UserLoggedInFacebook(bool success)
	{		
		if (success && shareToFacebook)
		{
			ViewController.Instance.contentCtrl.ToggleFacebook( true );	
			ViewController.Instance.contentCtrl.ToggleFacebookLoader(false);
		}else{
			ViewController.Instance.contentCtrl.ToggleFacebook( false );
			ViewController.Instance.contentCtrl.ToggleFacebookLoader(false);
			shareToFacebook = false;
		}
		
		facebookLoggedIn = success;
	}
	public void UserLoggedInTwitter(bool success)
	{
		if (success && shareToTwitter)
		{
			ViewController.Instance.contentCtrl.ToggleTwitter( true );
			ViewController.Instance.contentCtrl.ToggleTwitterLoader( false );
		}else{
			ViewController.Instance.contentCtrl.ToggleTwitter( false );
			ViewController.Instance.contentCtrl.ToggleTwitterLoader( false );
			shareToTwitter = false;
		}

		twitterLoggedIn = success;
	}
	public void UserLoggedOutFacebook()
	{
		facebookLoggedIn = false;
		shareToFacebook = false;
		ViewController.Instance.contentCtrl.ToggleFacebook( false );
		ViewController.Instance.contentCtrl.ToggleFacebookLoader( false );
	}
	public void UserLoggedOutTwitter()
	{
		twitterLoggedIn = false;
		shareToTwitter = false;
		ViewController.Instance.contentCtrl.ToggleTwitter( false );
		ViewController.Instance.contentCtrl.ToggleTwitterLoader( false );
	}
	
	/// <summary>
	/// An empty error means success; a success leaves any earlier error text in place.
	/// </summary>
	public void FacebookMessagePosted(string error = "")
	{
		if (error == string.Empty)
		{
			facebookPosted = true;
		}else{
			facebookPosted = false;
			facebookError = error;
		}
	}
	public void TwitterMessagePosted(string error = "")
	{
		if (error == string.Empty)
		{
			twitterPosted = true;
		}else{
			twitterPosted = false;
			twitterError = error;
		}
	}
}
