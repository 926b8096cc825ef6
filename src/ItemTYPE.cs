/// <summary>
/// Kinds of inventory item. Only income boosts exist so far.
/// </summary>
public enum ItemTYPE
{
    BoostIncome
}
