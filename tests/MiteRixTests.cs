/*
 * Tests the synchronous MiteRix calls. Each returns a JSON envelope with a status, which is 0 on
 * success, 1 when the SQL fails and 2 when no database is open or the argument is unusable. Row
 * data comes back as a further JSON string in data, which must be parsed again. Database names
 * resolve inside the folder that GetDocumentsPath reports. OpenWithNames is shared with HostTests
 * as their common starting table.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;
using static Setup;
using DB = MiteRix.MiteRix;

public class MiteRixTests
{
    /// <summary>
    /// The table is dropped first so that every run starts with exactly three rows. INTEGER PRIMARY
    /// KEY gives them the ids 1, 2 and 3 for ann, bob and cy.
    /// </summary>
    internal static void OpenWithNames(string file)
    {
        Assert.Equal(0, (int)Envelope(DB.SQLiteOpenDB(file))["status"]);
        DB.SQLiteExecuteSQL("DROP TABLE IF EXISTS t");
        DB.SQLiteExecuteSQL("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT)");
        DB.SQLiteExecuteSQL("INSERT INTO t(name) VALUES ('ann'), ('bob'), ('cy')");
    }

    [Fact]
    public void OpenCreatesTheFileAndCloseClosesIt()
    {
        // The file is deleted first, so the later Exists check shows that SQLiteOpenDB creates it.
        string path = Path.Combine((string)Envelope(DB.GetDocumentsPath())["message"], "open.db");
        File.Delete(path);
        Assert.Equal(0, (int)Envelope(DB.SQLiteOpenDB("open.db"))["status"]);
        Assert.True(File.Exists(path));
        Assert.Equal(0, (int)Envelope(DB.SQLiteCloseDBAsync())["status"]);
        // A second close finds nothing open and gives 2. An empty name gives 2, as does a
        // subfolder that does not exist.
        Assert.Equal(2, (int)Envelope(DB.SQLiteCloseDBAsync())["status"]);
        Assert.Equal(2, (int)Envelope(DB.SQLiteOpenDB(""))["status"]);
        Assert.Equal(2, (int)Envelope(DB.SQLiteOpenDB("no_folder/open.db"))["status"]);
    }

    [Fact]
    public void ExecuteSQLSucceedsFailsOnBadSqlAndErrsWhenClosed()
    {
        DB.SQLiteOpenDB("exec.db");
        Assert.Equal(0, (int)Envelope(DB.SQLiteExecuteSQL("CREATE TABLE IF NOT EXISTS e(id INTEGER PRIMARY KEY, v TEXT)"))["status"]);
        Assert.Equal(0, (int)Envelope(DB.SQLiteExecuteSQL("INSERT INTO e(v) VALUES ('x')"))["status"]);
        Assert.Equal(1, (int)Envelope(DB.SQLiteExecuteSQL("INSERT INTO nowhere VALUES (1)"))["status"]);
        DB.SQLiteCloseDBAsync();
        // With the connection closed the status is 2, which tells it apart from 1 for SQL that ran
        // and failed.
        Assert.Equal(2, (int)Envelope(DB.SQLiteExecuteSQL("SELECT 1"))["status"]);
    }

    [Fact]
    public void StepByStepQueryReadsTheRowsAfterTheReader()
    {
        OpenWithNames("step.db");
        Assert.Equal(0, (int)Envelope(DB.SQLiteQueryOpen("SELECT id, name FROM t ORDER BY id"))["status"]);
        Assert.Equal("2", (string)Envelope(DB.SQLiteQueryGetColumnCount())["message"]);
        // GetNext consumes ann, so GetData reads only the rows after it. That gives a row_count of
        // 2, with key "0" being bob (id 2) and key "1" being cy. After that the reader is
        // exhausted and GetNext gives 1.
        Assert.Equal(0, (int)Envelope(DB.SQLiteQueryGetNext())["status"]);

        var data = JObject.Parse((string)Envelope(DB.SQLiteQueryGetData("name"))["data"]);
        Assert.Equal("id,name", (string)data["column_names"]);
        Assert.Equal(2, (int)data["row_count"]);
        Assert.Equal(2, (int)data["data"]["0"]["id"]);
        Assert.Equal("cy", (string)data["data"]["1"]["name"]);
        Assert.Equal(1, (int)Envelope(DB.SQLiteQueryGetNext())["status"]);
        // QueryClose answers with plain text rather than an envelope, and a second close reports
        // that the query is already closed.
        Assert.Equal("SQLiteQueryClose - SUCCESS", DB.SQLiteQueryClose());

        DB.SQLiteQueryOpen("SELECT id, name FROM t");
        Assert.Equal("SUCCESS - rowCount: 3", (string)Envelope(DB.SQLiteQueryGetRowCount())["message"]);
        DB.SQLiteQueryClose();
        Assert.Equal("SQLiteQueryClose - Faild, already closed", DB.SQLiteQueryClose());
    }

    [Fact]
    public void QuerySelectReturnsEveryRow()
    {
        OpenWithNames("select.db");
        var data = JObject.Parse((string)Envelope(DB.SQLiteQuerySelect("SELECT id, name FROM t ORDER BY id"))["data"]);
        Assert.Equal(3, (int)data["row_count"]);
        Assert.Equal("id,name", (string)data["column_names"]);
        Assert.Equal("bob", (string)data["rows"][1]["name"]);
    }

    [Fact]
    public void TableNamesVersionStorageAndFolder()
    {
        OpenWithNames("misc.db");
        var tables = JObject.Parse((string)Envelope(DB.SQLiteGetAllTableName())["data"]);
        Assert.Equal("t", (string)tables["rows"][0]["name"]);
        // Only the 3.x.y shape of the SQLite version string is checked.
        Assert.Matches(@"^3\.\d+\.\d+", (string)Envelope(DB.SQLiteGetLibVersion())["message"]);

        var storage = Envelope(DB.CheckSystemStorage());
        Assert.Equal(0, (int)storage["status"]);
        // The free storage comes back as a number in the message string, parsed here with the
        // current culture.
        Assert.True(double.Parse((string)storage["message"]) > 0);

        // The folder name stays set for later calls, so the test creates and checks the Other
        // folder and then sets the name back to DoC.
        Assert.Equal("Other", DB.SetDefaultFolderName("Other"));
        string path = (string)Envelope(DB.GetDocumentsPath())["message"];
        Assert.Equal("Other", Path.GetFileName(path));
        Assert.True(Directory.Exists(path));
        DB.SetDefaultFolderName("DoC");
    }
}
