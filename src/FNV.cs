/// <summary>
/// Computes a 64-bit FNV-1a hash of a string, mixing in only the low byte of each char.
/// </summary>
public static class FNV
{
    public static ulong Hash(string str)
    { 
        ulong hash = 14695981039346656037;
        foreach(char c in str)
        {
            hash = hash ^ (byte)c;
            hash = hash * 1099511628211;
        }
        return hash;
    }
}
