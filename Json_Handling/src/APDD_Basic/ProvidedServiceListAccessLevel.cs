/*
 * Names three access levels numbered 1 to 3. The enum default, 0, has no name.
 */
using Newtonsoft.Json;

namespace Json_Handling.APDD_Basic
{
    public enum ProvidedServiceListAccessLevel { _1 = 1, _2 = 2, _3 = 3 };
}
