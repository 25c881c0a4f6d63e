//A game a friend registered on PlayFab, open or not, for the friend he expects
public class FriendGameInfo
{
    public string lobbyId;
    public string masterUserId;
    public bool isOpen;
    public string expectedUser;
    public int mode;

    public FriendGameInfo(string lobbyId, string masterUserId, bool isOpen)
    {
        this.lobbyId = lobbyId;
        this.masterUserId = masterUserId;
        this.isOpen = isOpen;
    }

    public void SetExpectedUser(string user)
    {
        expectedUser = user;
    }

    public void SetMode(int gameMode)
    {
        mode = gameMode;
    }
}
