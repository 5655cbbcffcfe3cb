/*
 * Tests the client of the ticketing web service (pcloud) and reservelist.toplacestr against a host
 * started by helpers.start. The host's service holds seed data, which the helpers.start SQL can
 * change. Requests return at once and answer later through the OnSuccess and OnError events, so
 * the tests poll with h.until before asserting. The client has one request channel: currequest
 * stays nonzero while a request is in flight, and the wait panel follows it. The parsing and
 * counting tests build a bare pcloud on a new GameObject and call Engine.End themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class cloudtests
{
    [Fact]
    public void a_busy_channel_answers_minus_one_and_sends_nothing()
    {
        using host h = helpers.start();
        List<string> answers = new List<string>();
        h.cloud.OnSuccess += answers.Add;

        // getshows returns 0 when it takes the channel. While its answer is pending, getrooms gets
        // -1, and getshowdirtycount is expected to return 0.
        Assert.Equal(0, h.cloud.getshows(1, true));
        Assert.NotEqual(0, h.cloud.currequest);
        Assert.True(h.waitpanel.activeSelf);
        Assert.Equal(-1, h.cloud.getrooms(1, true));
        Assert.Equal(0, h.cloud.getshowdirtycount(1, 2));

        // Waits for the first answer, then runs a further 300 ms. If the refused getrooms had gone
        // out, a second answer would have time to arrive and Assert.Single would fail.
        h.until(() => answers.Count > 0, 3000);
        h.run(300);
        Assert.Single(answers);
        Assert.Contains("Cyrano de Bergerac", answers[0]);
        Assert.Equal(0, h.cloud.currequest);
        Assert.False(h.waitpanel.activeSelf);

        // a request with the wait panel hidden takes one off hidewaitpanel
        h.cloud.hidewaitpanel = 1;
        h.cloud.getusers(1);
        Assert.False(h.waitpanel.activeSelf);
        // The counter is read only after the request completes, so the check sees the value left
        // once the channel is released.
        h.until(() => h.cloud.currequest == 0, 2000);
        Assert.Equal(0, h.cloud.hidewaitpanel);
    }

    [Fact]
    public void a_failed_request_raises_the_error_event_on_the_main_thread_in_a_later_frame()
    {
        using host h = helpers.start();
        List<string> errors = new List<string>();
        int thread = Environment.CurrentManagedThreadId, frame = -1;
        // The handler checks each error it receives. It must run on the test's own thread, and in
        // a frame later than the one recorded just before the request. An error raised from a
        // worker thread, or inside the calling frame, fails the test.
        h.cloud.OnError += s => { errors.Add(s); Assert.Equal(thread, Environment.CurrentManagedThreadId); Assert.True(Time.frameCount > frame); };

        // an SQL error on the service: HTTP 500 with its message
        frame = Time.frameCount;
        h.cloud.getreserves2("nosuchcolumn=1", 1, true);
        // Empty right after the call shows that the service's HTTP 500 is not reported
        // synchronously.
        Assert.Empty(errors);
        h.until(() => errors.Count == 1, 2000);
        Assert.Contains("nosuchcolumn", errors[0]);

        // no service at all
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        // Binding port 0 makes the system pick a free port. Stopping the listener right after
        // leaves that port with nothing listening, so the request to it fails to connect.
        l.Start();
        h.cloud.url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
        l.Stop();
        frame = Time.frameCount;
        h.cloud.getsc(1);
        // Still a single error right after the call: the connection failure is also reported in a
        // later frame.
        Assert.Single(errors);
        Assert.True(h.until(() => errors.Count == 2, 5000));
        // A failed request frees the channel as well, so currequest is back to 0.
        Assert.Equal(0, h.cloud.currequest);
    }

    [Fact]
    public void decryptstring_reads_a_ticket_code_and_refuses_others_without_throwing()
    {
        string msg = "";
        // helpers.code encrypts "BT2" + resid + "." + rank, so (12, 3) decrypts to "BT212.3".
        Assert.True(pcloud.DecryptString(helpers.code(12, 3), ref msg));
        Assert.Equal("BT212.3", msg);
        // None of these inputs may throw: empty text, text that is not base64, short valid base64,
        // a 16-character string, and a genuine code with its first four characters cut off.
        foreach (string bad in new[] { "", "not base64!", "AAAA", "1234567890123456", helpers.code(1, 1).Substring(4) })
            Assert.False(pcloud.DecryptString(bad, ref msg));
    }

    [Fact]
    public void getreserves2_with_unpadded_dates_returns_exactly_the_reservations_in_the_range()
    {
        using host h = helpers.start();
        string all = null, some = null;
        h.cloud.OnSuccess += s => { if (all == null) all = s; else some = s; };
        // A condition that is always true fetches every reservation. Parsing it with append false
        // gives the full local list used to compute the expected ids.
        h.cloud.getreserves2("1=1", 1, true);
        h.until(() => all != null, 2000);
        h.cloud.parsereserves(all, false);

        // as stats2 writes them: no zero padding
        DateTime start = DateTime.Today.AddDays(-2), end = DateTime.Today.AddDays(-1).AddHours(23).AddMinutes(59).AddSeconds(59);
        // Parts are concatenated without formatting, so day 3 of a month is written "-3 0:0:0" and
        // not "-03 00:00:00". The service must still compare these as dates.
        string where = "date>='" + start.Year + "-" + start.Month + "-" + start.Day + " 0:0:0' AND date<='" + end.Year + "-" + end.Month + "-" + end.Day + " 23:59:59'";
        List<int> expected = h.cloud.p_reserves.Where(r => r.date >= start && r.date <= end).Select(r => r.id).ToList();
        h.cloud.getreserves2(where, 1, true);
        h.until(() => some != null, 2000);
        h.cloud.parsereserves(some, false);

        // Guards against a vacuous pass, where both lists are empty.
        Assert.NotEmpty(expected);
        // The ids are compared as sequences, so the filtered fetch must also keep the same order.
        Assert.Equal(expected, h.cloud.p_reserves.Select(r => r.id));
    }

    [Fact]
    public void parsereserves_appends_or_replaces()
    {
        pcloud cloud = new GameObject("cloud").AddComponent<pcloud>();
        // Records are '*'-separated, the date is the third field, and the ninth field is the
        // scanned value. Passing false replaces the list and true appends to it.
        cloud.parsereserves("1*2*2026-12-01 20:30:00*Alice*Dupont*0;1*1;1*0;0**web*37$1$0$0\n", false);
        cloud.parsereserves("2*2*2026-12-02 08:05:09*Bruno*Leroy*0*1*0*1$x*guichet*25$2$0$0\n", true);
        Assert.Equal(new[] { 1, 2 }, cloud.p_reserves.Select(r => r.id));
        Assert.Equal(new DateTime(2026, 12, 2, 8, 5, 9), cloud.p_reserves[1].date);
        // The scanned field is kept as given, '$' included.
        Assert.Equal("1$x", cloud.p_reserves[1].scanned);
        cloud.parsereserves("3*4*2026-12-03 10:00:00*Chloé*Lambert*0*1*0**web*25$1$0$0\n", false);
        // With false the list is replaced, so only reservation 3 is left.
        Assert.Equal(3, cloud.p_reserves.Single().id);
        Engine.End();
    }

    static string count(pcloud cloud, string types, string printed, string refunded, bool onlyprinted, bool notrefunded, bool refundedtickets, bool onlyplace, out List<uint> nbs, out List<double> amounts, out List<double> taux)
    {
        nbs = null; amounts = null; taux = null;
        List<uint> sold = null;
        // The refs start null, so toplacestr fills nbs, amounts, taux and sold itself. Only the
        // summary string is returned directly.
        return reservelist.toplacestr(cloud, 2, types, ref nbs, ref amounts, ref taux, ref sold, printed, refunded, onlyprinted, notrefunded, refundedtickets, onlyplace);
    }

    [Fact]
    public void toplacestr_counts_by_the_printed_refunded_and_category_rules()
    {
        pcloud cloud = new GameObject("cloud").AddComponent<pcloud>();
        cloud.p_shows.Add(new pcloud.p_show { id = 2, prices = "Plein tarif:25:0:0:0:0;Tarif enfant:12:0:0:0:0;Repas:18:1:1:0:0", tva = "5.5;20", capacity = "Places:120;Repas:40;Boissons:80" });
        Engine.End();
        // Five tickets by position: the types are indexes into the show's prices, the printed
        // flags are 1 or 0, and only the third ticket (child rate) is refunded.
        const string types = "0;0;1;2;2", printed = "1;0;1;1;1", refunded = "0;0;1;0;0";

        // With only non-refunded tickets counted, ticket 3 drops out. Amounts: 2 × 25 = 50 and 2 ×
        // 18 = 36. taux holds net values: 50 / 1.055 at 5.5% and 36 / 1.2 at 20%.
        Assert.Equal("2 Plein tarif, 2 Repas", count(cloud, types, printed, refunded, false, true, false, false, out List<uint> nbs, out List<double> amounts, out List<double> taux));
        Assert.Equal(new uint[] { 2, 2, 0 }, nbs);
        Assert.Equal(new double[] { 50, 36, 0 }, amounts);
        Assert.Equal(50 / 1.055, taux[0], 6);
        Assert.Equal(36 / 1.2, taux[1], 6);

        // With only printed tickets counted, the unprinted second full-rate ticket drops out: 1
        // Plein tarif.
        Assert.Equal("1 Plein tarif, 2 Repas", count(cloud, types, printed, refunded, true, true, false, false, out nbs, out _, out _));
        // With only refunded, printed tickets counted, the refunded child ticket is the one left.
        Assert.Equal("1 Tarif enfant", count(cloud, types, printed, refunded, true, false, true, false, out nbs, out _, out _));
        // onlyplace leaves out the meal category. Refunded and non-refunded printed tickets both
        // count: one full-rate and one child ticket.
        Assert.Equal("1 Plein tarif, 1 Tarif enfant", count(cloud, types, printed, refunded, true, true, true, true, out nbs, out _, out _));
        Assert.Equal(new uint[] { 2, 0, 0 }, nbs);
        // An out-of-range type and a non-numeric type both count nothing, and no exception is
        // thrown.
        Assert.Equal("", count(cloud, "7;x", "1;1", "0;0", true, true, true, false, out nbs, out _, out _));
    }
}
