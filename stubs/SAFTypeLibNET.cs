// Stand-in for the host's main type library: only the interfaces, members and enum values that
// this project calls.
using Mellaria.SAF.SAFParamsTypeLib;

namespace Mellaria.SAF.SAFTypeLibNET
{
    /// <summary>
    /// The value is the column of the string table that holds the language's texts.
    /// </summary>
    public enum SAFLanguageEnum
    {
        eEng = 3,
        eEst = 4,
        eRus = 5
    }

    public enum ISAFConnectAttributeEnum
    {
        scaLanguage
    }

    public enum SAFRecordSetType
    {
        rstManual
    }

    public enum SAFMsgBoxStyle
    {
        mbsYesNo,
        mbsError
    }

    public enum SAFMsgBoxResult
    {
        mbrYes,
        mbrNo
    }

    public enum SQLExecuteEnum
    {
        seTransacted = 1
    }

    public enum enuSAFNotifies
    {
        snProcessBegin,
        snProcessEnd
    }

    public enum SAFProcessBeginEnum
    {
        enProcesPercent,
        enProcesRunning
    }

    /// <summary>
    /// The host's dialogs and notifications.
    /// </summary>
    public interface ISAFCallback
    {
        SAFMsgBoxResult MsgBox(int ModuleID, string Text, SAFMsgBoxStyle Style);

        void Notify(int ModuleID, enuSAFNotifies Notify, object Parm1 = null, object Parm2 = null);
    }

    /// <summary>
    /// A connection to the host's server and its database.
    /// </summary>
    public interface ISAFConnect
    {
        ISAFApplication Parent { get; }

        object get_Attributes(ISAFConnectAttributeEnum Attribute);

        object GetOption(int Scope, string Section, string Name, object Default, bool PerUser);

        void SetOption(int Scope, string Section, string Name, object Value, bool PerUser);

        void ExecuteSQL(string SQL, SQLExecuteEnum Options = 0);
    }

    /// <summary>
    /// The host application behind a connection.
    /// </summary>
    public interface ISAFApplication
    {
        ISAFObject InitObject(string SQL, string ClassName, string KeyName, string Filter,
            SAFRecordSetType RecordSetType);

        ISAFObject NewObject(ref string ClassName);

        ISAFParams newISAFParams();
    }

    /// <summary>
    /// A query's record set or a business object.
    /// </summary>
    public interface ISAFObject
    {
        bool EOF { get; }

        object get_Field(string Name);

        void Execute(string Method, ref ISAFParams Params, int Flags);
    }
}
