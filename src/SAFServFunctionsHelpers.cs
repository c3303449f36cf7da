using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Mellaria.SAF.SAFParamsTypeLib;
using Mellaria.SAF.SAFTypeLibNET;

namespace Mellaria.SAF.ServFunctions
{
    public static partial class SAFServFunctions
    {
        /// <summary>
        /// Ids of the texts that LoadSAFStrings maps; 0 is no string.
        /// </summary>
        private enum safStrings
        {
            str_askCertifyDocs = 1,
            str_askCertifyBookings,
            str_askExistsReserved,
            str_systemAccounting,
            str_systemStore,
            str_systemBank,
            str_systemCA,
            str_systemPurchase,
            str_systemSales,
            str_systemWages
        }

        /// <summary>
        /// The entry that the host calls. Params holds the host's callback under "CallBack" and the
        /// function's own parameters. "ClosePeriod" returns the result of ClosePeriod.
        /// </summary>
        public static object Execute(string FunctionName, ref ISAFParams Params)
        {
            CallBack = (ISAFCallback)get_ParamsValue(Params, new string[] { "CallBack" });
            if (Operators.CompareString(FunctionName, "ClosePeriod", true) == 0)
            {
                return ClosePeriod(ref Params);
            }

            return null;
        }

        /// <summary>
        /// Reads the value under Path. Each name before the last names a nested ISAFParams held
        /// under that name.
        /// </summary>
        private static object get_ParamsValue(ISAFParams Params, string[] Path)
        {
            return ParamsHolding(Params, Path).get_Value(Path[Information.UBound(Path, 1)]);
        }

        /// <summary>
        /// Sets the value under Path, read as in get_ParamsValue.
        /// </summary>
        private static void set_ParamsValue(ISAFParams Params, string[] Path, object Value)
        {
            ParamsHolding(Params, Path).set_Value(Path[Information.UBound(Path, 1)], Value);
        }

        /// <summary>
        /// The nested ISAFParams that holds the last name of Path.
        /// </summary>
        private static ISAFParams ParamsHolding(ISAFParams Params, string[] Path)
        {
            int c;
            for (c = 0; c < Information.UBound(Path, 1); c++)
            {
                Params = (ISAFParams)Params.get_Value(Path[c]);
            }

            return Params;
        }

        /// <summary>
        /// The date as a quoted SQL literal 'yyyy-mm-dd'.
        /// </summary>
        private static string SQLDate(object Value)
        {
            return "'" + Strings.Format(Conversions.ToDate(Value), "yyyy-MM-dd") + "'";
        }
    }
}
