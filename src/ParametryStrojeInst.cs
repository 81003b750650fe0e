using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Parametry stroje (lcs.parametry_stroje_22).
    /// </summary>
    public class ParametryStrojeInst : NrsInstance
    {
        /// <summary>
        /// Class number of machine parameter records (lcs.parametry_stroje_22).
        /// </summary>
        public const int CisloTridy = 22284;
    }
}
