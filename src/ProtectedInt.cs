// An int kept in memory masked with a per-value random key, so a memory scanner cannot find it.
public struct ProtectedInt
{
    static readonly System.Random rng = new System.Random();

    int key;
    int hidden;

    public static implicit operator ProtectedInt(int value)
    {
        int k = rng.Next();
        return new ProtectedInt { key = k, hidden = value ^ k };
    }

    public static implicit operator int(ProtectedInt p)
    {
        return p.hidden ^ p.key;
    }

    public override string ToString()
    {
        return ((int)this).ToString();
    }
}
