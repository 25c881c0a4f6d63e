using UnityEngine;
using UnityEngine.UI;

/// <summary>Class <c>RetryPanel</c> has the methods and fields to modify this panel.</summary>
/// 
/// <remarks>When multiplayer matches end, this panel it is shown so you can decide if you want to try again.</remarks>
public partial class RetryPanel : MonoBehaviour {
    public Button yesButton, noButton;
    public Text statusText, retryFee;

    GameObject thisPanel;


    private void Awake()
    {
        thisPanel = this.gameObject;
                
        thisPanel.SetActive(false);
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
    }

    /// <summary>Method <c>ShowPanel</c> modifies the panel so it is shown with the correct fields.
    /// <param name="isLocal">Bool to know if any button was clicked.</param>
    /// </summary>
    /// 
    /// <remarks>This panel is modified based on local click and other player click.</remarks>
    public void ShowPanel(bool isLocal)
    {     
        if(isLocal) // If local player clicked retry button
        {                       
            if(PhotonNetwork.otherPlayers.Length > 0)   // If there are other player, it is shown waiting text.
            {
                statusText.text = "Waiting for the answer...";
                yesButton.gameObject.SetActive(false);
                noButton.gameObject.SetActive(false);
            }
            else    // If Opponent left, it is shown Opponent left...
            {
                statusText.text = "Opponent left... Returning to main menu";                   
                yesButton.gameObject.SetActive(false);
                noButton.gameObject.SetActive(false);
            }            
        }
        else    // If other player clicked retry button.
        {
            statusText.text = "The other player wants to play again, do you want to play?";
            yesButton.gameObject.SetActive(true);
            noButton.gameObject.SetActive(true);
            retryFee.text = "- " + MultiplayerParams.Instance.coinsFee;
        }

        thisPanel.SetActive(true);
    }

    public void DeactivateButtons()
    {
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
    }

    internal void OpponentLeftWhileRetry()
    {
        statusText.text = "Opponent Left... Returning to the menu...";
        DeactivateButtons();
    }
}
