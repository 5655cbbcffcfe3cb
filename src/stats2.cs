/*
 * Builds a text report in a TextMeshPro field from data loaded through a `pcloud` object, chosen
 * by a dropdown index and narrowed by show, room and date filters. `Update` debounces requests
 * from `refresh` and starts the `dorefresh` coroutine. That coroutine loads cash-tracking entries,
 * rooms, users and shows in that order, each through the same pattern: subscribe a success/error
 * handler pair, reset an int flag, call the loader, then wait on the flag. It then branches to a
 * transaction list, daily totals, payment-method totals, per-person show lists, or per-show ticket
 * and VAT summaries from `showstatforthesereservesposs`, and can end by launching an external
 * process with JSON files. The `inrefresh` flag stops overlapping runs, and the coroutine clears
 * it on its exit paths.
 */
using System.IO;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using System;
using System.Linq;

/// <summary>
/// Unity component whose public fields are assigned in the inspector. Every report writes only into
/// `results`, and all data lives in the shared `cloud` instance.
/// </summary>
public class stats2 : MonoBehaviour
{
    /// <summary>
    /// Sole output. Each run first shows a placeholder, then later sections either append to it or
    /// replace it entirely (payment-method and per-show reports start with `=`).
    /// </summary>
    public TMP_InputField results;
    /// <summary>
    /// `showfilter` and `roomfilter` match case-insensitive substrings of the show name and the
    /// room short name. The date fields are parsed with the fr-FR culture; an empty or unparseable
    /// date leaves that bound open (`MinValue` or `MaxValue`).
    /// </summary>
    public InputField showfilter, roomfilter, startdatefilter, enddatefilter;
    /// <summary>
    /// The index picks the report. In the code: 3 lists transactions, 7 gives daily totals, 2 gives
    /// payment-method totals, 4/8/9 list per-person shows (9 also writes contracts), 1/5/6/10–14
    /// give per-show ticket statistics, and 0 ends with no result.
    /// </summary>
    public TMP_Dropdown type;

    /// <summary>
    /// Debounce state: `pleaserefresh` marks a pending request, `pleaserefreshtime` stores the tick
    /// count of the latest request, and `inrefresh` is true while `dorefresh` runs, so `Update`
    /// never starts a second coroutine on top of the first.
    /// </summary>
    bool pleaserefresh = false;
    int pleaserefreshtime = 0;
    bool inrefresh = false;
    /// <summary>
    /// Shared data store. `dorefresh` reads its lists (`p_shows`, `p_rooms`, `p_users`,
    /// `p_reserves`, `p_pms`, `p_journaux`) after each load, and the handlers below hook into its
    /// `OnSuccess`/`OnError` events for one request at a time.
    /// </summary>
    public pcloud cloud;

