/*
 * Holds fixed integer pairs, one per module name, as public static fields for other code to read
 * and compare. Each pair is a System.Tuple, so Equals compares both items by value while ==
 * compares references.
 */
using System.Dynamic;

namespace Zallevia.CPX.IniParser;

public static class CPXIniModuleConstants
{
    /// <summary>
    /// These three share first item 213 and differ only in the second, 40 to 42.
    /// </summary>
    public static readonly System.Tuple<int, int> CPX_CEC_C1_V3 = new(213, 40);
    public static readonly System.Tuple<int, int> CPX_CEC_M1_V3 = new(213, 41);
    public static readonly System.Tuple<int, int> CPX_CEC_S1_V3 = new(213, 42);
    /// <summary>
    /// In the 222 group each EX1E entry's second item is its base entry's plus 100, for example 100
    /// becomes 200 and 102 becomes 202.
    /// </summary>
    public static readonly System.Tuple<int, int> CPX_E_CEC_C1_PN = new(222, 100);
    public static readonly System.Tuple<int, int> CPX_E_CEC_C1_PN_EX1E = new(222, 200);
    public static readonly System.Tuple<int, int> CPX_E_CEC_M1_PN = new(222, 101);
    public static readonly System.Tuple<int, int> CPX_E_CEC_C1_EP = new(222, 102);
    public static readonly System.Tuple<int, int> CPX_E_CEC_C1_EP_EX1E = new(222, 202);
    public static readonly System.Tuple<int, int> CPX_E_CEC_M1_EP = new(222, 103);
    public static readonly System.Tuple<int, int> CPX_E_CEC_C1_EC = new(222, 104);
    public static readonly System.Tuple<int, int> CPX_E_CEC_M1_EC = new(222, 105);
    public static readonly System.Tuple<int, int> CPX_E_CEC_C1 = new(222, 106);
    public static readonly System.Tuple<int, int> CPX_E_CEC_C1_EX1E = new(222, 206);
    public static readonly System.Tuple<int, int> CPX_E_CEC_M1 = new(222, 107);
    /// <summary>
    /// The 174 group keeps the same rule: 4 becomes 104, 2 becomes 102, 1 becomes 101.
    /// </summary>
    public static System.Tuple<int, int> CPX_E_4IOL = new(174, 4);
    public static System.Tuple<int, int> CPX_E_2IOL = new(174, 2);
    public static System.Tuple<int, int> CPX_E_1IOL = new(174, 1);
    public static System.Tuple<int, int> CPX_E_4IOL_EX1E = new(174, 104);
    public static System.Tuple<int, int> CPX_E_2IOL_EX1E = new(174, 102);
    public static System.Tuple<int, int> CPX_E_1IOL_EX1E = new(174, 101);
    /// <summary>
    /// The plus-100 rule holds here too, as in 13 and 213 or 37 and 237.
    /// </summary>
    public static readonly System.Tuple<int, int> CPX_E_PB = new(222, 13);
    public static readonly System.Tuple<int, int> CPX_E_PB_EX1E = new(222, 213);
    public static readonly System.Tuple<int, int> CPX_E_PN = new(222, 34);
    public static readonly System.Tuple<int, int> CPX_E_PN_EX1E = new(222, 234);
    public static readonly System.Tuple<int, int> CPX_E_EP = new(222, 36);
    public static readonly System.Tuple<int, int> CPX_E_EP_EX1E = new(222, 236);
    public static readonly System.Tuple<int, int> CPX_E_EC = new(222, 37);
    public static readonly System.Tuple<int, int> CPX_E_EC_EX1E = new(222, 237);
    /// <summary>
    /// Only this entry uses first item 194, and it has no EX1E partner.
    /// </summary>
    public static System.Tuple<int, int> CPX_CTEL_2_LK = new(194,1);
}
