// Stand-in for the host's server: a connection over a SQLite file, the application behind it, and
// its objects. Record sets run real queries; business objects only report what they were asked to
// do, since the balances are the host's work and are not rebuilt here.
using System;
using System.Collections.Generic;
using Mellaria.SAF.SAFParamsTypeLib;
using Microsoft.Data.Sqlite;

namespace Mellaria.SAF.SAFTypeLibNET
{
    /// <summary>
    /// A connection over a SQLite file. Creates, where missing, the tables that this project reads
    /// and writes; dates are stored as 'yyyy-mm-dd' text.
    /// </summary>
    public class SAFConnect : ISAFConnect
    {
        private readonly SqliteConnection mConnection;
        private readonly SAFLanguageEnum mLanguage;
        private readonly SAFApplication mApplication;

        public SAFConnect(string DatabaseFile, SAFLanguageEnum Language)
        {
            mConnection = new SqliteConnection("Data Source=" + DatabaseFile);
            mConnection.Open();
            mLanguage = Language;
            mApplication = new SAFApplication(mConnection);
            ExecuteSQL(
                "CREATE TABLE IF NOT EXISTS BBooking (ID INTEGER PRIMARY KEY, DealDate TEXT, " +
                "IsCertified INTEGER NOT NULL DEFAULT 0);" +
                "CREATE TABLE IF NOT EXISTS GDocument (ID INTEGER PRIMARY KEY, RefType TEXT, DealDate TEXT, " +
                "DealState TEXT NOT NULL DEFAULT '', IsCertified INTEGER NOT NULL DEFAULT 0);" +
                "CREATE TABLE IF NOT EXISTS SAFOption (Section TEXT COLLATE NOCASE, Name TEXT COLLATE NOCASE, " +
                "Value, PRIMARY KEY (Section, Name))");
        }

        public ISAFApplication Parent
        {
            get { return mApplication; }
        }

        /// <summary>
        /// scaLanguage, the only attribute, gives the language the connection was opened with.
        /// </summary>
        public object get_Attributes(ISAFConnectAttributeEnum Attribute)
        {
            return mLanguage;
        }

        /// <summary>
        /// The stored value, or Default when none is stored. Scope and PerUser are not kept apart.
        /// </summary>
        public object GetOption(int Scope, string Section, string Name, object Default, bool PerUser)
        {
            var command = OptionCommand("SELECT Value FROM SAFOption WHERE Section = $section AND Name = $name",
                Section, Name);
            object value = command.ExecuteScalar();
            return value == null || value is DBNull ? Default : value;
        }

        public void SetOption(int Scope, string Section, string Name, object Value, bool PerUser)
        {
            var command = OptionCommand(
                "INSERT OR REPLACE INTO SAFOption (Section, Name, Value) VALUES ($section, $name, $value)",
                Section, Name);
            command.Parameters.AddWithValue("$value", Value);
            command.ExecuteNonQuery();
        }

        public void ExecuteSQL(string SQL, SQLExecuteEnum Options = 0)
        {
            var command = mConnection.CreateCommand();
            command.CommandText = SQL;
            if (Options == SQLExecuteEnum.seTransacted)
            {
                using (var transaction = mConnection.BeginTransaction())
                {
                    command.Transaction = transaction;
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
            else
            {
                command.ExecuteNonQuery();
            }
        }

        private SqliteCommand OptionCommand(string SQL, string Section, string Name)
        {
            var command = mConnection.CreateCommand();
            command.CommandText = SQL;
            command.Parameters.AddWithValue("$section", Section);
            command.Parameters.AddWithValue("$name", Name);
            return command;
        }
    }

    /// <summary>
    /// The application behind a SAFConnect.
    /// </summary>
    public class SAFApplication : ISAFApplication
    {
        private readonly SqliteConnection mConnection;

        public SAFApplication(SqliteConnection Connection)
        {
            mConnection = Connection;
        }

        /// <summary>
        /// Runs the query and gives a record set on its first row. The other arguments are not used.
        /// </summary>
        public ISAFObject InitObject(string SQL, string ClassName, string KeyName, string Filter,
            SAFRecordSetType RecordSetType)
        {
            var command = mConnection.CreateCommand();
            command.CommandText = SQL;
            using (var reader = command.ExecuteReader())
            {
                if (!reader.Read())
                {
                    return new SAFObject("RecordSet", null);
                }

                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int c = 0; c < reader.FieldCount; c++)
                {
                    row[reader.GetName(c)] = reader.GetValue(c);
                }

                return new SAFObject("RecordSet", row);
            }
        }

        public ISAFObject NewObject(ref string ClassName)
        {
            return new SAFObject(ClassName, null);
        }

        public ISAFParams newISAFParams()
        {
            return new SAFParams();
        }
    }

    /// <summary>
    /// A record set on one row (EOF without one), or a plain stand-in for a business object of the
    /// class ClassName.
    /// </summary>
    public class SAFObject : ISAFObject
    {
        private readonly string mClassName;
        private readonly Dictionary<string, object> mRow;

        public SAFObject(string ClassName, Dictionary<string, object> Row)
        {
            mClassName = ClassName;
            mRow = Row;
        }

        public bool EOF
        {
            get { return mRow == null; }
        }

        public object get_Field(string Name)
        {
            return mRow[Name];
        }

        /// <summary>
        /// Writes the class, the method and the "Date" it was given to the console.
        /// </summary>
        public void Execute(string Method, ref ISAFParams Params, int Flags)
        {
            Console.WriteLine(mClassName + "." + Method + " Date=" + Params.get_Value("Date"));
        }
    }
}
