/*
 * Shows one friend's entry in a friends list. SetFriend fills in the name, picture and button. The
 * button's single click listener is swapped between challenging the friend and opening the
 * challenge panel, depending on whether UpdateJoin reports that the friend can be joined.
 * ShowFriend opens the full profile through whichever multiplayer manager is in the scene, using
 * the id given to SetFriend.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;

public partial class FriendPanel : MonoBehaviour
{
    public new Text name;
    public Text status;
    public Image profilePic;
    public Image buttonImage;
    public Sprite onlineSprite;
    public Sprite offlineSprite;

    PlayFabFacebookFriend friend;
    /// <summary>
    /// Index passed to ShowFullFriendProfile; it comes from the caller of SetFriend.
    /// </summary>
    int id;

    public void SetFriend(PlayFabFacebookFriend friend, int id)
    {
        //All the code that needs to be done to set up a friend panel and his picture and his name and if he's online
        this.friend = friend;
        name.text = friend.playerName;
        this.id = id;
        profilePic.sprite = TextureToSprite.ToSprite(friend.GetPic());

        // Listeners are cleared before one is added, so reusing a panel for another friend still
        // leaves a single click handler.
        buttonImage.GetComponent<Button>().onClick.RemoveAllListeners();

        buttonImage.GetComponent<Button>().onClick.AddListener(() =>
        {
            ChallengeFriend();
        });
        // Resets the panel to the offline CHALLENGE state, repeating the listener setup above.
        UpdateJoin(false);
    }

    internal void SetPic(Texture2D pic)
    {
        // An empty texture keeps the current picture instead of blanking it.
        if (pic.width > 0)
            profilePic.sprite = TextureToSprite.ToSprite(pic);
    }

    public void ShowFriend()
    {
        // The MultiplayerPanel object is tried first; only when it is absent does the Canvas with
        // MultiplayerManagerV2 handle the profile and its opening animation.
        GameObject mpPanel = GameObject.Find("MultiplayerPanel");
        if (mpPanel != null)
        {
            mpPanel.GetComponent<MultiplayerManager>().ShowFullFriendProfile(id);
            return;
        }
        GameObject.Find("Canvas").GetComponent<MultiplayerManagerV2>().ShowFullFriendProfile(id);
        GameObject.Find("Canvas").GetComponent<AnimatorControler>().OpenFriendProfile();
    }

    /// <summary>
    /// Changes only the sprite; a later UpdateJoin call overwrites it along with the text and
    /// listener.
    /// </summary>
    public void UpdateOnlineStatus(bool isOnline)
    {
        if (isOnline)
        {
            buttonImage.sprite = onlineSprite;
        }
        else
        {
            buttonImage.sprite = offlineSprite;
        }
    }

    private void ShowChallenge()
    {
        GameObject.Find("UIScripts").GetComponent<FriendUI>().ShowChallengePanel();
    }

    internal void UpdateJoin(bool canJoin)
    {
        if(canJoin)
        {
            buttonImage.sprite = onlineSprite;
            status.text = "JOIN";

            buttonImage.GetComponent<Button>().onClick.RemoveAllListeners();

            buttonImage.GetComponent<Button>().onClick.AddListener(() =>
            {
                ShowChallenge();
            });
        }
        else
        {
            buttonImage.sprite = offlineSprite;
            status.text = "CHALLENGE";
            buttonImage.GetComponent<Button>().onClick.RemoveAllListeners();

            buttonImage.GetComponent<Button>().onClick.AddListener(() =>
            {
                ChallengeFriend();
            });
        }
    }

    public void ChallengeFriend()
    {
        // The challenger and the FRIEND match type are set before the FriendUI call.
        PlayFabHandler.Instance.friends.SetChallenger(friend);
        PlayFabHandler.Instance.matchmaker.SetMatchType(MATCHTYPES.FRIEND);
        GameObject.Find("UIScripts").GetComponent<FriendUI>().ChallengeFriend();
    }
}
