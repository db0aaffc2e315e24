/// <summary>
/// One asset bundle to fetch: its name and what it holds. Two infos with the same name and type are
/// equal, so a bundle already queued is not queued again.
/// </summary>
public struct BundleInfo
{
    public enum Type
    {
        PREFAB,
        LEVEL,
        CHARACTER
    }

    public string mName;
    public Type mType;

    public BundleInfo(string name, Type type)
    {
        mName = name;
        mType = type;
    }
}
