/*
 * Lists line-breaking classes as byte-backed values numbered from zero in declaration order, so BK
 * is 0 and XX, the last, is 47; inserting or reordering members shifts every later value.
 */
namespace GrapeCity.Documents.Text
{
    public enum LineBreakingClass : byte
    {
        BK,
        CR,
        LF,
        CM,
        NL,
        SG,
        WJ,
        ZW,
        GL,
        SP,
        ZWJ,
        B2,
        BA,
        BB,
        HY,
        CB,
        CL,
        CP,
        EX,
        IN,
        NS,
        OP,
        QU,
        IS,
        NU,
        PO,
        PR,
        SY,
        AI,
        AK,
        AL,
        AP,
        AS,
        CJ,
        EB,
        EM,
        H2,
        H3,
        HL,
        ID,
        JL,
        JV,
        JT,
        RI,
        SA,
        VF,
        VI,
        XX,
    }
}
