/// <summary>
/// Five rank tiers; as written BRONZE has value 0 and DIAMOND value 4.
/// </summary>
public enum ELO_RANK
{
    BRONZE,
    SILVER,
    GOLD,
    PLATINUM,
    DIAMOND
}
