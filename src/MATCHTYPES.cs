/// <summary>
/// Two kinds of match: RANKED has value 0 and FRIEND 1.
/// </summary>
public enum MATCHTYPES
{
    RANKED,
    FRIEND
}
