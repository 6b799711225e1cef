// Stand-in for the SNS sign-in and posting plug-in (TwitterSNS, FacebookSNS and their agents): a login
// succeeds when an agent holds the key (Twitter: consumer key and secret, Facebook: app id); results come
// back one frame later through SendMessage to the active objects (SharingController's
// UserLoggedInTwitter(bool), TwitterMessagePosted(string), ...), as the native plug-in's callbacks would.
using System.Collections;
using UnityEngine;

public class TwitterSNSAgent : MonoBehaviour
{
    public string consumerKeyAndroid, consumerKeyIOS, consumerSecretAndroid, consumerSecretIOS;
    void Awake() { DontDestroyOnLoad(gameObject); } // the native bridge outlives scenes
}

public class FacebookSNSAgent : MonoBehaviour
{
    public string appIdAndroid, appIdIOS;
    void Awake() { DontDestroyOnLoad(gameObject); }
}

public abstract class SNSStandIn
{
    protected bool loggedIn;
    protected abstract string Network { get; }
    protected abstract bool HasKey(MonoBehaviour agent);
    protected abstract System.Type AgentType { get; }

    public void Login()
    {
        loggedIn = false;
        foreach (MonoBehaviour a in Object.FindObjectsOfType(AgentType)) loggedIn |= HasKey(a);
        if (!loggedIn) Debug.Log(Network + " login failed: no key in the agent");
        Callback("UserLoggedIn" + Network, loggedIn);
    }

    public void PostImage(byte[] image, string message)
    {
        if (loggedIn) Device.Show(Network.ToLowerInvariant() + ": post \"" + message + "\" image " + (image == null ? 0 : image.Length) + " bytes");
        Callback(Network + "MessagePosted", loggedIn ? "" : "not logged in");
    }

    void Callback(string method, object arg)
    {
        Object[] agents = Object.FindObjectsOfType(AgentType);
        if (agents.Length == 0) { Debug.LogError(Network + "SNSAgent missing: no callback " + method); return; }
        ((MonoBehaviour)agents[0]).StartCoroutine(Deliver(method, arg));
    }

    static IEnumerator Deliver(string method, object arg)
    {
        yield return null; // the frame of the call (a tap comes in before it runs)
        yield return null;
        foreach (GameObject g in Object.FindObjectsOfType(typeof(GameObject)))
            g.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
    }
}

public class TwitterSNS : SNSStandIn
{
    static readonly TwitterSNS instance = new TwitterSNS();
    public static TwitterSNS Instance() { return instance; }
    protected override string Network { get { return "Twitter"; } }
    protected override System.Type AgentType { get { return typeof(TwitterSNSAgent); } }
    protected override bool HasKey(MonoBehaviour agent)
    {
        TwitterSNSAgent a = (TwitterSNSAgent)agent;
        return !string.IsNullOrEmpty(a.consumerKeyAndroid) && !string.IsNullOrEmpty(a.consumerSecretAndroid);
    }
}

public class FacebookSNS : SNSStandIn
{
    static readonly FacebookSNS instance = new FacebookSNS();
    public static FacebookSNS Instance() { return instance; }
    protected override string Network { get { return "Facebook"; } }
    protected override System.Type AgentType { get { return typeof(FacebookSNSAgent); } }
    protected override bool HasKey(MonoBehaviour agent) { return !string.IsNullOrEmpty(((FacebookSNSAgent)agent).appIdAndroid); }
}
