/*
 * SpacingKind and WrapKind are plain enums; FlagSet is a Flags enum of eight single bits plus the
 * unions Combo5 = Flag1|Flag4, Combo9 = Flag1|Flag8, Combo6 = Flag2|Flag4, Combo10 = Flag2|Flag8
 * and AllBits, which has all eight set.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum SpacingKind
    {
        Single,
        Double,
        Triple,
    }

    internal enum WrapKind
    {
        Square,
        Tight,
    }

    [System.Flags]
    internal enum FlagSet
    {
        /// <summary>
        /// No member is 0, so default(FlagSet) prints as "0".
        /// </summary>
        Flag1 = 1,
        Flag2 = 2,
        Flag4 = 4,
        Flag8 = 8,
        Flag16 = 16,
        Flag32 = 32,
        Flag64 = 64,
        Flag128 = 128,
        Combo5 = 5,
        Combo9 = 9,
        Combo6 = 6,
        Combo10 = 10,
        AllBits = 255,
    }
}