    /// <summary>
    /// Only records the request. Each call moves the timestamp forward, and `Update` starts the
    /// work only once more than 1000 ms have passed since the latest call, so a burst of calls such
    /// as one per keystroke produces a single run.
    /// </summary>
    public void refresh()
    {
        pleaserefresh = true;
        pleaserefreshtime = Environment.TickCount;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Runs only when a start-date field is assigned, and then also expects the end-date field.
        // It fills both with today from 00:00:00 to 23:59:59, formatted with the same fr-FR
        // culture that `dorefresh` uses to parse them, and queues a first refresh.
        if(startdatefilter != null)
        {
            DateTime d = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,0,0,0);
            startdatefilter.text = d.ToString(new System.Globalization.CultureInfo("fr-FR"));
            d = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,23,59,59);
            enddatefilter.text = d.ToString(new System.Globalization.CultureInfo("fr-FR"));
            refresh();
        }
    }

    /// <summary>
    /// One completion flag per load: 0 while pending, 1 after the success handler, -1 after the
    /// error handler. `dorefresh` resets a flag to 0 just before its request, so the following
    /// `WaitUntil` waits for that request's own callback.
    /// </summary>
    int getshowok = 0;
    int getresok = 0;
    int getroomsok = 0;
    int getpeoplesok = 0;
    int getscok = 0;
    int getpmok = 0;
    int gettok = 0;
    /// <summary>
    /// Both objects are hidden at the start of every refresh.
    /// </summary>
    public GameObject suivicaisse;
    public GameObject validatecaisse;

    /// <summary>
    /// Success handler for the show load. Each handler removes both members of its pair from the
    /// events, so a later request of another kind cannot trigger it again. Parsing and sorting
    /// happen before the flag is set, so the waiting coroutine resumes only after `p_shows` has
    /// been updated.
    /// </summary>
    public void ongsok(string s)
    {
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
        cloud.parseshows(s);
        cloud.sortshowbydate();
        getshowok =  1;
    }
    /// <summary>
    /// Error handler for the show load. It logs the message, detaches the pair, and sets the flag
    /// to -1, which makes `dorefresh` stop with an error message.
    /// </summary>
    public void ongserr(string s)
    {
        Debug.LogError("ongserr:" + s);
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
        getshowok = -1;
    }

    /// <summary>
    /// Success handler for reservation loads. It runs once per request, and in the batched path of
    /// `dorefresh` that means once per batch of show ids.
    /// </summary>
    public void ongrok(string s)
    {
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        cloud.parsereserves(s,true);
        getresok = 1;
    }

    /// <summary>
    /// Error handler for reservation loads. The -1 flag either ends a batch loop or is only logged,
    /// depending on where the request came from.
    /// </summary>
    public void ongrerr(string s)
    {
        Debug.LogError("ongrerr: " + s);
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        getresok = -1;
    }

    /// <summary>
    /// Room load success. Rooms must be parsed before shows are filtered, because the room filter
    /// and `fullshowname` look up `p_rooms` by a show's room id.
    /// </summary>
    public void ongrook(string s)
    {
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        cloud.parserooms(s);
        getroomsok = 1;
    }

    /// <summary>
    /// Room load failure: logs, detaches the pair and marks the flag -1, which aborts the refresh.
    /// </summary>
    public void ongroerr(string s)
    {
        Debug.LogError("ongroerr:" + s);
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        getroomsok = -1;
    }

    /// <summary>
    /// Handler for the cash-tracking load, the first request of every refresh.
    /// </summary>
    public void ongscok(string s)
    {
        cloud.OnSuccess -= ongscok;
        cloud.OnError -= ongscerr;
        cloud.parsesc(s);
        getscok = 1;
    }

    /// <summary>
    /// Failure of the first load. The refresh stops before any other data is requested.
    /// </summary>
    public void ongscerr(string s)
    {
        Debug.LogError("ongscerr:" + s);
        cloud.OnSuccess -= ongscok;
        cloud.OnError -= ongscerr;
        getscok = -1;
    }

    /// <summary>
    /// User load handlers, which here parse before detaching. The order does not matter, because
    /// the flag is set last.
    /// </summary>
    public void ongpmok(string s)
    {
        cloud.parsepms(s);
        cloud.OnSuccess -= ongpmok;
        cloud.OnError -= ongpmerr;
        getpmok = 1;
    }

    /// <summary>
    /// Payment-method load failure: the payment report is skipped, but the rest of the run
    /// continues.
    /// </summary>
    public void ongpmerr(string s)
    {
        Debug.LogError("ongpmerr:" + s);
        cloud.OnSuccess -= ongpmok;
        cloud.OnError -= ongpmerr;
        getpmok = -1;
    }
    /// <summary>
    /// Success handler for the user list, which fills `p_users` for the per-person reports and the
    /// contract step.
    /// </summary>
    public void ongpok(string s)
    {
        cloud.parseusers(s);
        cloud.OnSuccess -= ongpok;
        cloud.OnError -= ongperr;
        getpeoplesok = 1;
    }
    /// <summary>
    /// User load failure: aborts the refresh like the other early loads.
    /// </summary>
    public void ongperr(string s)
    {
        Debug.LogError("ongperr:" + s);
        cloud.OnSuccess -= ongpok;
        cloud.OnError -= ongperr;
        getpeoplesok = -1;
    }

    /// <summary>
    /// Transaction-journal handlers, used only by the transactions report.
    /// </summary>
    public void ongtook(string s)
    {
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        cloud.parsejournaux(s);
        gettok = 1;
    }
    public void ongtoerr(string s)
    {
        Debug.LogError("ongtoerr:" + s);
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        gettok = -1;
    }

    /// <summary>
    /// Returns `s` cut or right-padded with spaces to exactly `length` characters, for column
    /// alignment. For example, "Hamlet" with 8 becomes "Hamlet" plus two spaces, and "ABCDEFGHIJ"
    /// with 4 becomes "ABCD".
    /// </summary>
    string padded(string s, int length)
    {
        if (s.Length > length)
            return s.Substring(0, length);
        while (s.Length < length)
            s += " ";
        return s;
    }

    /// <summary>
    /// Coroutine doing the whole refresh; `Update` starts it. It performs the common loads first,
    /// then follows the branch selected by `type.value`. Every `yield return` hands control back to
    /// Unity until a network callback has set the matching flag.
    /// </summary>
    IEnumerator dorefresh()
    {
        suivicaisse.SetActive(false);
        validatecaisse.SetActive(false);
        // If parsing fails the exception is swallowed and the bound stays at `MinValue`, so an
        // invalid date means no lower limit rather than an error.
        DateTime startdate = System.DateTime.MinValue;
        if (startdatefilter.text.Length > 0)
        {
            try
            {
                startdate = DateTime.Parse(startdatefilter.text, new System.Globalization.CultureInfo("fr-FR"));
            }
            catch (Exception)
            {
            }
        }
        // The end bound falls back to `MaxValue` the same way. An end date typed without a time
        // parses to midnight, so shows later that day are excluded.
        DateTime enddate = System.DateTime.MaxValue;
        if (enddatefilter.text.Length > 0)
        {
            try
            {
                enddate = DateTime.Parse(enddatefilter.text, new System.Globalization.CultureInfo("fr-FR"));
            }
            catch (Exception)
            {
            }
        }
        // Placeholder shown while waiting. Branches that append keep it as the first line.
        results.text = "En cours...";


        //============> GET SUIVIS CAISSE

        cloud.OnSuccess += ongscok;
        cloud.OnError += ongscerr;
        // The flag is reset after subscribing and before requesting, so a stale 1 or -1 from an
        // earlier run cannot end the wait early.
        getscok = 0;
        // The loader is called inside the `WaitUntil` predicate, so it is called again every frame
        // until it returns a value of 0 or more. Only then does the second wait start polling the
        // handler flag.
        yield return new WaitUntil(() => cloud.getsc(login.loginowner) >= 0);
        yield return new WaitUntil(() => getscok != 0);
        // Any failure of the four common loads writes an error, clears `inrefresh` so later
        // refreshes can run, and ends the coroutine without trying the remaining loads.
        if (getscok < 0)
        {
            results.text = "Erreur à la récupération de la liste de suivi caisse";
            Debug.LogError("Erreur à la récupération de la liste de suivi caisse");
            inrefresh = false;
            yield break;
        }

        //============> GET ROOMS

        cloud.OnSuccess += ongrook;
        cloud.OnError += ongroerr;
        getroomsok = 0;
        // Same pattern for rooms, with the extra `true` argument. It must finish before shows are
        // filtered by room.
        yield return new WaitUntil(() => cloud.getrooms(login.loginowner,true) >= 0);
        yield return new WaitUntil(() => getroomsok != 0);
        if (getroomsok < 0)
        {
            results.text = "Erreur à la récupération de la liste des salles";
            Debug.LogError("Erreur à la récupération de la liste des salles");
            inrefresh = false;
            yield break;
        }

        //============> GET PEOPLES
        cloud.OnSuccess += ongpok;
        cloud.OnError += ongperr;
        getpeoplesok = 0;
        // Users are loaded even for reports that never read them.
        yield return new WaitUntil(() => cloud.getusers(login.loginowner) >= 0);
        yield return new WaitUntil(() => getpeoplesok != 0);
        if (getpeoplesok < 0)
        {
            results.text = "Erreur à la récupération de la liste des équipiers";
            Debug.LogError("Erreur à la récupération de la liste des équipiers");
            inrefresh = false;
            yield break;
        }

        //============> GET SHOWS

        cloud.OnSuccess += ongsok;
        cloud.OnError += ongserr;
        getshowok = 0;
        // Shows are loaded last. Every later branch filters `p_shows`, which `ongsok` has just
        // re-parsed and sorted.
        yield return new WaitUntil(() => cloud.getshows(login.loginowner,true) >= 0);
        yield return new WaitUntil(() => getshowok != 0);
        if (getshowok < 0)
        {
            results.text = "Erreur à la récupération de la liste des spectacles";
            Debug.LogError("Erreur à la récupération de la liste des spectacles");
            inrefresh = false;
            yield break;
        }

        // Transactions report: it appends one line per journal entry whose timestamp is within the
        // inclusive date range. The show and room filters are not applied here, and the branch
        // always ends the coroutine.
        if (type.value == 3) // transactions
        {
            cloud.OnSuccess += ongtook;
            cloud.OnError += ongtoerr;
            gettok = 0;
            yield return new WaitUntil(() => cloud.gettransactions(login.loginowner,true) >= 0);
            yield return new WaitUntil(() => gettok != 0);
            if (gettok < 0)
            {
                // The error replaces the placeholder, so only the two red lines remain.
                results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des transactions</color>";
                Debug.LogError("Erreur à la récupération de la liste des transactions");
                results.text += "\n<color=#ff0000ff>Terminé avec erreur</color>";
            }
            else
            {
                for (int i = 0; i < cloud.p_journaux.Count; i++)
                {
                    if (cloud.p_journaux[i].timestamp >= startdate && cloud.p_journaux[i].timestamp <= enddate)
                    {
                        results.text += "\nid=" + cloud.p_journaux[i].id + " date&heure=" + cloud.p_journaux[i].timestamp.ToString(new System.Globalization.CultureInfo("fr-FR")) + " ht=" + cloud.p_journaux[i].ht + " %tva=" + cloud.p_journaux[i].ttva + " tva=" + cloud.p_journaux[i].tva + " ttc=" + cloud.p_journaux[i].ttc + " paiement=" + cloud.p_journaux[i].mp + " spectacle=" + cloud.p_journaux[i].spectacle + " raison=" + cloud.p_journaux[i].reason;
                    }
                }
            }
            inrefresh = false;
            yield break;
        }
        // State shared by the later branches. `showidsclause` holds a query fragment like "showid
        // IN (12,15,20)". `showids` and `showposs` hold the ids and list positions of the selected
        // shows, in the same order.
        string showidsclause = "";
        List<int> showposs = new List<int>();
        List<int> showids = new List<int>();
        double bigtotalafacturer = 0;
        double bigtotalht = 0;
        double bigtotalttc = 0;
        double bigtotaltva = 0;
        double bigtotaldroitsdauteur = 0;
        double bigtotalastpcnv = 0;
        int bigtotalnbplaces = 0;
        // `bigtotalttvas` and `bigtotaltvas` are parallel lists: a VAT rate and the VAT amount
        // summed for that rate over all shows.
        List<double> bigtotalttvas = new List<double>();
        List<double> bigtotaltvas = new List<double>();
        int bigtotalnbrepas = 0;
        int bigtotalnbboissons = 0;
        double bigtotalrepasht = 0;
        double bigtotalboissonsht = 0;
        // Daily-turnover report. It loads the reservations dated within the range once, then walks
        // day by day and sums the TTC amount and the seat count for each day.
        if (type.value == 7) // chiffre d'affaire jour par jour
        {
            // The bounds are widened to whole days. An open start becomes midnight of the first
            // possible date and an open end becomes 23:59:59 of the last, and both are replaced
            // later from the data.
            DateTime startcountdate = new DateTime(startdate.Year, startdate.Month, startdate.Day, 0, 0, 0);
            DateTime enddateday = new DateTime(enddate.Year, enddate.Month, enddate.Day, 23, 59, 59);
            showidsclause = "";
            // Shows are narrowed only when a filter has text. Otherwise no showid condition is
            // added and every reservation in the date range counts.
            if(showfilter.text.Length > 0 || roomfilter.text.Length > 0)
            {
                for (int i = 0; i < cloud.p_shows.Count; i++)
                {
                    if (showfilter.text.Length > 0 && cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase) < 0) continue;
                    // The position from `getroomposfromid` is used directly as an index, so every
                    // show must reference a loaded room.
                    if (roomfilter.text.Length > 0 && cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase) < 0) continue;
                    showids.Add(cloud.p_shows[i].id);
                    showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));
                    if(showidsclause.Length==0)
                        showidsclause = "showid IN (";
                    else
                        showidsclause += ",";
                    showidsclause+= cloud.p_shows[i].id;
                }
                // The filters matched no show, so the coroutine stops without querying
                // reservations.
                if(showids.Count == 0)
                {
                    results.text += "\nAucun résultat!";
                    inrefresh = false;
                    yield break;
                }
                showidsclause+=")";
            }
            
            // `p_reserves` is emptied before the request, so the daily loop sees only reservations
            // from this query.
            cloud.p_reserves = new List<pcloud.p_reserve>();
            cloud.OnSuccess += ongrok;
            cloud.OnError += ongrerr;
            getresok = 0;
            // Date condition built from unpadded components, formatted as Y-M-D H:M:S. A
            // single-digit month or an hour of zero appears as a single digit, e.g. "0:0:0".
            string where = "date>=" + "'" + startcountdate.Year + "-" + startcountdate.Month + "-" + startcountdate.Day + " " + startcountdate.Hour + ":" + startcountdate.Minute + ":" + startcountdate.Second + "'" + " AND date<=" + "'" + enddateday.Year + "-" + enddateday.Month + "-" + enddateday.Day + " " + enddateday.Hour + ":" + enddateday.Minute + ":" + enddateday.Second + "'";
            if (showidsclause.Length > 0)
                where += " AND " + showidsclause;
            // The lambda reads `where` each frame. It is not changed after this point, so every
            // retry sends the same condition.
            yield return new WaitUntil(() => cloud.getreserves2(where, login.loginowner,true) >= 0);
            yield return new WaitUntil(() => getresok != 0);
            // Failure here is only logged: `results` keeps its placeholder, and the coroutine ends
            // with `inrefresh` cleared.
            if (getresok < 0)
            {
                Debug.LogError("Erreur à la récupération de la liste des réservations");
                inrefresh = false;
                yield break;
            }
            // With no usable start date, counting starts at the day of the earliest loaded
            // reservation, or today when there is none.
            if (startdate == DateTime.MinValue) // date vide ou invalide : du jour de la première réservation
                startcountdate = cloud.p_reserves.Count > 0 ? cloud.p_reserves.Min(r => r.date).Date : DateTime.Today;
            // With no usable end date, counting ends after the day of the latest reservation. The
            // day after it is used because the loop runs only while the start is before this
            // bound.
            if (enddate == DateTime.MaxValue) // jusqu'au jour de la dernière
                enddate = cloud.p_reserves.Count > 0 ? cloud.p_reserves.Max(r => r.date).Date.AddDays(1) : DateTime.Today;
            // Each window runs from one midnight to the next, both bounds included. This replaces
            // the 23:59:59 value computed above.
            enddateday = startcountdate + new TimeSpan(24, 0, 0);
            // One pass per day. With a start date of D and an end date of D+2 at 23:59:59, the
            // windows start at D, D+1 and D+2; the next start, D+3 at midnight, is not before the
            // end, so the loop stops.
            while (startcountdate<enddate)
            {
                int nb = 0;
                double amount = 0;
                List<int> reserves = new List<int>();
                List<uint> totalnbs = new List<uint>();
                List<double> totalamounts = new List<double>();
                // Three category slots are prepared, and `showstatforthesereservesposs` adds into
                // them by index. Slot 0 is read below as the seat count.
                for (int j = 0; j < 3; j++)
                {
                    totalamounts.Add(0);
                    totalnbs.Add(0);
                }
                // The category labels come from the capacity of the first show in `p_shows`,
                // whatever the filter. They must list at least as many categories as are sold, or
                // the label lookup in the stats method goes out of range.
                string[] catandcaps = reservelist.getcapacity(cloud, cloud.p_shows[0].id).Split(';');
                // Collects the list positions of the reservations whose date falls inside the
                // current window.
                for (int i = 0; i < cloud.p_reserves.Count; i++)
                {
                    if (cloud.p_reserves[i].date >= startcountdate && cloud.p_reserves[i].date <= enddateday)
                        reserves.Add(cloud.getreserveposfromid(cloud.p_reserves[i].id));
                }
                double totalht = 0;
                double totalttc = 0;
                double totaltva = 0;
                double afacturerpartage50 = 0;
                double retmontantdroitdauteur;
                double retmontantastpcnv;
                List<double> ttva = new();
                List<double> tva = new();
                // Days without reservations skip the computation and print zero for both figures.
                if (reserves.Count > 0)
                    showstatforthesereservesposs(ref ttva, ref tva, out totaltva, out totalttc, out afacturerpartage50, out totalht, reserves, ref totalnbs, ref totalamounts,catandcaps, out retmontantdroitdauteur, out retmontantastpcnv);
                amount += totalttc;
                // Only category 0 (seats) is counted, truncated from `uint` to `int`.
                nb += (int)totalnbs[0];
                bigtotalttc += amount;
                bigtotalnbplaces += nb;
                if (type.value != 10 && type.value != 11)
                {
                    results.text += "\n<color=black>" + startcountdate.ToString("D");
                    results.text += " Montant TTC=" + amount + ", Nb places=" + nb;
                    results.text += "</color>";
                }
                // Both window bounds move forward by exactly 24 hours together, keeping the window
                // one day wide.
                startcountdate += new TimeSpan(24, 0, 0);
                enddateday += new TimeSpan(24, 0, 0);
            }
            // Grand totals of TTC and seats over every printed day.
            if (type.value != 10 && type.value != 11)
            {
                results.text += "\n<color=blue>Total: ";
                results.text += " Montant TTC=" + bigtotalttc + ", Nb places=" + bigtotalnbplaces;
                results.text += "</color>";
            }
            inrefresh = false;
            yield break;
        }
        

        // One entry per person with a cachet-type contract, filled by the per-person reports and
        // used by the contract-generation step.
        List<contrat> contrats = new List<contrat>();
        //reserves
        cloud.p_reserves = new List<pcloud.p_reserve>();
        // Show ids are sent in batches of 20. With 45 matching shows, two full batches are
        // requested inside the loop and a last batch of 5 after it.
        uint maxshowperrequest = 20;
        uint nbrequest = 0;
        for (int i = 0; i < cloud.p_shows.Count; i++)
        {
            // For any index outside this list, the show date range is not applied. The other
            // filters still apply.
            bool unlistedtype = type.value != 0 &&type.value != 1 && type.value != 2 && type.value != 4 && type.value != 5 && type.value != 6 && type.value != 8 && type.value != 9 && type.value != 10 && type.value != 11 && type.value != 12 && type.value != 13 && type.value != 14;
            // Index 13 keeps only shows whose status contains "cachet", and index 14 keeps only
            // those whose status does not.
            if (type.value == 13 && cloud.p_shows[i].status.IndexOf("cachet") < 0) continue;
            if (type.value == 14 && cloud.p_shows[i].status.IndexOf("cachet") >= 0) continue;
            if (!unlistedtype && (cloud.p_shows[i].dt < startdate || cloud.p_shows[i].dt > enddate)) continue;
            if (showfilter.text.Length>0 && cloud.p_shows[i].showname.IndexOf(showfilter.text,StringComparison.OrdinalIgnoreCase)<0)continue;
            if (roomfilter.text.Length>0 && cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text,StringComparison.OrdinalIgnoreCase)<0)continue;
            // Skips a show id already selected, so repeated entries in `p_shows` are counted once.
            if (showids.Contains(cloud.p_shows[i].id))continue;
            showids.Add(cloud.p_shows[i].id);
            showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));
            if(showidsclause.Length==0)
                showidsclause = "showid IN (";
            else
                showidsclause += ",";
            showidsclause+= cloud.p_shows[i].id;
            // When the batch is full, the clause is closed and sent. The lambda reads
            // `showidsclause` each frame, and the variable is cleared only after both waits
            // finish, so every retry sends this batch.
            if(++nbrequest>= maxshowperrequest)
            {
                showidsclause+=")";
                cloud.OnSuccess += ongrok;
                cloud.OnError += ongrerr;
                getresok = 0;
                yield return new WaitUntil(() => cloud.getreserves2(showidsclause,login.loginowner,true) >= 0);
                yield return new WaitUntil(() => getresok != 0);
                // A failed batch ends the show loop with `getresok` at -1. The shows selected so
                // far stay in `showposs`.
                if (getresok < 0)
                {
                    Debug.LogError("Erreur à la récupération de la liste des réservations");
                    break;
                }
                nbrequest=0;
                showidsclause = "";
            }
        }
        // Index 0, or no matching show, ends here. For index 0 the batched reservation requests
        // above have already run.
        if (type.value == 0 || showids.Count == 0)
        {
            results.text += "\nAucun résultat!";
            inrefresh = false;
            yield break;
        }
        // Sends the last partial batch. When the count was an exact multiple of 20, the clause is
        // empty and no extra request is made.
        if(showidsclause.Length > 0)
        {
            showidsclause+=")";
            cloud.OnSuccess += ongrok;
            cloud.OnError += ongrerr;
            getresok = 0;
            yield return new WaitUntil(() => cloud.getreserves2(showidsclause,login.loginowner,true) >= 0);
            yield return new WaitUntil(() => getresok != 0);
        } else if(showidsclause.Length > 0)
        {
            getresok = 1;
        }
        // A reservation failure is only logged. No report is built, and the contract step below
        // still runs.
        if (getresok < 0)
        {
            Debug.LogError("Erreur à la récupération de la liste des réservations");
        }
        else
        {
            // Per-person reports. The `peoples` field of a show is a ';'-separated list of
            // ':'-separated entries with at least 5 fields: field 0 is a user id, field 1 a
            // contract code, field 2 an amount shown in the report, and field 3 compared with
            // "Comédien".
            if (type.value == 4 || type.value == 8 || type.value == 9)
            {
                List<int> peopleids = new List<int>();
                for (int i = 0; i < showposs.Count; i++)
                {
                    int showpos = showposs[i];
                    if (cloud.p_shows[showpos].peoples.Length > 0)
                    {
                        string[] components = cloud.p_shows[showpos].peoples.Split(';');
                        foreach (string comp in components)
                        {
                            string[] spec = comp.Split(':');
                            if (spec.Length < 5) continue;
                            if (!int.TryParse(spec[0], out int id)) continue;
                            int pos = cloud.getuserposfromid(id);
                            if (pos < 0 || pos >= cloud.p_users.Count) continue;
                            if (!int.TryParse(spec[1], out int contrat)) continue;
                            // Only contract codes 0, 1, 2, 4, 5, 6 and 7 are kept. People are
                            // listed in the order of their first accepted entry, and each appears
                            // once.
                            if (contrat != 0 && contrat != 1 && contrat != 2 && contrat != 4 && contrat != 5 && contrat != 6 && contrat != 7) continue;
                            if (peopleids.Contains(id))continue;
                            peopleids.Add(id);
                        }
                    }
                }
                // For each person, every selected show is scanned again and the entries with that
                // person's id are printed. A person listed in several shows therefore gets one
                // line per show.
                for (int k = 0; k < peopleids.Count; k++)
                {
                    double totheurespershow = 0;
                    double totcachets = 0;
                    // Date of the last show that earned code-6 hours. A second code-6 show on the
                    // same calendar day adds 0 hours.
                    int lastday = -1, lastmonth = -1, lastyear = -1;
                    int pos = cloud.getuserposfromid(peopleids[k]);
                    if (type.value == 8 || type.value == 9)
                    {
                        results.text += "\n\n" + (k + 1) + " " + cloud.p_users[pos].firstname + " " + cloud.p_users[pos].lastname ;
                    }
                    else
                    {
                        results.text += "\n\n<color=black>" + (k + 1) + " " + cloud.p_users[pos].firstname + " " + cloud.p_users[pos].lastname + "</color>";
                    }
                    for (int i = 0; i < showposs.Count; i++)
                    {
                        int showpos = showposs[i];
                        if (cloud.p_shows[showpos].peoples.Length > 0)
                        {
                            string[] components = cloud.p_shows[showpos].peoples.Split(';');
                            foreach (string comp in components)
                            {
                                string[] spec = comp.Split(':');
                                if (spec.Length < 5) continue;
                                if (!int.TryParse(spec[0], out int id)) continue;
                                if (id != peopleids[k]) continue;
                                // Index 4 prints the show and a description of the contract code.
                                // Codes 0 and 5 show a percentage, 1 a flat fee, 2/6/7 a cachet,
                                // and 4 a cachet grouped with the previous one.
                                if (type.value == 4)
                                {
                                    results.text += "\n<color=blue>" + cloud.p_shows[showpos].showname + " " + cloud.p_shows[showpos].dt.ToString(new System.Globalization.CultureInfo("FR-fr")) + "</color>";
                                    pos = cloud.getuserposfromid(id);
                                    if (pos >= 0 && pos < cloud.p_users.Count)
                                    {
                                        // An unparsable code skips to the next entry. Any printing
                                        // for it stops after the show header.
                                        if (!int.TryParse(spec[1], out int contrat)) continue;
                                        if (contrat == 0)
                                            results.text += "\n<color=purple>%(" + spec[2] + ")</color>";
                                        if (contrat == 1)
                                            results.text += "\n<color=purple>Forfait " + spec[2] + "€</color>";
                                        if (contrat == 2)
                                            results.text += "\n<color=purple>Cachet " + spec[2] + "€</color>";
                                        if (contrat == 4)
                                            results.text += "\n<color=purple>Groupé avec cachet précédent " + spec[2] + "€</color>";
                                        if (contrat == 5)
                                            results.text += "\n<color=purple>%(" + spec[2] + ")</color>";
                                        if (contrat == 6)
                                            results.text += "\n<color=purple>Cachet " + spec[2] + "€</color>";
                                        if (contrat == 7)
                                            results.text += "\n<color=purple>Cachet " + spec[2] + "€</color>";
                                    }
                                }
                                // Indexes 8 and 9 print fixed-width columns: show name 30,
                                // internal id 20, room name 20, date 30 and hours 7. A missing
                                // room leaves a blank column.
                                if (type.value == 8 || type.value == 9)
                                {
                                    results.text += "\n" + padded(cloud.p_shows[showpos].showname, 30);
                                    results.text += " " + padded(cloud.p_shows[showpos].internalid, 20);
                                    string roomname = "";
                                    int roompos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
                                    if (roompos >= 0)
                                        roomname = cloud.p_rooms[roompos].name;
                                    results.text += " " + padded(roomname, 20);
                                    results.text += " " + padded(cloud.p_shows[showpos].dt.ToString(new System.Globalization.CultureInfo("FR-fr")), 30);
                                    pos = cloud.getuserposfromid(id);
                                    double heures = 0;
                                    double montantcachet = 0;
                                    if (pos >= 0 && pos < cloud.p_users.Count)
                                    {
                                        // If parsing fails the code is 0, so the entry is treated
                                        // as a percentage contract.
                                        int.TryParse(spec[1], out int contrattype);
                                        // Code 2 counts 6 hours and 0.5 cachet per show. It finds
                                        // or creates the person's `contrat`, whose type is 0 when
                                        // field 3 is "Comédien" and 1 otherwise. The type is set
                                        // once, from the first matching entry.
                                        if (contrattype == 2)
                                        {
                                            heures = 6;
                                            montantcachet = 0.5;
                                            int posc;
                                            for (posc = 0; posc < contrats.Count; posc++)
                                            {
                                                if (contrats[posc].peopleid == cloud.p_users[pos].id)
                                                    break;
                                            }
                                            if (posc == contrats.Count)
                                            {
                                                contrat cc = new contrat();
                                                cc.peopleid = cloud.p_users[pos].id;
                                                cc.showids = new List<int>();
                                                cc.heurespershows = new List<double>();
                                                cc.type = spec[3] == "Comédien" ? 0 : 1;
                                                contrats.Add(cc);
                                            }
                                            // Show id and hours are appended together, so
                                            // `showids[k]` and `heurespershows[k]` describe the
                                            // same show.
                                            contrats[posc].showids.Add(cloud.p_shows[showpos].id);
                                            contrats[posc].totalcachets += montantcachet;
                                            contrats[posc].totalheures += heures;
                                            contrats[posc].heurespershows.Add(heures);
                                        }
                                        else
                                        if (contrattype == 6)
                                        {
                                            if (lastday != cloud.p_shows[showpos].dt.Day || lastmonth != cloud.p_shows[showpos].dt.Month || lastyear != cloud.p_shows[showpos].dt.Year)
                                            {
                                                lastday = cloud.p_shows[showpos].dt.Day;
                                                lastmonth = cloud.p_shows[showpos].dt.Month;
                                                lastyear = cloud.p_shows[showpos].dt.Year;
                                                heures = 4;
                                            }
                                            int posc;
                                            for (posc = 0; posc < contrats.Count; posc++)
                                            {
                                                if (contrats[posc].peopleid == cloud.p_users[pos].id)
                                                    break;
                                            }
                                            if (posc == contrats.Count)
                                            {
                                                contrat cc = new contrat();
                                                cc.peopleid = cloud.p_users[pos].id;
                                                cc.showids = new List<int>();
                                                cc.heurespershows = new List<double>();
                                                cc.type = spec[3] == "Comédien" ? 0 : 1;
                                                contrats.Add(cc);
                                            }
                                            contrats[posc].showids.Add(cloud.p_shows[showpos].id);
                                            contrats[posc].totalcachets += montantcachet;
                                            contrats[posc].totalheures += heures;
                                            contrats[posc].heurespershows.Add(heures);
                                        }
                                        else
                                        if (contrattype == 7)
                                        {
                                            heures = 3;

                                            int posc;
                                            for (posc = 0; posc < contrats.Count; posc++)
                                            {
                                                if (contrats[posc].peopleid == cloud.p_users[pos].id)
                                                    break;
                                            }
                                            if (posc == contrats.Count)
                                            {
                                                contrat cc = new contrat();
                                                cc.peopleid = cloud.p_users[pos].id;
                                                cc.showids = new List<int>();
                                                cc.heurespershows = new List<double>();
                                                cc.type = spec[3] == "Comédien" ? 0 : 1;
                                                contrats.Add(cc);
                                            }
                                            contrats[posc].showids.Add(cloud.p_shows[showpos].id);
                                            contrats[posc].totalcachets += montantcachet;
                                            contrats[posc].totalheures += heures;
                                            contrats[posc].heurespershows.Add(heures);
                                        }
                                        // The hours column stays blank when no hours were counted,
                                        // for example on a second code-6 show on the same day.
                                        if (contrattype == 2 || contrattype == 6 || contrattype == 7)
                                        {
                                            results.text += " " + padded(heures == 0 ? "" : heures.ToString("0.00 H"), 7);
                                            totheurespershow += heures;
                                            totcachets += montantcachet;                                        
                                        }
                                        else
                                        {
                                            // Other codes get a label instead of hours: 0 gives
                                            // "%", 1 gives "forfait", and 5 gives the last label.
                                            // Code 4 prints no column.
                                            if (contrattype == 0)
                                                results.text += " " + padded("%", 7);
                                            else
                                            if (contrattype == 1)
                                                results.text += " " + padded("forfait", 7);
                                            else
                                                if (contrattype == 5 || contrattype == 6 || contrattype == 7)
                                                    results.text += " " + padded("% d100%", 7);
                                        }
                                    }
                                }
                            }
                        }		
                    }
                    // Per-person totals appear only when positive, so people with only percentage
                    // or flat-fee entries get no total line.
                    if (totheurespershow > 0)
                        results.text += "\nHeures totales: " + totheurespershow.ToString("0.00");
                    if (totcachets > 0)
                        results.text += "\nTotal cachets: " + totcachets.ToString("0.0");
                }
            }

            // Payment-method report: it loads the methods, then splits each show's payments by
            // method.
            if (type.value == 2)
            {
                //============> GET PAYMENT METHOD

                getpmok = 0;
                yield return new WaitUntil(() => cloud.getpms(login.loginowner) >= 0);
                cloud.OnSuccess += ongpmok;
                cloud.OnError += ongpmerr;
                yield return new WaitUntil(() => getpmok != 0);
                if (getpmok < 0)
                {
                    Debug.LogError("Erreur à la récupération de la liste des méthodes de paiement");
                }
                else
                {
                    // `bigtotal` is indexed like `p_pms` and sums every show, while `total` below
                    // holds one show.
                    double[] bigtotal = new double[cloud.p_pms.Count];
                    double totaltotal = 0;
                    // Replaces the placeholder and any earlier text with the show count.
                    results.text = showposs.Count + " spectacle(s)\n";
                    for (int i = 0; i < showposs.Count; i++)
                    {

                        results.text += "\n\n<color=black>" + (i + 1) + " " + fullshowname(showposs[i]) + "</color>";

                        List<int> reserveposs = new List<int>();
                        List<uint> totalnbs = new List<uint>();
                        List<double> totalamounts = new List<double>();
                        string capacity = reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id);
                        string[] catandcaps = capacity.Split(';');
                        // A show with an empty capacity string gets a header and nothing else.
                        if (capacity.Length > 0)
                        {
                            for (int j = 0; j < catandcaps.Length; j++)
                            {
                                totalamounts.Add(0);
                                totalnbs.Add(0);
                            }
                            for (int j = 0; j < cloud.p_reserves.Count; j++)
                            {
                                if (cloud.p_shows[showposs[i]].id == cloud.p_reserves[j].showid)
                                    reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[j].id));
                            }
                            double[] total = new double[cloud.p_pms.Count];
                            double showtotal = 0;
                            // Warns once per show when two different reservations of it have the
                            // same non-empty origin and the same `types`. Setting `ii` to the end
                            // also leaves the outer loop.
                            for (int ii = 0; ii < reserveposs.Count; ii++)
                            {
                                if (cloud.p_reserves[reserveposs[ii]].origin.Length == 0)
                                    continue;
                                if (cloud.p_reserves[reserveposs[ii]].showid != cloud.p_shows[showposs[i]].id)
                                    continue;
                                for (int iii = 0; iii < reserveposs.Count; iii++)
                                {
                                    if (ii == iii) continue;
                                    if (cloud.p_reserves[reserveposs[ii]].types != cloud.p_reserves[reserveposs[iii]].types) continue;
                                    if (cloud.p_reserves[reserveposs[iii]].showid != cloud.p_shows[showposs[i]].id) continue;
                                    if (cloud.p_reserves[reserveposs[ii]].origin != cloud.p_reserves[reserveposs[iii]].origin) continue;
                                    results.text += "\n\n<color=red>Des doublons de réservation existent</color>";
                                    ii = reserveposs.Count;
                                    break;
                                }
                            }
                            for (int ii = 0; ii < reserveposs.Count; ii++)
                            {
                                // `tpayd` holds ';'-separated payments, each '$'-separated with at
                                // least 4 fields: field 0 is an amount (a comma decimal becomes a
                                // point) and field 1 a method id. An id that matches no method is
                                // logged and skipped.
                                string[] components = cloud.p_reserves[reserveposs[ii]].tpayd.Split(';');
                                foreach (string component in components)
                                {
                                    string[] splits = component.Split('$');
                                    if (splits.Length < 4) continue;
                                    double montant = 0;
                                    Double.TryParse(splits[0].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out montant);
                                    int paywayid = -1;
                                    int.TryParse(splits[1], out paywayid);
                                    int pmpos;
                                    for (pmpos = 0; pmpos < cloud.p_pms.Count; pmpos++)
                                    {
                                        if (paywayid == cloud.p_pms[pmpos].id)
                                            break;
                                    }
                                    if (pmpos == cloud.p_pms.Count)
                                    {
                                        Debug.LogError("Identifiant de méthode de paiement introuvable");
                                        continue;
                                    }
                                    total[pmpos] += montant;
                                    showtotal += montant;
                                    bigtotal[pmpos] += montant;
                                    totaltotal += montant;
                                }
                            }
                            // Methods with a fixed unit value are shown as a count times the unit
                            // when the total divides exactly. A total of 45 with unit 15 prints
                            // "3x15.00=45.00€"; a total of 40 gives 2 versus 2.666…, which prints
                            // in red as abnormal.
                            for (int ii = 0; ii < cloud.p_pms.Count; ii++)
                            {
                                if (total[ii] == 0) continue;
                                if (cloud.p_pms[ii].fixedvalue == 0)
                                    results.text += "\r\n" + cloud.p_pms[ii].title + " " + total[ii].ToString("0.00€");
                                else
                                {
                                    int nb = (int)(total[ii] / cloud.p_pms[ii].fixedvalue);
                                    if (nb == (total[ii] / cloud.p_pms[ii].fixedvalue))
                                        results.text += "\r\n" + cloud.p_pms[ii].title + " " + nb + "x" + cloud.p_pms[ii].fixedvalue.ToString("0.00") + "=" + total[ii].ToString("0.00€");
                                    else
                                    {
                                        results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                        results.text += "\r\n" + cloud.p_pms[ii].title + " " + total[ii].ToString("0.00€") + "</color>";
                                    }
                                }
                            }
                            results.text += "\n\r*** Total: " + showtotal.ToString("0.00€");
                        }
                    }
                    // Grand totals per method are printed only when more than one show was
                    // selected. The check uses the same exact-multiple rule as the per-show lines.
                    if (showposs.Count > 1)
                    {
                        results.text += "\n\nTotaux pour l'ensemble des spectacles sélectionnés";
                        for (int ii = 0; ii < cloud.p_pms.Count; ii++)
                        {
                            if (bigtotal[ii] == 0) continue;
                            if (cloud.p_pms[ii].fixedvalue == 0)
                                results.text += "\r\n" + cloud.p_pms[ii].title + " " + bigtotal[ii].ToString("0.00€");
                            else
                            {
                                int nb = (int)(bigtotal[ii] / cloud.p_pms[ii].fixedvalue);
                                if (nb == (bigtotal[ii] / cloud.p_pms[ii].fixedvalue))
                                    results.text += "\r\n" + cloud.p_pms[ii].title + " " + nb + "x" + cloud.p_pms[ii].fixedvalue.ToString("0.00") + "=" + bigtotal[ii].ToString("0.00€");
                                else
                                {
                                    results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                    results.text += "\r\n" + cloud.p_pms[ii].title + " " + bigtotal[ii].ToString("0.00€") + "</color>";
                                }
                            }
                        }
                        results.text += "\n\r*** Total: " + totaltotal.ToString("0.00€");
                    }
                }
            }
            // Per-show ticket statistics. Each show's reservations go through
            // `showstatforthesereservesposs`, and its outputs are added into the grand totals.
            if (type.value == 1 || type.value == 5 || type.value == 6 || type.value == 10 || type.value == 11 || type.value == 12 || type.value == 13 || type.value == 14)
            {
                results.text = showposs.Count + " spectacle(s)\n";
                for (int i = 0; i < showposs.Count; i++)
                {
                    // Indexes 12, 13 and 14 print no per-show header. Only the totals section
                    // identifies them.
                    if (type.value != 12 && type.value != 13 && type.value != 14)
                        results.text += "\n<color=black>" + (i + 1) + " " + fullshowname(showposs[i]) + "</color>\n";
                    List<int> reserveposs = new List<int>();
                    List<uint> totalnbs = new List<uint>();
                    List<double> totalamounts = new List<double>();
                    string capacity = reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id);
                    string[] catandcaps = capacity.Split(';');
                    if (capacity.Length > 0)
                    {
                        for (int j = 0; j < catandcaps.Length; j++)
                        {
                            totalamounts.Add(0);
                            totalnbs.Add(0);
                        }
                        for (int j = 0; j < cloud.p_reserves.Count; j++)
                        {
                            if (cloud.p_shows[showposs[i]].id == cloud.p_reserves[j].showid)
                                reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[j].id));
                        }
                        List<double> ttva = new();
                        List<double> tva = new();
                        // `onlyplace` is true for indexes 5, 6, 10, 11, 13 and 14. It enables the
                        // ASTP/CNV, author-rights and 50% share computation, using that show's
                        // rates and fees.
                        string r = showstatforthesereservesposs(ref ttva, ref tva, out double totaltva, out double totalttc, out double afacturerpartage50, out double totalht, reserveposs, ref totalnbs, ref totalamounts, catandcaps, out double retmontantdroitdauteur, out double retmontantastpcnv, false, cloud.p_shows[showposs[i]].dauteur, 0, type.value==5 || type.value == 6 || type.value == 13 || type.value == 14 || type.value==10|| type.value==11, cloud.p_shows[showposs[i]].frais, cloud.p_shows[showposs[i]].astpcnv);
                        // The per-show detail text is printed only for indexes 1, 5 and 6.
                        if(type.value!=10 && type.value!=11 && type.value!=12 && type.value!=13 && type.value!=14)
                            results.text += r;

                        // Merges the show's VAT-by-rate results into the grand totals, matching
                        // rates by exact equality. For example, 5.5% seen in two shows gives one
                        // entry with the two amounts summed.
                        for (int ii = 0; ii < ttva.Count; ii++)
                        {
                            int ratepos = bigtotalttvas.IndexOf(ttva[ii]);
                            if (ratepos < 0)
                            {
                                bigtotalttvas.Add(ttva[ii]);
                                bigtotaltvas.Add(tva[ii]);
                            }
                            else
                                bigtotaltvas[ratepos] += tva[ii];
                        }
                        bigtotaldroitsdauteur += retmontantdroitdauteur;
                        bigtotalastpcnv += retmontantastpcnv;
                        bigtotaltva += totaltva;
                        bigtotalafacturer += afacturerpartage50;
                        bigtotalht += totalht;
                        bigtotalttc += totalttc;
                        // The categories are read by position: 0 counts seats, 1 meals and 2
                        // drinks when the show's capacity lists them. The count checks skip shows
                        // with fewer categories.
                        bigtotalnbplaces += (int)totalnbs[0];
                        if (totalnbs.Count > 1)
                        {
                            bigtotalrepasht += totalamounts[1];
                            bigtotalnbrepas += (int)totalnbs[1];
                        }
                        if (totalnbs.Count > 2)
                        {
                            bigtotalboissonsht += totalamounts[2];
                            bigtotalnbboissons += (int)totalnbs[2];
                        }
                    }
                }
            }
            // The amount to invoice sums the 50% shares and is printed only for indexes 1, 5 and
            // 6.
            if (bigtotalafacturer > 0 && type.value != 10 && type.value != 11 && type.value != 12 && type.value != 13 && type.value != 14)
            {
                results.text += "\n<color=black>Total global à facturer HT: " + bigtotalafacturer.ToString("0.00") + "€</color>";
            }
            // Index 5 prints no grand totals beyond the amount to invoice.
            if (type.value != 5)
            {
                // The seat averages use integer division: 25 seats over 2 shows prints 12, and 25
                // halved prints 12.
                if (bigtotalht > 0 && showposs.Count > 0)
                {
                    results.text += "\n<color=black>Nombre total de places: " + bigtotalnbplaces + "</color>";
                    if(type.value==11)
                        results.text += "\n<color=black>Nombre total de places/2: " + (bigtotalnbplaces / 2) + "</color>";
                    if (type.value != 10 && type.value != 11)
                        results.text += "\n<color=black>Moyenne nombre de places par spectacle: " + (bigtotalnbplaces / showposs.Count) + "</color>";
                }
                if (bigtotalht > 0)
                {
                    if (type.value != 10 && type.value != 11)
                    {
                        results.text += "\n<color=black>Moyenne ca HT par spectacle: " + (bigtotalht / showposs.Count).ToString("0.00") + "€</color>";
                    }
                    if(type.value != 10)
                        results.text += "\n<color=black>Total global HT: " + bigtotalht.ToString("0.00") + "€</color>";
                    if(type.value==11)
                        results.text += "\n<color=black>Total global HT /2: " + (bigtotalht/2).ToString("0.00") + "€</color>";
                    // The average ticket price is total HT divided by total seats.
                    results.text += "\n<color=black>Moyenne prix des places HT: " + (bigtotalht / bigtotalnbplaces).ToString("0.00") + "€</color>";
                }
                if (bigtotalttc > 0)
                {
                    if(type.value!=11)
                        results.text += "\n<color=black>Total global TTC: " + bigtotalttc.ToString("0.00") + "€</color>";
                    if (type.value != 10 && type.value != 11)
                    {
                        results.text += "\n<color=black>Moyenne prix des places TTC: " + (bigtotalttc / bigtotalnbplaces).ToString("0.00") + "€</color>";
                        results.text += "\n<color=black>Moyenne ca TTC par spectacle: " + (bigtotalttc / showposs.Count).ToString("0.00") + "€</color>";
                    }
                }
                // The global VAT line is hidden for indexes 10 and 11, which also hide the
                // averages and the per-rate VAT lines.
                if (bigtotaltva > 0)
                {
                    if (type.value != 10 && type.value != 11)
                        results.text += "\n<color=black>Total global TVA : " + bigtotaltva.ToString("0.00") + "€</color>";
                }
                if (bigtotaldroitsdauteur > 0)
                {
                    if(type.value!=11)
                        results.text += "\n<color=black>Total global droits d'auteur : " + bigtotaldroitsdauteur.ToString("0.00") + "€</color>";
                }
                // The ASTP/CNV total and its half are shown except for index 10.
                if (bigtotalastpcnv > 0)
                {
                    if (type.value != 10)
                    {
                        results.text += "\n<color=black>Total global ASTP/CNV : " + bigtotalastpcnv.ToString("0.00") + "€</color>";
                        results.text += "\n<color=black>Total global ASTP/CNV /2 : " + (bigtotalastpcnv / 2).ToString("0.00") + "€</color>";
                    }
                }
                if (bigtotalttvas.Count > 0)
                {
                    for (int ii = 0; ii < bigtotalttvas.Count; ii++)
                    {
                        if (type.value != 10 && type.value != 11)
                            results.text += "\nTotal global tva à " + bigtotalttvas[ii].ToString("0.00") + "% " + bigtotaltvas[ii].ToString("0.00") + "€";
                    }
                }
                // Meal and drink totals appear only for indexes 1 and 12.
                if(type.value==1 || type.value == 12)
                {
                    results.text += "\n<color=black>Total repas : "+bigtotalnbrepas+" ("+ bigtotalrepasht.ToString("0.00") +"€ HT)</color>";
                    results.text += "\n<color=black>Total boissons : " + bigtotalnbboissons + " (" + bigtotalboissonsht.ToString("0.00") + "€ HT)</color>";
                }
            }
            // Appended only when the reservation load succeeded.
            results.text += "\nFait!";
        }
        // Contract generation for index 9: for each person collected above, it fills a `topdf`,
        // writes it and the user record to temporary JSON files, and starts an external process
        // with them.
        if(type.value == 9)
        {
            for (int i = 0; i < contrats.Count; i++)
            {
                topdf contratpdf = new topdf();
                // Fixed gross amount per cachet. With three code-2 shows, `totalcachets` is 1.5,
                // giving "1.5 cachets" and a total of 1.5 × 118 = 177.
                double cachetmontant = 118;
                contratpdf.type = contrats[i].type;
                contratpdf.LISTECACHETETMONTANT = "- " + contrats[i].totalcachets.ToString() + " cachets de " + cachetmontant.ToString() + " euros bruts,";
                contratpdf.TOTALCACHETETMONTANT = "- Soit un total de " + (contrats[i].totalcachets * cachetmontant).ToString() + " euros.";
                contratpdf.DATEDUJOUR = System.DateTime.Now.ToShortDateString();
                // The contract's first show seeds the earliest and latest dates, the show list and
                // the location list. The loop below adds the other shows without repeats.
                int showpos = cloud.getshowposfromid(contrats[i].showids[0]);
                DateTime mind = cloud.p_shows[showpos].dt;
                DateTime maxd = cloud.p_shows[showpos].dt;
                contratpdf.LISTENOMSPECTACLESAVECNUMEROOBJETS = "- " + cloud.p_shows[showpos].showname + "  (n° d’objet :" + cloud.p_shows[showpos].internalid + ")";
                List<string> spectacles = new List<string>();
                spectacles.Add(contratpdf.LISTENOMSPECTACLESAVECNUMEROOBJETS);
                contratpdf.LISTELIEUXREPRESENTATION = "";
                int pos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
                if (pos >= 0)
                    contratpdf.LISTELIEUXREPRESENTATION += cloud.p_rooms[pos].name + " " + cloud.p_rooms[pos].postaladdress;
                List<string> lieux = new List<string>();
                lieux.Add(contratpdf.LISTELIEUXREPRESENTATION);

                // A single pass of adjacent swaps keeps `showids` and `heurespershows` aligned.
                // One pass carries the latest-dated show to the last position, which the week loop
                // uses as its end.
                for (int k = 0; k < contrats[i].showids.Count - 1; k++)
                {
                    int curpos = cloud.getshowposfromid(contrats[i].showids[k]);
                    int nextpos = cloud.getshowposfromid(contrats[i].showids[k + 1]);
                    if (cloud.p_shows[curpos].dt > cloud.p_shows[nextpos].dt)
                    {
                        int showid = contrats[i].showids[k];
                        contrats[i].showids[k] = contrats[i].showids[k + 1];
                        contrats[i].showids[k + 1] = showid;
                        double heures = contrats[i].heurespershows[k];
                        contrats[i].heurespershows[k] = contrats[i].heurespershows[k + 1];
                        contrats[i].heurespershows[k + 1] = heures;
                    }
                }
                contratpdf.LISTESEMAINESAVECHEURES = "";
                // Steps back to the Monday on or before the first listed show's date, so weeks run
                // from Monday to Sunday.
                DateTime startweek = cloud.p_shows[cloud.getshowposfromid(contrats[i].showids[0])].dt.Date;
                while (startweek.DayOfWeek != DayOfWeek.Monday)
                    startweek -= new TimeSpan(1, 0, 0, 0);
                // Sums hours for the shows in each week from Monday to the next Monday, and lists
                // only weeks with hours. For shows on a Wednesday and the next Tuesday with 6
                // hours each, two weekly lines of 6 hours are written. The loop runs at least
                // once.
                do
                {
                    double totalheures = 0;
                    for (int k=0;k<contrats[i].showids.Count;k++)
                    {
                        if (cloud.p_shows[cloud.getshowposfromid(contrats[i].showids[k])].dt >= startweek && cloud.p_shows[cloud.getshowposfromid(contrats[i].showids[k])].dt < (startweek+new TimeSpan(7,0,0,0)))
                            totalheures += contrats[i].heurespershows[k];
                    }
                    if (totalheures > 0)
                    {
                        if (contratpdf.LISTESEMAINESAVECHEURES.Length > 0)
                            contratpdf.LISTESEMAINESAVECHEURES += "\r\n";
                        contratpdf.LISTESEMAINESAVECHEURES += "Semaine du " + startweek.ToLongDateString() + " au " + (startweek + new TimeSpan(6, 0, 0, 0)).ToLongDateString() + " : " + totalheures.ToString() + " heures";
                    }
                    startweek += new TimeSpan(7, 0, 0, 0);
                }while (startweek < cloud.p_shows[cloud.getshowposfromid(contrats[i].showids[contrats[i].showids.Count-1])].dt);
                // Starts at 1 because the first show was already added. Location and show lines
                // are added only once each, while the dates widen the earliest/latest range.
                for (int j=1;j<contrats[i].showids.Count;j++)
                {
                    showpos = cloud.getshowposfromid(contrats[i].showids[j]);
                    pos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
                    if (pos >= 0)
                    {
                        string lieu = cloud.p_rooms[pos].name + " " + cloud.p_rooms[pos].postaladdress;
                        if (!lieux.Contains(lieu))
                        {
                            lieux.Add(lieu);
                            contratpdf.LISTELIEUXREPRESENTATION += "\r\n"+lieu;
                        }
                    }
                    string spectacle = "- " + cloud.p_shows[showpos].showname + "  (n° d’objet :" + cloud.p_shows[showpos].internalid + ")";
                    if (!spectacles.Contains(spectacle))
                    {
                        spectacles.Add(spectacle);
                        contratpdf.LISTENOMSPECTACLESAVECNUMEROOBJETS += "\r\n" + spectacle;
                    }
                    if (mind > cloud.p_shows[showpos].dt) mind = cloud.p_shows[showpos].dt;
                    if (maxd < cloud.p_shows[showpos].dt) maxd = cloud.p_shows[showpos].dt;
                }
                contratpdf.DATEENGAGEMENT = mind.ToShortDateString();
                contratpdf.DATEFINCONTRAT = maxd.ToShortDateString();
                contratpdf.DATEDEBUTCONTRAT = contratpdf.DATEENGAGEMENT;
                // The total hours over all the contract's shows is written with the label "heures
                // par mois".
                contratpdf.TOTALHEURESPARMOIS = contrats[i].totalheures.ToString() + " heures par mois";
                int userpos = cloud.getuserposfromid(contrats[i].peopleid);
                // A missing personal field only adds a red warning. The contract files are still
                // written and the process still starts.
                if(cloud.p_users[userpos].titre.Length==0) results.text += "\n<color=red>"+cloud.p_users[userpos].firstname+" "+ cloud.p_users[userpos].lastname + ": Titre non documenté</color>";
                if(cloud.p_users[userpos].nationalite.Length==0) results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Nationalité non documentée</color>";
                if(cloud.p_users[userpos].numss.Length==0) results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Numéro sécurité sociale non documenté</color>";
                if(cloud.p_users[userpos].numcongesspectacle.Length==0) results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Numéro congés spectacle non documenté</color>";
                if(cloud.p_users[userpos].datenaissance.Length==0) results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Date de naissance non documentée</color>";
                if(cloud.p_users[userpos].lieunaissance.Length==0) results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Lieu de naissance non documenté</color>";
                if(cloud.p_users[userpos].postaladd.Length==0) results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Adresse postale non documentée</color>";

                // The user record and the contract are serialized with `JsonUtility` into separate
                // temporary files, created empty by `GetTempFileName` and then opened for
                // appending.
                string peoplejson = JsonUtility.ToJson(cloud.p_users[userpos]);
                string peoplefile = System.IO.Path.GetTempFileName();
                StreamWriter peoplewriter = new StreamWriter(peoplefile, true);
                peoplewriter.WriteLine(peoplejson);
                peoplewriter.Close();
                string contratjson = JsonUtility.ToJson(contratpdf);
                string contratfile = System.IO.Path.GetTempFileName();
                StreamWriter contratwriter = new StreamWriter(contratfile, true);
                contratwriter.WriteLine(contratjson);
                contratwriter.Close();

                // The executable and the templates are located under the streaming assets folder
                // with backslash paths.
                string exe = Application.streamingAssetsPath + "\\Release\\net8.0\\pdf.exe";
                string template = "";
                // Contract type 0 (field 3 equal to "Comédien") selects one template, and any
                // other type selects the second.
                if (contratpdf.type == 0)
                    template = Application.streamingAssetsPath + "\\Release\\net8.0\\contratcomedien.txt";
                else
                    template = Application.streamingAssetsPath + "\\Release\\net8.0\\contratregisseur.txt";
                // Quoted arguments, in order: user JSON path, template path, contract JSON path.
                // The process is started without waiting, and one process is started per contract.
                string args = "\""+peoplefile+"\" \""+template+"\" \""+contratfile +"\"";
                System.Diagnostics.Process.Start(exe,args);
            }
        }
        inrefresh = false;
    }

    /// <summary>
    /// Groups the tickets sold in the given reservations by label, price and VAT rate, then derives
    /// TTC, HT and VAT per rate and counts per category. It returns the report text and returns the
    /// totals through out parameters. `ttva`/`tva` are accumulated into by rate, and
    /// `totalnbs`/`totalamounts` must already hold at least as many slots as the categories
    /// returned for each reservation. `nortf` true drops the colour tags.
    /// </summary>
    public string showstatforthesereservesposs(ref List<double> ttva, ref List<double> tva,out double totaltva, out double totalttc, out double afacturerpartage50, out double totalht, List<int> reserveposs, ref List<uint> totalnbs, ref List<double> totalamounts, string[] catandcaps, out double retmontantdroitdauteur, out double retmontantastpcnv, bool nortf = false, double droits=0, double prcdu = 0, bool onlyplace=false,double frais=0,double astpcnv=0)
    {
        string totstr = "";
        List<string> ticketlabels = new List<string>();
        List<double> ticketprices = new List<double>();
        List<uint> ticketsold = new List<uint>();
        List<double> tickettaxes = new List<double>();
        bool refunds = false;
        for (int k = 0; k < reserveposs.Count; k++)
        {
            List<uint> nbs = new List<uint>();
            List<double> amounts = new List<double>();
            List<double> taux = new List<double>();
            List<uint> sold = new List<uint>();

            int i = reserveposs[k];
            // Reservation positions out of range, or with a show that cannot be found, are
            // skipped.
            if (i >= cloud.p_reserves.Count) continue;
            int posin = cloud.getshowposfromid(cloud.p_reserves[i].showid);
            if (posin < 0) continue;
            // Each price entry is ':'-separated: field 0 is the label, field 1 the price, and
            // field 3 an index into the show's ';'-separated VAT list.
            string[] prices = cloud.p_shows[posin].prices.Split(';');
            string[] tvas = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[i].showid)].tva.Split(';');
            // Called twice with different flag values. The first call's lists supply the counts,
            // amounts and tickets sold per price. The second call's returned text is checked only
            // for emptiness, to detect refunds.
            reservelist.toplacestr(cloud, cloud.p_reserves[i].showid, cloud.p_reserves[i].types, ref nbs, ref amounts, ref taux, ref sold, cloud.p_reserves[i].printed, cloud.p_reserves[i].refunded,true, true, false, onlyplace);
            List<uint> nbsr = new List<uint>();
            List<double> amountsr = new List<double>();
            List<double> tauxr = new List<double>();
            List<uint> soldr = new List<uint>();
            string totstrr = reservelist.toplacestr(cloud, cloud.p_reserves[i].showid, cloud.p_reserves[i].types, ref nbsr, ref amountsr, ref tauxr, ref soldr, cloud.p_reserves[i].printed, cloud.p_reserves[i].refunded, true, false, true, onlyplace);
            for (int j=0;j< nbs.Count;j++)
            {
                // The category amount adds `taux[j]`, and the count adds `nbs[j]`, both by
                // category index.
                totalamounts[j] += taux[j];
                totalnbs[j] += nbs[j];
            }
            if(totstrr.Length>0)
                refunds = true;
            // `sold[z]` lines up with `prices[z]`. An entry is counted only when its VAT index is
            // in range and both the price and the rate parse; otherwise it is silently skipped.
            for (int z = 0; z < sold.Count; z++)
            {
                if (sold[z] == 0) continue;
                string p = prices[z].Split(':')[0];
                if (int.TryParse(prices[z].Split(':')[3], out int tva_id) && tva_id >= 0 && tva_id < tvas.Length && double.TryParse(prices[z].Split(':')[1].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double price))
                {
                    if (!double.TryParse(tvas[tva_id].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double taxe))
                        continue;
                    int placed = 0;
                    // Groups are matched on label, price and rate by exact equality. Two
                    // reservations with 2 "Plein" tickets each at 15 and 5.5% become one group
                    // with 4 sold.
                    for (; placed < ticketlabels.Count; placed++)
                    {
                        if (ticketlabels[placed] == p && ticketprices[placed] == price && tickettaxes[placed] == taxe)
                            break;
                    }
                    if (placed == ticketlabels.Count)
                    {
                        ticketlabels.Add(p);
                        ticketprices.Add(price);
                        ticketsold.Add(0);
                        tickettaxes.Add(taxe);
                    }
                    ticketsold[placed] += sold[z];
                }
            }
        }
        if (refunds)
        {
            if(nortf==false)
                totstr += "<color=red>";
            totstr += "\r\nRemarque : des remboursements existent, les tickets remboursés ne sont pas comptabilisés dans les informations ci-dessous";
            if (nortf == false)
                totstr += "</color>";
        }
        if(nortf==false)
            totstr += "<color=#008000ff>";
        List<double> ttvas = new List<double>();
        List<double> amontanttva = new List<double>();
        List<double> amontanttotalttc = new List<double>();
        // Lists the distinct VAT rates in the order first seen, with TTC and VAT slots at the same
        // index.
        for (int p=0;p<ticketlabels.Count;p++)
        {
            if (!ttvas.Contains(tickettaxes[p]))
            {
                ttvas.Add(tickettaxes[p]);
                amontanttotalttc.Add(0);
                amontanttva.Add(0);
            }
        }
        for (int p = 0; p < ticketlabels.Count; p++)
        {
            if (ticketsold[p] == 0) continue;
            totstr += "\n" + ticketsold[p] + " Ticket(s) " + ticketlabels[p] + " " + ticketprices[p] + "€ Tva " + tickettaxes[p] + "%";
            for(int t=0;t<ttvas.Count;t++)
            {
                if(ttvas[t]==tickettaxes[p])
                {
                    amontanttotalttc[t]+=ticketprices[p]*ticketsold[p];
                }
            }
        }
        // HT is derived back from TTC: 60 TTC at 5.5% gives 60/1.055 ≈ 56.87 HT and ≈ 3.13 VAT.
        for(int t=0;t<ttvas.Count;t++)
        {
            double ht = amontanttotalttc[t] / (1 + ttvas[t] / 100);
            amontanttva[t] = amontanttotalttc[t] - ht;
        }

        if(nortf==false)
            totstr += "</color>";
        if (nortf == false)
            totstr += "<color=purple>";
        // One line per category with a non-zero count: the label from the caller's capacity
        // entries, the total amount, and the average (amount divided by count).
        for (int i = 0; i < totalnbs.Count; i++)
        {
            if (totalnbs[i] > 0)
            {
                string[] splits = catandcaps[i].Split(':');
                totstr += "\n" + totalnbs[i] + " " + splits[0] +" "+totalamounts[i].ToString("0.00")+"€ Moyenne prix:"+ (totalamounts[i]/totalnbs[i]).ToString("0.00") +"€";
            }
        }

        if(nortf==false)
            totstr += "</color>";
        if(nortf==false)
            totstr += "<color=#808000ff>";
        double totttc = 0;
        double tothtl = 0;
        double tottva = 0;
        for (int i = 0; i < ttvas.Count; i++)
        {
            // Rates whose TTC is not positive are left out of the totals and of the caller's
            // `ttva`/`tva`. Other rates are added by rate, and a new slot is appended when the
            // rate is not yet listed.
            if (amontanttotalttc[i] <= 0) continue;

            totttc += amontanttotalttc[i];
            double ht = amontanttotalttc[i] / (1 + ttvas[i] / 100);
            tothtl += ht;
            tottva += amontanttva[i];
            totstr += "\nTva à " + ttvas[i].ToString("0.00") + "% HT:" + ht.ToString("0.00") + " TVA:" + amontanttva[i].ToString("0.00") + "€ TTC:" + amontanttotalttc[i].ToString("0.00") + "€";
            int ratepos = 0;
            for (; ratepos < ttva.Count; ratepos++)
                if (ttva[ratepos] == ttvas[i]) break;
            if (ratepos == ttva.Count)
            {
                ttva.Add(0);
                tva.Add(0);
            }
            ttva[ratepos] = ttvas[i];
            tva[ratepos] += amontanttva[i];
        }
        if(nortf==false)
            totstr += "</color>";
        // Base for the share computation. It stays equal to HT unless deductions apply.
        double tothtc = tothtl;
        totstr += "\nTotaux HT:"+tothtl.ToString("0.00")+"€ TTC:"+totttc.ToString("0.00")+"€ TVA:"+tottva.ToString("0.00")+"€";
        double droitdauteur = 0;
        double montantastpcnv = 0;
        afacturerpartage50 = 0;
        // Only for `onlyplace`. ASTP/CNV is a percentage of HT and author rights a percentage of
        // TTC; both are subtracted from HT and the rest is halved. With HT 1000, TTC 1055, 3.5%
        // and 10%, that is 35 and 105.5, giving (1000−140.5)/2 = 429.75, plus fees of 50 = 479.75.
        if(onlyplace == true)
        {
            if(astpcnv>0)
            {
                montantastpcnv = tothtl*astpcnv/100;
                totstr += "\nAstp Cnv "+astpcnv.ToString()+"% calculé sur total HT: " + montantastpcnv.ToString("0.00") + "€";
                if (droits == 0)
                    totstr += "\nTotaux HT-astpcnv: "+(tothtl-montantastpcnv).ToString("0.00") + "€";
                tothtc = tothtl - montantastpcnv;
            }
            if (droits > 0)
            {
                droitdauteur = totttc * droits / 100;
                totstr += "\nDroits d'auteur " + droits.ToString() + "% calculé sur total TTC: " + droitdauteur.ToString("0.00") + "€";
                if (astpcnv == 0)
                    totstr += "\nTotaux HT-droits d'auteurs: " + (tothtl - droitdauteur).ToString("0.00") + "€";
                tothtc = tothtl - droitdauteur;
            }
            // When both deductions apply, this replaces the single deductions computed above with
            // HT minus both.
            if(astpcnv>0 && droits > 0)
            {
                tothtc = tothtl - (droitdauteur + montantastpcnv);
                totstr += "\nTotaux HT-(droits d'auteurs+astpcnv): " + (tothtl - droitdauteur - montantastpcnv).ToString("0.00") + "€";
            }
            // With no deduction, the share is simply half of HT.
            tothtc /= 2;
            afacturerpartage50 = tothtc;
            if (frais > 0)
            {
                totstr += "\nPour info, si partage (50%): " + tothtc.ToString("0.00") + "€ +" + frais.ToString("0.00") +"€ (frais) = " + (tothtc+frais).ToString("0.00") + "€";
                afacturerpartage50 = tothtc + frais;
            }
            else
            {
                totstr += "\nPour info, si partage (50%): " + tothtc.ToString("0.00") + "€";
                afacturerpartage50 = tothtc;
            }
        }
        // The outputs are assigned at the end. `afacturerpartage50` stays 0 when `onlyplace` is
        // false.
        totalht = tothtl;
        totstr += "\n";
        totalttc = totttc;
        totaltva = tottva;
        retmontantdroitdauteur = droitdauteur;
        retmontantastpcnv = montantastpcnv;
        return totstr;
    }
    
    /// <summary>
    /// Show label made of name, room short name and fr-FR date. The show's room must be loaded,
    /// because the position is used without a check.
    /// </summary>
    string fullshowname(int pos)
    {
        return cloud.p_shows[pos].showname + " " + getroominfos(cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[pos].room)]) + " " + cloud.p_shows[pos].dt.ToString(new System.Globalization.CultureInfo("fr-FR"));
    }

    string getroominfos(pcloud.p_room room)
    {
        return room.shortname;
    }
    // Update is called once per frame
    void Update()
    {
        // Starts the coroutine once a request is pending, none is running, and more than a second
        // has passed. The int tick difference stays correct across wraparound because C# int
        // subtraction is unchecked by default.
        if (pleaserefresh && !inrefresh && Environment.TickCount - pleaserefreshtime > 1000)
        {
            pleaserefresh = false;
            inrefresh = true;
            StartCoroutine(dorefresh());
        }
    }

    /// <summary>
    /// Leaves the report by loading the scene at build index 1.
    /// </summary>
    public void onback()
    {
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Data sent to the external process as JSON. `type` selects the template, and the string
    /// fields are filled in the contract step as single or "\r\n"-joined text.
    /// </summary>
    class topdf
    {
        public int type;
        public string DATEENGAGEMENT;
        public string DATEDUJOUR;
        public string LISTENOMSPECTACLESAVECNUMEROOBJETS;
        public string DATEDEBUTCONTRAT;
        public string DATEFINCONTRAT;
        public string LISTELIEUXREPRESENTATION;
        public string LISTECACHETETMONTANT;
        public string TOTALCACHETETMONTANT;
        public string TOTALHEURESPARMOIS;
        public string LISTESEMAINESAVECHEURES;
    }

    /// <summary>
    /// Per-person accumulator for cachet-type contracts. `showids` and `heurespershows` are
    /// parallel lists, and the totals add up the hours and cachet amounts counted per show.
    /// </summary>
    class contrat
    {
        public int type;
        public int peopleid;
        public List<int> showids;
        public double totalcachets;
        public double totalheures;
        public List<double> heurespershows;
    }
}
