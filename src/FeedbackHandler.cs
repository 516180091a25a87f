/*
 * Shows a feedback form and a result panel. Each of four rating buttons sends the form with its
 * rating, from 1 for great to 4 for terrible, through DataTransmitter. UploadFinished then swaps
 * to the result panel with thank-you or error text, and that panel's button reopens the form. A
 * successful send clears the text and resets the type choice, while a failed one leaves the entry
 * in place for a retry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FeedbackHandler : MonoBehaviour {
    public Sprite smileyGreat;
    public Sprite smileyNotok;

    public GameObject formPanel;
    public GameObject responsePanel;
    public ToggleButtonGroup feedbackTypeGroup;
    public InputField feedbackText;
    public InputField emailAddress;
    public Button greatButton;
    public Button okButton;
    public Button notokButton;
    public Button terribleButton;

    public Text responseTitle;
    public Text responseText;
    public Button responseButton;
    public Text responseButtonText;
    public Image responseSmiley1;
    public Image responseSmiley2;

    private void Start()
    {
        // Ratings: great 1, ok 2, not ok 3, terrible 4.
        greatButton.onClick.AddListener(() => SubmitFeedback(1));
        okButton.onClick.AddListener(() => SubmitFeedback(2));
        notokButton.onClick.AddListener(() => SubmitFeedback(3));
        terribleButton.onClick.AddListener(() => SubmitFeedback(4));
        responseButton.onClick.AddListener(OpenPanel);
        (feedbackText.placeholder as Text).text = Localization.GetText("enterFeedback");
        (emailAddress.placeholder as Text).text = Localization.GetText("emailAddressOptional");
        // Starts on the form with the result panel hidden.
        OpenPanel();
    }

    public void OpenPanel()
    {
        formPanel.SetActive(true);
        responsePanel.SetActive(false);
    }

    void SubmitFeedback(int feedbackSmiley)
    {
        // The type sent is selectedButton plus one, so a selectedButton of 0 sends 1; the email
        // field is sent even when empty.
        DataTransmitter.UploadMessage(new Dictionary<string, string>
        {
            {"messageType", "feedback"},
            {"feedbackType", (feedbackTypeGroup.selectedButton + 1).ToString()},
            {"feedbackText", feedbackText.text},
            {"feedbackEmail", emailAddress.text},
            {"feedbackSmiley", feedbackSmiley.ToString()},
            {"deviceId", StatsCollector.GetId()},
            {"gameVersion", Application.version}
        }, this, UploadFinished);
    }

    /// <summary>
    /// Swaps panels first, then fills the result panel from the response.
    /// </summary>
    private void UploadFinished(DataTransmissionResponse response)
    {
        formPanel.SetActive(false);
        responsePanel.SetActive(true);
        // A null response gets the connection-issue text; any nonzero code gets the
        // feedbackSystemBug text.
        if (response != null)
        {
            if (response.code == 0)
            {
                // Resets the type choice to its default and empties the text; the email address is
                // kept for later entries.
                feedbackTypeGroup.SetIsPressed(feedbackTypeGroup.firstDefault, true, true);
                feedbackText.text = "";
                responseTitle.text = Localization.GetText("thankYou");
                responseText.text = Localization.GetText("feedbackSubmittedSuccessfully");
                responseButtonText.text = Localization.GetText("youreWelcome");
                responseSmiley1.sprite = smileyGreat;
                responseSmiley2.sprite = smileyGreat;
            }
            else
            {
                responseTitle.text = Localization.GetText("oops");
                responseText.text = Localization.GetText("feedbackSystemBug");
                responseButtonText.text = Localization.GetText("retry");
                responseSmiley1.sprite = smileyNotok;
                responseSmiley2.sprite = smileyNotok;
            }
        }
        else
        {
            responseTitle.text = Localization.GetText("oops");
            responseText.text = Localization.GetText("feedbackConnectionIssue");
            responseButtonText.text = Localization.GetText("retry");
            responseSmiley1.sprite = smileyNotok;
            responseSmiley2.sprite = smileyNotok;
        }
    }
}
