/*
 * Closes accounting periods for a set of subsystems, keeps a small table of English, Estonian and
 * Russian prompt texts, and offers helpers that move data between files and byte arrays or strings
 * and that test category clashes. ClosePeriod is the main path. It fills the string table on first
 * use, takes the connection from the parameter bag and sets the shared SAFLang from it. It then
 * either closes one subsystem or, for "Booking", first closes each subsystem still fixed before
 * the close date by calling itself. Prompts built by SStr and progress notices all go through the
 * static CallBack, which must hold a live callback before ClosePeriod runs; every routine records
 * an errLine step marker and turns exceptions into a false or null result.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Mellaria.SAF.SAFParamsTypeLib;
using Mellaria.SAF.SAFTypeLibNET;

namespace Mellaria.SAF.ServFunctions
{
    public static partial class SAFServFunctions
    {
        /// <summary>
        /// Receives every message box and progress notice that ClosePeriod raises; these methods
        /// only read it, so it must be set before a close starts.
        /// </summary>
        private static ISAFCallback CallBack;
        /// <summary>
        /// Selects the language column for SStr; ClosePeriod overwrites it with the connection's
        /// language attribute, so the choice is shared by every later SStr call in the process.
        /// </summary>
        public static SAFLanguageEnum SAFLang = default;
        /// <summary>
        /// Prompt table indexed as [string id, language]; it stays null until LoadSAFStrings runs,
        /// so SStr must not be reached before that.
        /// </summary>
        private static string[,] strArray;
        /// <summary>
        /// Set once LoadSAFStrings has filled strArray; ClosePeriod checks it so the table is built
        /// only on the first call.
        /// </summary>
        private static bool mStringsLoaded;
        /// <summary>
        /// Holds the day that DateTime.ToOADate maps to 0, the origin of the numeric day values
        /// that ClosePeriod compares and stores.
        /// </summary>
        public static readonly DateTime Date0 = new DateTime(1899, 12, 30);
        
        /// <summary>
        /// Stores one prompt in all three language columns; an empty Estonian or Russian text falls
        /// back to the English one, so a mapped id never yields an empty cell for those languages.
        /// No call below passes s_Rus, so every Russian cell ends up holding the English text.
        /// </summary>
        private static void Map_Str(safStrings sID, string s_Eng, string s_Est, string s_Rus = "")
        {
            strArray[(int)sID, (int)SAFLanguageEnum.eEng] = s_Eng;
            strArray[(int)sID, (int)SAFLanguageEnum.eEst] = Strings.Len(s_Est) > 0 ? s_Est : s_Eng;
            strArray[(int)sID, (int)SAFLanguageEnum.eRus] = Strings.Len(s_Rus) > 0 ? s_Rus : s_Eng;
        }

        private static void LoadSAFStrings()
        {
            // Twelve id rows and six language columns are allocated; only the ten ids mapped below
            // and the three language columns written by Map_Str receive text, and the rest stay
            // null.
            strArray = new string[12, 6];
            // SStr fills the %s markers in order; ClosePeriod passes the subsystem name first and
            // the close date second.
            Map_Str(safStrings.str_askCertifyDocs, "Some %s documents before %s are not certified. Certify?",
                "Osa %s dokumente enne %s ei ole kinnitatud. Kas kinnitada?");
            Map_Str(safStrings.str_askCertifyBookings, "Some %s bookings before %s are not certified. Certify?",
                "Osa %s konteeringuid enne %s ei ole kinnitatud. Kas kinnitada?");
            Map_Str(safStrings.str_askExistsReserved, "There are reserved documents in this period!",
                "Perioodis on reserveeringu dokumente!");
            // The subsystem names are worded to fit the templates' first %s slot, and ClosePeriod
            // passes them through SStr so they match the prompt language.
            Map_Str(safStrings.str_systemAccounting, "accountancy", "raamatupidamise");
            Map_Str(safStrings.str_systemStore, "store", "lao");
            Map_Str(safStrings.str_systemBank, "bank", "panga");
            Map_Str(safStrings.str_systemCA, "capital assets", "põhivara");
            Map_Str(safStrings.str_systemPurchase, "purchase", "ostu");
            Map_Str(safStrings.str_systemSales, "sales", "müügi");
            Map_Str(safStrings.str_systemWages, "wages", "palga");
            mStringsLoaded = true;
        }

        /// <summary>
        /// Looks up a prompt by id in the current SAFLang column, falling back to English when that
        /// cell is empty, and substitutes Params for the %s markers in order. Ids outside the
        /// mapped range yield an empty string.
        /// </summary>
        private static string SStr(safStrings sID, params object[] Params)
        {
            int c, last;
            string text = "";
            if (sID >= safStrings.str_askCertifyDocs & sID <= safStrings.str_systemWages)
            {
                if (SAFLang >= SAFLanguageEnum.eEng & SAFLang <= SAFLanguageEnum.eRus)
                {
                    text = strArray[(int)sID, (int)SAFLang];
                }
                if (Strings.Len(text) == 0)
                {
                    text = strArray[(int)sID, (int)SAFLanguageEnum.eEng];
                }
                // With no extra arguments Params is empty and its upper bound is -1, so the
                // template comes back with its %s markers left in place.
                if (Information.UBound(Params, 1) >= 0)
                {
                    // Splitting uses text comparison, so the marker is matched regardless of case;
                    // a template with n markers gives n+1 pieces.
                    string[] pieces = Strings.Split(text, "%s", -1, CompareMethod.Text);
                    text = "";
                    // The loop runs up to the larger of the two upper bounds, so surplus arguments
                    // are appended after the last piece and surplus markers are dropped. For
                    // str_askCertifyDocs with two arguments, pieces has bounds 0..2 and Params
                    // 0..1, last is 2, and the output is piece0+arg0+piece1+arg1+piece2.
                    last = Information.UBound(Params, 1);
                    if (Information.UBound(pieces, 1) > last)
                    {
                        last = Information.UBound(pieces, 1);
                    }

                    c = 0;
                    while (c <= last)
                    {
                        if (c <= Information.UBound(pieces, 1))
                        {
                            text += pieces[c];
                        }
                        if (c <= Information.UBound(Params, 1))
                        {
                            text += Conversions.ToString(Params[c]);
                        }

                        checked
                        {
                            c += 1;
                        }
                    }
                }
            }
            else
            {
                text = "";
            }

            return text;
        }

        /// <summary>
        /// Fixes the period for the subsystem named by Params' SystemName up to its CloseDate,
        /// certifying open documents first with the user's consent. It returns true on success or
        /// when Booking is already fixed past the close date. Params is passed by reference, and a
        /// Booking close rewrites its SystemName entry, so callers see the last subsystem name
        /// afterwards.
        /// </summary>
        private static bool ClosePeriod(ref ISAFParams Params)
        {
            safStrings str = default;
            bool result;
            string where = "";
            ISAFObject obj;
            ISAFConnect connect;
            ISAFParams newParams;
            ISAFObject reserved;
            string sysname = "";
            string className;
            // errLine is advanced before each step so that an exception caught at the end is
            // recorded together with the step it happened in.
            int errLine = 1;
            if (!mStringsLoaded)
            {
                errLine = 2;
                LoadSAFStrings();
            }

            errLine = 4;
            result = false;
            // Clears any earlier VB error state so that only a failure from this call is recorded.
            ProjectData.ClearProjectError();
            try
            {
                errLine = 5;
                // The connection and the other inputs are read from the parameter bag by key:
                // SAFConnect, SystemName and CloseDate.
                connect = (ISAFConnect)get_ParamsValue(Params, new string[] { "SAFConnect" });
                errLine = 6;
                // The language is taken from the connection on each call, so prompts follow its
                // setting; SAFLang keeps this value after the method returns.
                SAFLang = (SAFLanguageEnum)Conversions.ToInteger(
                    connect.get_Attributes(ISAFConnectAttributeEnum.scaLanguage));
                errLine = 7;
                sysname = Conversions.ToString(get_ParamsValue(Params, new string[] { "SystemName" }));
                errLine = 8;
                // For any subsystem other than Booking, the close is skipped with success when
                // Booking itself is already fixed later than the close date. Fixed dates are
                // stored as OLE day numbers; for example, a stored 45010 against a close date of
                // 45000 returns true at once, while an equal value does not.
                if (Operators.CompareString(sysname, "Booking", true) != 0)
                {
                    double fixedBooking = Conversions.ToInteger(connect.GetOption(0, "DateFixed", "Booking", 0, false));
                    double closeDate = Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" }))
                        .ToOADate();
                    if (fixedBooking > closeDate)
                    {
                        errLine = 9;
                        result = true;
                        errLine = 10;
                        return result;
                    }
                }

                errLine = 12;
                // Closing Booking first brings every lagging subsystem up to the close date, in
                // the fixed order Store, Bank, Purchase, Sales, CapitalAssets, BookingOrder,
                // Wages. A false result from any of them ends the Booking close with false, and
                // the subsystems closed before it stay fixed.
                if (Operators.CompareString(sysname, "Booking", true) == 0)
                {
                    errLine = 13;
                    double fixedStore =
                        Conversions.ToInteger(connect.GetOption(0, "DateFixed", "Store", 0, false));
                    double closeDate = Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" }))
                        .ToOADate();
                    // A subsystem whose fixed day equals the close date counts as closed; only a
                    // strictly earlier day, such as a stored 44990 against 45000, triggers the
                    // nested close.
                    if (fixedStore < closeDate)
                    {
                        errLine = 14;
                        // SystemName is rewritten in the shared Params rather than in a copy,
                        // because the nested call reads its target from there; later checks still
                        // read CloseDate from the same bag.
                        set_ParamsValue(Params, new string[] { "SystemName" }, "Store");
                        errLine = 15;
                        // In the nested call the guard above checks Booking's own fixed date,
                        // which has not moved yet, so the subsystem close goes ahead unless
                        // Booking is already past the close date.
                        if (!ClosePeriod(ref Params))
                        {
                            return result;
                        }

                        errLine = 16;
                    }

                    errLine = 17;
                    double fixedBank = Conversions.ToInteger(connect.GetOption(0, "DateFixed", "Bank", 0, false));
                    closeDate = Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" }))
                        .ToOADate();
                    if (fixedBank < closeDate)
                    {
                        errLine = 18;
                        set_ParamsValue(Params, new string[] { "SystemName" }, "Bank");
                        errLine = 19;
                        if (!ClosePeriod(ref Params))
                        {
                            return result;
                        }

                        errLine = 20;
                    }

                    errLine = 21;
                    double fixedPurchase = Conversions.ToInteger(connect.GetOption(0, "DateFixed", "Purchase", 0, false));
                    closeDate = Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" }))
                        .ToOADate();
                    if (fixedPurchase < closeDate)
                    {
                        errLine = 22;
                        set_ParamsValue(Params, new string[] { "SystemName" }, "Purchase");
                        errLine = 23;
                        if (!ClosePeriod(ref Params))
                        {
                            return result;
                        }

                        errLine = 24;
                    }

                    errLine = 25;
                    double fixedSales = Conversions.ToInteger(connect.GetOption(0, "DateFixed", "Sales", 0, false));
                    closeDate = Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" }))
                        .ToOADate();
                    if (fixedSales < closeDate)
                    {
                        errLine = 26;
                        set_ParamsValue(Params, new string[] { "SystemName" }, "Sales");
                        errLine = 27;
                        if (!ClosePeriod(ref Params))
                        {
                            return result;
                        }

                        errLine = 28;
                    }

                    errLine = 29;
                    double fixedCA = Conversions.ToInteger(connect.GetOption(0, "DateFixed", "CapitalAssets", 0,
                        false));
                    closeDate = Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" }))
                        .ToOADate();
                    if (fixedCA < closeDate)
                    {
                        errLine = 30;
                        set_ParamsValue(Params, new string[] { "SystemName" }, "CapitalAssets");
                        errLine = 31;
                        if (!ClosePeriod(ref Params))
                        {
                            return result;
                        }

                        errLine = 32;
                    }

                    errLine = 33;
                    double fixedBookingOrder = Conversions.ToInteger(connect.GetOption(0, "DateFixed", "BookingOrder", 0,
                        false));
                    closeDate = Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" }))
                        .ToOADate();
                    if (fixedBookingOrder < closeDate)
                    {
                        errLine = 34;
                        set_ParamsValue(Params, new string[] { "SystemName" }, "BookingOrder");
                        errLine = 35;
                        if (!ClosePeriod(ref Params))
                        {
                            return result;
                        }

                        errLine = 36;
                    }

                    errLine = 37;
                    double fixedWages =
                        Conversions.ToInteger(connect.GetOption(0, "DateFixed", "Wages", 0, false));
                    closeDate = Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" }))
                        .ToOADate();
                    if (fixedWages < closeDate)
                    {
                        errLine = 38;
                        set_ParamsValue(Params, new string[] { "SystemName" }, "Wages");
                        errLine = 39;
                        if (!ClosePeriod(ref Params))
                        {
                            return result;
                        }

                        errLine = 40;
                    }

                    errLine = 41;
                    // Only bookings dated strictly before the close date are counted; the query
                    // returns one row whose C column holds the count.
                    obj = connect.Parent.InitObject(
                        "SELECT COUNT(*) AS C FROM BBooking WHERE IsCertified=0 AND DealDate<" +
                        SQLDate(get_ParamsValue(Params, new string[] { "CloseDate" })), "", "", "",
                        SAFRecordSetType.rstManual);
                    errLine = 42;
                    if (Conversions.ToInteger(obj.get_Field("C")) > 0)
                    {
                        errLine = 43;
                        // The user must agree to certify; answering No ends the close with false
                        // and leaves Booking's fixed date unchanged.
                        if (CallBack.MsgBox(77,
                                SStr(safStrings.str_askCertifyBookings, SStr(str),
                                    Conversions.ToString(get_ParamsValue(Params, new string[] { "CloseDate" }))
                                ), SAFMsgBoxStyle.mbsYesNo) == SAFMsgBoxResult.mbrYes)
                        {
                            errLine = 44;
                            // This update is run with seTransacted, unlike the GDocument update
                            // further down.
                            connect.ExecuteSQL("UPDATE BBooking SET IsCertified=1 WHERE IsCertified=0 AND DealDate<" + 
                                             SQLDate(get_ParamsValue(Params, new string[] { "CloseDate" })), SQLExecuteEnum.seTransacted);
                            errLine = 45;
                            CallBack.Notify(77, enuSAFNotifies.snProcessEnd);
                            errLine = 46;
                        }
                        else
                        {
                            errLine = 47;
                            return result;
                        }

                        errLine = 49;
                    }

                    errLine = 50;
                    obj = null;
                    errLine = 51;
                    // The Booking key is written literally because Params' SystemName may now hold
                    // the last subsystem set by the nested closes.
                    connect.SetOption(0, "DateFixed", "Booking",
                        Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" })).ToOADate(),
                        false);
                    errLine = 52;
                    result = true;
                    errLine = 53;
                    return result;
                }

                errLine = 55;
                // Each subsystem maps to a RefType filter over GDocument and to its display name
                // for prompts; any other SystemName ends the close with false before anything is
                // written.
                if (Operators.CompareString(sysname, "BookingOrder", true) == 0)
                {
                    errLine = 56;
                    where = "RefType = 'BDBookingO'";
                    errLine = 57;
                    str = safStrings.str_systemAccounting;
                    errLine = 58;
                }
                else if (Operators.CompareString(sysname, "Store", true) == 0)
                {
                    errLine = 59;
                    where = "RefType In ('DDCostInvD', 'DDMovement', 'PDReceiptD', 'SDConsignmD')";
                    errLine = 60;
                    str = safStrings.str_systemStore;
                    errLine = 61;
                }
                else if (Operators.CompareString(sysname, "Bank", true) == 0)
                {
                    errLine = 62;
                    where = "RefType = 'VDVoucher'";
                    errLine = 63;
                    str = safStrings.str_systemBank;
                    errLine = 64;
                }
                else if (Operators.CompareString(sysname, "CapitalAssets", true) == 0)
                {
                    errLine = 65;
                    where = "RefType = 'CADocument'";
                    errLine = 66;
                    str = safStrings.str_systemCA;
                    errLine = 67;
                }
                else if (Operators.CompareString(sysname, "Purchase", true) == 0)
                {
                    errLine = 68;
                    where = "RefType In ('PDOrder','PDInvoice','GDDraft')";
                    errLine = 69;
                    str = safStrings.str_systemPurchase;
                    errLine = 70;
                }
                else if (Operators.CompareString(sysname, "Sales", true) == 0)
                {
                    errLine = 71;
                    where = "RefType In ('SDInvoice','SDOrder','GUDocument')";
                    errLine = 72;
                    str = safStrings.str_systemSales;
                    errLine = 73;
                }
                else if (Operators.CompareString(sysname, "Wages", true) == 0)
                {
                    errLine = 74;
                    where = "RefType In ('WDocument')";
                    errLine = 75;
                    str = safStrings.str_systemWages;
                    errLine = 76;
                }
                else
                {
                    errLine = 77;
                    return result;
                }
                
                errLine = 79;
                errLine = 80;
                // Uncertified documents of this subsystem dated before the close date are counted
                // first, and then the subset with a non-empty DealState; any such reserved
                // document blocks the close with an error box and false.
                obj = connect.Parent.InitObject(
                    "SELECT COUNT(*) AS C FROM GDocument WHERE IsCertified=0 AND DealDate < " +
                    SQLDate(get_ParamsValue(Params, new string[] { "CloseDate" })) + " AND " + where, "", "", "",
                    SAFRecordSetType.rstManual);
                errLine = 81;
                if (Conversions.ToInteger(obj.get_Field("C")) > 0)
                {
                    errLine = 82;
                    reserved = connect.Parent.InitObject(
                        "SELECT COUNT(*) AS C FROM GDocument WHERE IsCertified=0 AND DealState<>'' AND DealDate < " +
                        SQLDate(get_ParamsValue(Params, new string[] { "CloseDate" })) + " AND " + where, "", "",
                        "", SAFRecordSetType.rstManual);
                    errLine = 83;
                    if (Conversions.ToInteger(reserved.get_Field("C")) > 0)
                    {
                        errLine = 84;
                        CallBack.MsgBox(77, SStr(safStrings.str_askExistsReserved), SAFMsgBoxStyle.mbsError);
                        errLine = 85;
                        return result;
                    }

                    errLine = 87;
                    // Declining the certification prompt returns false with nothing written;
                    // agreeing starts a percent-style progress notice around the update.
                    if (CallBack.MsgBox(77,
                            SStr(safStrings.str_askCertifyDocs, SStr(str),
                                Conversions.ToString(get_ParamsValue(Params, new string[] { "CloseDate" }))),
                            SAFMsgBoxStyle.mbsYesNo) == SAFMsgBoxResult.mbrYes)
                    {
                        errLine = 88;
                        CallBack.Notify(77, enuSAFNotifies.snProcessBegin,
                            Parm2: SAFProcessBeginEnum.enProcesPercent);
                        errLine = 89;
                        connect.ExecuteSQL(
                            "UPDATE GDocument SET IsCertified = 1 WHERE IsCertified=0 AND DealDate < " +
                            SQLDate(get_ParamsValue(Params, new string[] { "CloseDate" })) + " AND " + where);
                        errLine = 90;
                        CallBack.Notify(77, enuSAFNotifies.snProcessEnd);
                        errLine = 91;
                    }
                    else
                    {
                        errLine = 92;
                        return result;
                    }

                    errLine = 94;
                    errLine = 95;
                }
                else
                {
                    errLine = 96;
                    // With nothing to certify no prompt is shown and a running-style notice is
                    // begun instead, so both paths reach the fixing step with a process started.
                    CallBack.Notify(77, enuSAFNotifies.snProcessBegin,
                        Parm2: SAFProcessBeginEnum.enProcesRunning);
                    errLine = 97;
                }

                errLine = 98;
                // The fixed date is stored under the subsystem's own name as an OLE day number;
                // the Booking branch reads this value back and compares it on later closes.
                connect.SetOption(0, "DateFixed", sysname,
                    Conversions.ToDate(get_ParamsValue(Params, new string[] { "CloseDate" })).ToOADate(),
                    false);
                errLine = 99;
                // The balance objects get a fresh parameter bag that holds the callback and the
                // close date under the key Date.
                newParams = connect.Parent.newISAFParams();
                errLine = 100;
                set_ParamsValue(newParams, new string[] { "CallBack" }, CallBack);
                errLine = 101;
                set_ParamsValue(newParams, new string[] { "Date" },
                    get_ParamsValue(Params, new string[] { "CloseDate" }));
                errLine = 102;
                // SystemName is read again from Params; nothing in this branch changes it, so it
                // matches the name that chose the where filter.
                sysname = Conversions.ToString(get_ParamsValue(Params, new string[] { "SystemName" }));
                if (Operators.CompareString(sysname, "Store", true) == 0)
                {
                    errLine = 103;
                    className = "DBalanceStore";
                    obj = connect.Parent.NewObject(ref className);
                    errLine = 104;
                    // Store balances are computed by running the ComputeBalance command of a
                    // DBalanceStore object with the new bag.
                    obj.Execute("ComputeBalance", ref newParams, 0);
                    errLine = 105;
                    CallBack.Notify(77, enuSAFNotifies.snProcessEnd);
                    errLine = 106;
                    CallBack.Notify(77, enuSAFNotifies.snProcessEnd);
                }
                else if (Operators.CompareString(sysname, "Bank", true) == 0)
                {
                    errLine = 107;
                    className = "VBalanceBank";
                    obj = connect.Parent.NewObject(ref className);
                    errLine = 108;
                    obj.Execute("ComputeBalance", ref newParams, 0);
                    errLine = 109;
                    CallBack.Notify(77, enuSAFNotifies.snProcessEnd);
                    errLine = 110;
                    className = "VBalanceCash";
                    obj = connect.Parent.NewObject(ref className);
                    errLine = 111;
                    // Date is written again because Execute takes newParams by reference, so the
                    // first computation may have replaced or changed the bag.
                    set_ParamsValue(newParams, new string[] { "Date" },
                        get_ParamsValue(Params, new string[] { "CloseDate" }));
                    errLine = 112;
                    obj.Execute("ComputeBalance", ref newParams, 0);
                    errLine = 113;
                    CallBack.Notify(77, enuSAFNotifies.snProcessEnd);
                }
                else
                {
                    errLine = 114;
                    CallBack.Notify(77, enuSAFNotifies.snProcessEnd);
                    errLine = 115;
                    CallBack.Notify(77, enuSAFNotifies.snProcessEnd);
                    errLine = 116;
                }

                errLine = 117;
                CallBack.Notify(77, enuSAFNotifies.snProcessEnd);
                errLine = 118;
                result = true;
            }
            catch (Exception ex)
            {
                // A failure at any step is recorded with its errLine marker and then cleared, so
                // the method returns false instead of throwing; steps already done, such as a
                // certification update, are not undone.
                ProjectData.SetProjectError(ex, errLine);
                ProjectData.ClearProjectError();
            }

            return result;
        }

        /// <summary>
        /// Writes pBinData to pFileName, replacing any existing file, and returns true on success.
        /// In sBinary mode pBinData must be a byte array; in sString mode it is written as text
        /// through a UTF-8 StreamWriter, which puts a byte-order mark at the start. Any failure,
        /// including a wrong data type, yields false.
        /// </summary>
        public static bool Bin2File(string pFileName, object pBinData, ReadMode ReadMode = ReadMode.sBinary)
        {
            ProjectData.ClearProjectError();
            bool result = default;
            int errLine = 0;
            checked
            {
                try
                {
                    errLine = 1;
                    if (ReadMode == ReadMode.sBinary)
                    {
                        errLine = 2;
                        var data = (byte[])pBinData;
                        errLine = 3;
                        File.WriteAllBytes(pFileName, data);
                        errLine = 4;
                        result = true;
                        errLine = 5;
                    }
                    else if (ReadMode == ReadMode.sString)
                    {
                        errLine = 6;
                        using var writer = new StreamWriter(pFileName, false, Encoding.UTF8);
                        errLine = 7;
                        writer.Write(pBinData);
                        errLine = 8;
                        // Close flushes the text before result is set, so a write failure is
                        // caught while result is still false; if it surfaced only when the using
                        // declaration disposes the writer, true would already have been set.
                        writer.Close();
                        result = true;
                        errLine = 9;
                    }
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex, errLine);
                    ProjectData.ClearProjectError();
                }

                return result;
            }
        }

        /// <summary>
        /// Reads pFileName back as a byte array in sBinary mode or as a string in sString mode, and
        /// returns null on any failure or when ReadMode is neither.
        /// </summary>
        public static object File2Bin(string pFileName, ReadMode ReadMode = ReadMode.sBinary)
        {
            ProjectData.ClearProjectError();
            object result = default;
            int errLine = 0;
            checked
            {
                try
                {
                    errLine = 1;
                    if (ReadMode == ReadMode.sBinary)
                    {
                        errLine = 2;
                        using FileStream stream = File.OpenRead(pFileName);
                        errLine = 3;
                        // The length is narrowed to int inside a checked block, so a file longer
                        // than int.MaxValue bytes throws OverflowException, which the catch turns
                        // into a null result.
                        var bytes = new byte[(int)stream.Length];
                        errLine = 4;
                        stream.Read(bytes, 0, (int)stream.Length);
                        errLine = 5;
                        stream.Close();
                        errLine = 6;
                        result = bytes;
                        errLine = 7;
                    }
                    else if (ReadMode == ReadMode.sString)
                    {
                        errLine = 8;
                        using StreamReader reader = new StreamReader(pFileName, Encoding.Default, true);
                        errLine = 9;
                        result = reader.ReadToEnd();
                        errLine = 10;
                        reader.Close();
                        errLine = 11;
                    }
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex, errLine);
                    ProjectData.ClearProjectError();
                }

                return result;
            }
        }

        /// <summary>
        /// Returns true when linking category CatID to record ID does not clash with a category the
        /// record already has. TableName selects the tables by suffix; for example "Item" uses
        /// ItemCat for categories and ItemCatRel for links, joined through columns IDItem and
        /// IDItemCat.
        /// </summary>
        public static bool CheckCategory(ref ISAFConnect mSAFConnect, string TableName, int ID, int CatID)
        {
            bool result = false;
            ISAFObject clashes = mSAFConnect.Parent.InitObject(
                "SELECT REL.ID FROM " + TableName + "Cat C, " + TableName + "Cat CNew, " + TableName +
                "CatRel REL WHERE REL.ID" + TableName + "=" + Conversions.ToString(ID) + " AND C.ID=REL.ID" + TableName +
                "Cat AND CNew.ID=" + Conversions.ToString(CatID) +
                " AND CNew.Category=C.Category AND CNew.Category<>'' AND NOT(REL.ID" + TableName + "=" +
                Conversions.ToString(ID) + " AND REL.ID" + TableName + "Cat=" + Conversions.ToString(CatID) + ")", "", "",
                "", SAFRecordSetType.rstManual);
            // A clash is any existing link of ID, other than the pair (ID, CatID) itself, to a
            // category whose Category value equals the new one's non-empty value. Re-adding the
            // same category, or adding one with an empty Category, therefore always returns true.
            if (clashes.EOF)
            {
                result = true;
            }

            clashes = null;
            return result;
        }

        /// <summary>
        /// Chooses how Bin2File and File2Bin treat the data: sBinary, the default for both, works
        /// on byte arrays, and sString works on text.
        /// </summary>
        public enum ReadMode
        {
            sBinary,
            sString
        }
    }
}
