/// <summary>
/// One mineral per mine, in the order of Setting.mine: the mine index is cast to it.
/// </summary>
public enum Mineral
{
    Coal,
    Copper,
    Silver,
    Gold,
    Diamond
}
