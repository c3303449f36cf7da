/*
 * Reads a database file, system name, closing date and optional language from the command line. It
 * puts them, with a console callback, into one parameter set and runs "ClosePeriod" through
 * SAFServFunctions.Execute, printing what it returns. ConsoleCallBack shows every message and
 * waits for input only on yes/no questions.
 */
using System;
using System.Globalization;
using Mellaria.SAF.SAFParamsTypeLib;
using Mellaria.SAF.SAFTypeLibNET;
using Mellaria.SAF.ServFunctions;

namespace Mellaria.SAF.Example
{
    /// <summary>
    /// Does the host's part of closing a period: opens the stand-in connection, fills the
    /// parameters and calls the module's entry.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] Args)
        {
            // With fewer than three arguments the usage is printed and exit code 1 is returned,
            // before any file is opened.
            if (Args.Length < 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- DATABASE SYSTEMNAME CLOSEDATE [LANGUAGE]");
                Console.WriteLine("  CLOSEDATE as yyyy-mm-dd; LANGUAGE eEng (default), eEst or eRus");
                return 1;
            }

            // Enum.Parse is case-sensitive, so a name such as eeng throws instead of showing the
            // usage text.
            var language = Args.Length > 3 ? Enum.Parse<SAFLanguageEnum>(Args[3]) : SAFLanguageEnum.eEng;
            ISAFParams parameters = new SAFParams();
            // SAFParams ignores case in names, but the names must still be the ones that Execute
            // and ClosePeriod read.
            parameters.set_Value("SAFConnect", new SAFConnect(Args[0], language));
            parameters.set_Value("SystemName", Args[1]);
            // A date not in exactly this form throws FormatException.
            parameters.set_Value("CloseDate", DateTime.ParseExact(Args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture));
            parameters.set_Value("CallBack", new ConsoleCallBack());
            Console.WriteLine(SAFServFunctions.Execute("ClosePeriod", ref parameters));
            return 0;
        }
    }

    /// <summary>
    /// The host's dialog in console form.
    /// </summary>
    public class ConsoleCallBack : ISAFCallback
    {
        public SAFMsgBoxResult MsgBox(int ModuleID, string Text, SAFMsgBoxStyle Style)
        {
            Console.WriteLine(Text);
            // Any other style, such as mbsError, is only shown and answered yes without waiting.
            if (Style != SAFMsgBoxStyle.mbsYesNo)
            {
                return SAFMsgBoxResult.mbrYes;
            }

            Console.Write("(y/n) ");
            // Only "y", after trimming and in any case, counts as yes; "yes", an empty line or end
            // of input (null) count as no.
            return Console.ReadLine()?.Trim().ToLowerInvariant() == "y" ? SAFMsgBoxResult.mbrYes : SAFMsgBoxResult.mbrNo;
        }

        public void Notify(int ModuleID, enuSAFNotifies Notify, object Parm1 = null, object Parm2 = null)
        {
            // Parm1 is not printed; Parm2 is appended after a space when it is not null.
            Console.WriteLine(Notify + (Parm2 == null ? "" : " " + Parm2));
        }
    }
}
