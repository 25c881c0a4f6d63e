/// <summary>
/// Two sign-in states for the PlayFab session: logged out or logged in.
/// </summary>
public enum PLAYFABSTATE
{
    LOGGED_OUT,
    LOGGED_IN
}
