/*
 * Runs a slide-in promo panel with a newsletter signup form. togglePanel flips a flag and starts
 * the in or out animation; the first animation records the panel's current position as its hidden
 * spot. signupForNewsletter posts the typed email with fixed form fields, plays the form's Send
 * animation and tracks the event. The reply is classified by HTTP status into a message and color,
 * while a failed request is only logged and tracked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine.Networking;

public class PromoFullPagePanel : MonoBehaviour
{

    [Title("Animate In")]
    [FoldoutGroup("Animation")]
    public float moveInTime = 0.5f;
    [FoldoutGroup("Animation")]
    public Anims.Modes moveInMode = Anims.Modes.EaseOut;
    [FoldoutGroup("Animation")]
    public float moveInFadeTime = 0.3f;

    [Title("Animate Out")]
    [FoldoutGroup("Animation")]
    public float moveOutTime = 0.5f;
    [FoldoutGroup("Animation")]
    public Anims.Modes moveOutMode = Anims.Modes.EaseOut;
    [FoldoutGroup("Animation")]
    public float moveOutFadeTime = 0.3f;

    [FoldoutGroup("Refs")]
    public GameObject background;
    [FoldoutGroup("Refs")]
    public RectTransform mainPanel;
    [FoldoutGroup("Refs")]
    public RectTransform showBtnTransform;
    [FoldoutGroup("Refs")]
    public GameObject newsletter;
    [FoldoutGroup("Newsletter")]
    public TMP_InputField emailInputField;
    [FoldoutGroup("Newsletter")]
    public TMP_Text emailResponseLabel;
    [FoldoutGroup("Newsletter")]
    public Color emailColorError;
    [FoldoutGroup("Newsletter")]
    public Color emailColorGood;

    /// <summary>
    /// Desired visibility; flipped before each animation starts.
    /// </summary>
    bool shouldShow;
    bool panelComputed;

    Vector3 posOut;
    Vector3 posIn;

    // Start is called before the first frame update
    void Start()
    {
        background.Deactivate();
    }
    public void signupForNewsletter()
    {
        // The text is sent as typed; an invalid address is reported only through a 4xx reply.
        string email = emailInputField.text;
        Debug.LogFormat("Sort, Totally signed up: {0} for email", email);

        string url = "http://cms.newsletter.example/emailsignup";
	    WWWForm form = new WWWForm();
	    form.AddField("email_address", email);
	    form.AddField("referrer", "app_xpromo_pulldown");
	    form.AddField("email_list", "example_newsletter");
	    // The app title comes from AppModel's active configuration so signups can be told apart
	    // per app.
	    form.AddField("app_title", AppModel.AppTitle(AppModel.ActiveConfig));

        StartCoroutine(EasyRequest.PostHttp(url, form, (request) =>
        {
            OnSignupFormResponse(request);
        }, (request) =>
        {
            OnSignupFormFail(request);
        }));

        // Fires right away, before any reply arrives.
        newsletter.GetComponent<Animator>().SetTrigger("Send");
        Analytics.track("newsletter Submit");
    }

    public void OnSignupFormResponse(UnityWebRequest request)
    {
        bool sentEmail = false;
        string emailStatus;
        // 2xx means success, 4xx a bad address, anything else (including 3xx and 5xx) a generic
        // retry message.
        if (request.responseCode >= 200 && request.responseCode < 300)
        {
            sentEmail = true;
            emailStatus = "Thank you!";
            Analytics.track("newsletter Success");
        }
        else if(request.responseCode >= 400 && request.responseCode < 500)
        {
            sentEmail = false;
            emailStatus = "Please enter a valid email address";
            Analytics.track("newsletter Fail Email");
        }
        else
        {
            sentEmail = false;
            emailStatus = "Whoops! Please try again later";
            Analytics.track("newsletter Fail Other");
        }

        if (sentEmail)
        {
            emailResponseLabel.text = emailStatus;
            emailResponseLabel.color = emailColorGood;
            
            // The thank-you text fades after a 5-second delay; afterwards the text is emptied and
            // the color reset so the next message shows in emailColorGood.
            StartCoroutine(Anims.fadeOut(emailResponseLabel, 0.5f, 5f, Anims.Modes.EaseInOut, ()=>
            {
                emailResponseLabel.text = string.Empty;
                emailResponseLabel.color = emailColorGood;
            }));
        }
        else
        {
            // An error message stays until the next animateIn clears it.
            emailResponseLabel.text = emailStatus;
            emailResponseLabel.color = emailColorError;
        }
    }

    public void OnSignupFormFail(UnityWebRequest request)
	{
		Debug.LogError("The http form request failed");
        Analytics.track("newsletter Fail Web");
	}

    public void togglePanel()
    {
        shouldShow = !shouldShow;
        if (shouldShow)
        {
            Analytics.track("view PromoPanel");
            StartCoroutine(animateIn());
        }
        else
        {
            StartCoroutine(animateOut());
        }
    }

    /// <summary>
    /// Runs once. posOut is mainPanel's position at the first animation, so the panel must start
    /// where it should hide; posIn is the world origin.
    /// </summary>
    void computePanelSize()
    {
        if (panelComputed)
        {
            return;
        }
        panelComputed = true;

        posIn = new Vector3(0, 0, 0);
        posOut = mainPanel.position;


    }

    IEnumerator animateIn()
    {
        computePanelSize();
        // Clears any message left from an earlier signup.
        emailResponseLabel.text = string.Empty;

        background.Activate();
        StartCoroutine(Anims.fadeIn(background, moveInFadeTime, 0f, Anims.Modes.EaseInOut));
        yield return Anims.move(mainPanel, posOut, posIn, moveInTime, 0f, moveInMode);
    }

    IEnumerator animateOut()
    {
        computePanelSize();
        // Delayed by moveOutTime - moveOutFadeTime so fade and move end together: with defaults
        // the fade starts at 0.2 s and ends at 0.5 s.
        StartCoroutine(Anims.fadeOut(background, moveOutFadeTime, moveOutTime - moveOutFadeTime, Anims.Modes.EaseInOut));
        yield return Anims.move(mainPanel, posIn, posOut, moveOutTime, 0f, moveOutMode);
        // Runs only after the move coroutine finishes, because yield return waits on it.
        background.Deactivate();
    }

}
