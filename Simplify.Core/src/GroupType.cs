/*
 * Kinds of account group, SubGroup through Suspense, valued zero through nine.
 */
namespace Simplify.Core
{
    public enum GroupType
    {
        SubGroup, 
        Liabilities,
        Assets,
        Sales,
        Purchases,
        Direct_Expenses,
        Direct_Incomes,
        Indirect_Expenses,
        Indirect_Incomes,
        Suspense
    }
}
