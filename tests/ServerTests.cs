/*
 * Runs ClosePeriod against a new SQLite file for each test, with a callback that gives scripted
 * answers. The tests check which rows are certified, which dates are stored under the DateFixed
 * option section, and which texts are shown. The last test calls CheckCategory on tables it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mellaria.SAF.SAFParamsTypeLib;
using Mellaria.SAF.SAFTypeLibNET;
using Mellaria.SAF.ServFunctions;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Mellaria.SAF.Tests
{
    /// <summary>
    /// The host's dialog: answers yes/no questions from a list and records every text shown.
    /// </summary>
    public class TestCallBack : ISAFCallback
    {
        /// <summary>
        /// Answers are used in the order the questions come; one question more than the answers
        /// queued makes Dequeue throw and fails the test.
        /// </summary>
        public readonly Queue<SAFMsgBoxResult> Answers = new Queue<SAFMsgBoxResult>();
        public readonly List<string> Shown = new List<string>();

        public SAFMsgBoxResult MsgBox(int ModuleID, string Text, SAFMsgBoxStyle Style)
        {
            Shown.Add(Text);
            return Style == SAFMsgBoxStyle.mbsYesNo ? Answers.Dequeue() : SAFMsgBoxResult.mbrYes;
        }

        public void Notify(int ModuleID, enuSAFNotifies Notify, object Parm1 = null, object Parm2 = null)
        {
        }
    }

    public class ServerTests : IDisposable
    {
        private static readonly DateTime CloseDate = new DateTime(2026, 12, 31);
        private readonly string mFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly SAFConnect mConnect;
        private readonly TestCallBack mCallBack = new TestCallBack();

        public ServerTests()
        {
            // Opening the connection creates the tables in the new file, so the helpers below can
            // insert rows at once.
            mConnect = new SAFConnect(mFile, SAFLanguageEnum.eEng);
        }

        public void Dispose()
        {
            // Pooled connections keep the file open; clearing them first lets File.Delete remove
            // it.
            SqliteConnection.ClearAllPools();
            File.Delete(mFile);
        }

        /// <summary>
        /// Uses its own connection, binds Values as $p0, $p1 and so on, and returns the first
        /// column of the first row, or null.
        /// </summary>
        private object Sql(string SQL, params object[] Values)
        {
            using (var connection = new SqliteConnection("Data Source=" + mFile))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = SQL;
                for (int c = 0; c < Values.Length; c++)
                {
                    command.Parameters.AddWithValue("$p" + c, Values[c]);
                }

                return command.ExecuteScalar();
            }
        }

        private void AddDocument(string RefType, string DealDate, string DealState = "")
        {
            Sql("INSERT INTO GDocument (RefType, DealDate, DealState) VALUES ($p0, $p1, $p2)", RefType, DealDate,
                DealState);
        }

        /// <summary>
        /// IsCertified of every document in ID order, as one string such as "100".
        /// </summary>
        private object Certified(string Table = "GDocument")
        {
            // Table is joined into the SQL text and is only ever one of the fixed table names.
            // With no rows, group_concat gives NULL.
            return Sql("SELECT group_concat(IsCertified, '') FROM (SELECT IsCertified FROM " + Table +
                       " ORDER BY ID)");
        }

        /// <summary>
        /// Each close opens a new connection on the same file with the given Language, so the
        /// language applies only to that run.
        /// </summary>
        private object Close(string SystemName, SAFLanguageEnum Language, params SAFMsgBoxResult[] Answers)
        {
            foreach (var answer in Answers)
            {
                mCallBack.Answers.Enqueue(answer);
            }

            ISAFParams parameters = new SAFParams();
            parameters.set_Value("SAFConnect", new SAFConnect(mFile, Language));
            parameters.set_Value("SystemName", SystemName);
            parameters.set_Value("CloseDate", CloseDate);
            parameters.set_Value("CallBack", mCallBack);
            return SAFServFunctions.Execute("ClosePeriod", ref parameters);
        }

        private object Close(string SystemName, params SAFMsgBoxResult[] Answers)
        {
            return Close(SystemName, SAFLanguageEnum.eEng, Answers);
        }

        private object LockDate(string SystemName)
        {
            // The date is stored as an OADate double under the system's name, and reads null when
            // nothing is stored.
            return mConnect.GetOption(0, "DateFixed", SystemName, null, false);
        }

        [Fact]
        public void ClosingStoreCertifiesItsEarlierDocumentsAndStoresTheDate()
        {
            AddDocument("DDMovement", "2026-11-01");
            AddDocument("SDInvoice", "2026-11-02");
            AddDocument("DDMovement", "2027-01-05");

            // Only the November DDMovement is certified. The SDInvoice and the January document
            // stay 0, giving "100".
            Assert.Equal(true, Close("Store", SAFMsgBoxResult.mbrYes));
            Assert.Equal("100", Certified());
            Assert.Equal(CloseDate.ToOADate(), LockDate("Store"));
            Assert.Contains("Some store documents before", Assert.Single(mCallBack.Shown));
        }

        [Fact]
        public void AnsweringNoChangesNothing()
        {
            AddDocument("DDMovement", "2026-11-01");

            Assert.Equal(false, Close("Store", SAFMsgBoxResult.mbrNo));
            Assert.Equal("0", Certified());
            Assert.Null(LockDate("Store"));
        }

        [Fact]
        public void ReservedDocumentsBlockTheClose()
        {
            AddDocument("DDMovement", "2026-11-01");
            AddDocument("DDMovement", "2026-11-02", "R");

            // No answers are queued: the reserved document ("R") stops the close before any
            // question is asked.
            Assert.Equal(false, Close("Store"));
            Assert.Equal("There are reserved documents in this period!", Assert.Single(mCallBack.Shown));
            Assert.Equal("00", Certified());
            Assert.Null(LockDate("Store"));
        }

        [Fact]
        public void UnknownSystemFailsAndLockedBookingLeavesSubsystemAlone()
        {
            AddDocument("DDMovement", "2026-11-01");
            Assert.Equal(false, Close("Nothing"));

            // With Booking fixed a day after the close date, closing Store is expected to return
            // true without asking, certifying or storing a date.
            mConnect.SetOption(0, "DateFixed", "Booking", CloseDate.AddDays(1).ToOADate(), false);
            Assert.Equal(true, Close("Store"));
            Assert.Empty(mCallBack.Shown);
            Assert.Equal("0", Certified());
            Assert.Null(LockDate("Store"));
        }

        [Fact]
        public void ClosingBookingClosesEverySubsystemFirst()
        {
            AddDocument("DDMovement", "2026-11-01");
            // One booking falls before the close date and one after it, so the expected flags are
            // "10".
            Sql("INSERT INTO BBooking (DealDate) VALUES ($p0), ($p1)", "2026-10-10", "2027-02-01");

            // The first yes answers the store documents question; the second answers the bookings
            // question, which is Shown[1].
            Assert.Equal(true, Close("Booking", SAFMsgBoxResult.mbrYes, SAFMsgBoxResult.mbrYes));
            Assert.Equal("1", Certified());
            Assert.Equal("10", Certified("BBooking"));
            Assert.Contains("bookings before", mCallBack.Shown[1]);
            foreach (var name in new[]
                     { "Store", "Bank", "Purchase", "Sales", "CapitalAssets", "BookingOrder", "Wages", "Booking" })
            {
                Assert.Equal(CloseDate.ToOADate(), LockDate(name));
            }
        }

        [Fact]
        public void TheQuestionIsInTheConnectionsLanguage()
        {
            AddDocument("DDMovement", "2026-11-01");

            Close("Store", SAFLanguageEnum.eEst, SAFMsgBoxResult.mbrNo);
            // The text of the question follows the language the connection was opened with.
            Assert.StartsWith("Osa lao dokumente enne ", Assert.Single(mCallBack.Shown));
        }

        [Fact]
        public void CheckCategoryFindsASameNamedLinkedCategory()
        {
            Sql("CREATE TABLE CustomerCat (ID INTEGER PRIMARY KEY, Category TEXT)");
            Sql("CREATE TABLE CustomerCatRel (ID INTEGER PRIMARY KEY, IDCustomer INTEGER, IDCustomerCat INTEGER)");
            // Categories 1 and 2 share one name, 3 has its own, and 4 and 5 share the empty name.
            // Customer 7 is linked to 1 and 5.
            Sql("INSERT INTO CustomerCat (ID, Category) VALUES (1, $p0), (2, $p0), (3, $p1), (4, $p2), (5, $p2)",
                "Retail", "Wholesale", "");
            Sql("INSERT INTO CustomerCatRel (IDCustomer, IDCustomerCat) VALUES ($p0, 1), ($p0, 5)", 7);
            ISAFConnect connect = mConnect;

            // False for 2, whose name matches linked category 1. True for 3, whose name no linked
            // category has, and true for 4 even though its empty name matches linked category 5.
            Assert.False(SAFServFunctions.CheckCategory(ref connect, "Customer", 7, 2));
            Assert.True(SAFServFunctions.CheckCategory(ref connect, "Customer", 7, 3));
            Assert.True(SAFServFunctions.CheckCategory(ref connect, "Customer", 7, 4));
        }
    }
}
