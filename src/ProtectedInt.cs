// An int kept in memory masked with a per-value random key, so a memory scanner cannot find it.
public struct ProtectedInt
{
    static readonly System.Random rng = new System.Random();

    int key;
    int hidden;

    public static implicit operator ProtectedInt(int value)
    {
        int newKey = rng.Next();
        return new ProtectedInt { key = newKey, hidden = value ^ newKey };
    }

    public static implicit operator int(ProtectedInt protectedValue)
    {
        return protectedValue.hidden ^ protectedValue.key;
    }

    public override string ToString()
    {
        return ((int)this).ToString();
    }
}
