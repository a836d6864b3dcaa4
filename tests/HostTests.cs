/*
 * Tests the background calls of MiteRix and STT, whose results arrive later as events rather than
 * in the return value. A MiteRix call returns an envelope whose message is an id, and the matching
 * event carries in its data a second envelope with the status and rows. The events are read from
 * Runner.Events by id. Because xUnit builds a new instance for each test, the constructor
 * registers the callbacks again before every test.
 */
using System;
using System.Collections.Generic;
using Host;
using Newtonsoft.Json.Linq;
using Xunit;
using static Setup;
using DB = MiteRix.MiteRix;

// The background calls, through the callbacks that the start program registers.
public class HostTests
{
    public HostTests() => Runner.RegisterCallbacks();

    /// <summary>
    /// Each TryTake waits up to 60 seconds. Events that carry another id are taken and dropped, so
    /// a late event from an earlier call cannot satisfy a later one. The loop throws only when no
    /// event at all arrives within a wait.
    /// </summary>
    static IDictionary<string, object> EventFor(string id)
    {
        while (Runner.Events.TryTake(out var map, TimeSpan.FromSeconds(60)))
        {
            if ((string)map["id"] == id) return map;
        }
        throw new TimeoutException("no event for " + id);
    }

    // The envelope that the event of a background MiteRix call carries.
    static JObject EventEnvelope(string returned)
    {
        string id = (string)Envelope(returned)["message"];
        JObject envelope = Envelope((string)EventFor(id)["data"]);
        Assert.Equal(id, (string)envelope["message"]);
        return envelope;
    }

    [Fact]
    public void ExecuteSQLAsyncSendsSuccessOrFail()
    {
        DB.SQLiteOpenDB("async.db");
        // Status 0 is expected for SQL that runs and 1 for SQL that fails, here an insert into a
        // table that does not exist.
        Assert.Equal(0, (int)EventEnvelope(DB.SQLiteExecuteSQLAsync("CREATE TABLE IF NOT EXISTS a(id INTEGER PRIMARY KEY)"))["status"]);
        Assert.Equal(1, (int)EventEnvelope(DB.SQLiteExecuteSQLAsync("INSERT INTO nowhere VALUES (1)"))["status"]);
    }

    [Fact]
    public void QuerySelectAsyncSendsTheRows()
    {
        MiteRixTests.OpenWithNames("select_async.db");
        var data = JObject.Parse((string)EventEnvelope(DB.SQLiteQuerySelectAsync("SELECT id, name FROM t ORDER BY id"))["data"]);
        Assert.Equal(3, (int)data["row_count"]);
        Assert.Equal("cy", (string)data["rows"][2]["name"]);
        // Two result columns that share the name id are expected to give status 2, not rows.
        Assert.Equal(2, (int)EventEnvelope(DB.SQLiteQuerySelectAsync("SELECT id, name AS id FROM t"))["status"]);
    }

    [Fact]
    public void QueryGetDataAsyncSendsIdAndColumnOfEachRow()
    {
        MiteRixTests.OpenWithNames("data_async.db");
        DB.SQLiteQueryOpen("SELECT id, name FROM t ORDER BY id");
        var data = JObject.Parse((string)EventEnvelope(DB.SQLiteQueryGetDataAsync("name"))["data"]);
        DB.SQLiteQueryClose();
        Assert.Equal(3, (int)data["row_count"]);
        // No GetNext runs before this call, so the rows keyed "0" to "2" start at ann; key "1" is
        // bob, whose id is 2.
        Assert.Equal(2, (int)data["data"]["1"]["id"]);
        Assert.Equal("bob", (string)data["data"]["1"]["name"]);
    }

    [Fact]
    public void RecognizeSpeechAsyncSendsTheText()
    {
        // STT returns the bare id rather than an envelope, and its event reports the status as the
        // string "0" under stt_pc_status.
        string id = STT.STT.RecognizeSpeechAsync(SpeechRequest(Speak("hello world"), "en-US"));
        var map = EventFor(id);
        Assert.Equal("stt_pc", map["type"]);
        Assert.Equal("hello world", map["data"]);
        Assert.Equal("0", map["stt_pc_status"]);
    }
}
