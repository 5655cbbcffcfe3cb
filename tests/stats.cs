/*
 * Tests the statistics screen (stats2) by comparing its report text against the seeded service.
 * Each report is chosen by a numeric type and optional show and room filters. The report helper
 * starts a fresh host for each call, builds the screen and returns h.report's text for the fixed
 * window. Some tests change the seed through the SQL argument of helpers.start. The contract
 * report writes contrat_*.txt files to the working directory, which the test polls for, reads and
 * deletes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;
using Xunit;

public class statstests
{
    static readonly CultureInfo fr = new CultureInfo("fr-FR");
    /// <summary>
    /// The window runs from midnight seven days ago to one second before midnight seven days ahead.
    /// Both ends are formatted fr-FR, as the date filters hold them.
    /// </summary>
    static readonly string week = DateTime.Today.AddDays(-7).ToString(fr), nextweek = DateTime.Today.AddDays(7).AddSeconds(-1).ToString(fr);

    // The report over the seed's two weeks, through the example's screen.
    static string report(int type, string show = "", string room = "")
    {
        using host h = helpers.start();
        h.buildstats();
        return h.report(type, show, room, week, nextweek);
    }

    [Fact]
    public void opening_filters_today_runs_a_second_later_and_back_loads_scene_1()
    {
        using host h = helpers.start();
        stats2 s = h.buildstats();
        // After 500 ms the results are still empty, so the first run starts later than that.
        h.run(500);
        Assert.Equal(DateTime.Today.ToString(fr), s.startdatefilter.text);
        // The default end is today at 23:59:59: tomorrow's midnight minus one second.
        Assert.Equal(DateTime.Today.AddDays(1).AddSeconds(-1).ToString(fr), s.enddatefilter.text);
        Assert.Equal("", s.results.text);
        Assert.True(h.until(() => s.results.text.EndsWith("Aucun résultat!"), 3000));
        s.onback();
        Assert.Equal(1, SceneManager.loadedscene);
    }

    [Fact]
    public void sales_reports_give_their_totals()
    {
        (int type, string[] has, string[] hasnot)[] cases =
        {
            (1, new[] { "6 spectacle(s)", "9 Ticket(s) Plein tarif 25€ Tva 5.5%", "12 Places 247.39€ Moyenne prix:20.62€", "des remboursements existent", "Tva à 20.00% HT:36.67 TVA:7.33€ TTC:44.00€", "Total global TTC: 642.00€", "Total global tva à 20.00% 18.33€", "Total repas : 5 (78.33€ HT)", "Total boissons : 4 (13.33€ HT)" }, new[] { "Droits d'auteur" }),
            (5, new[] { "Droits d'auteur 12% calculé sur total TTC: 10.44€", "Astp Cnv 3.5% calculé sur total HT: 1.86€", "si partage (50%): 25.61€ +40.00€ (frais) = 65.61€", "Total global à facturer HT: 343.20€" }, new[] { "Repas", "Total global HT" }),
            (6, new[] { "Total global HT: 504.27€", "Total global droits d'auteur : 44.32€", "Total global ASTP/CNV /2 : 6.77€" }, new[] { "Repas" }),
            (10, new[] { "Nombre total de places: 24", "Total global TTC: 532.00€", "Total global droits d'auteur : 44.32€" }, new[] { "Ticket(s)", "Total global HT" }),
            (11, new[] { "Nombre total de places/2: 12", "Total global HT /2: 252.13€", "Total global ASTP/CNV /2 : 6.77€" }, new[] { "Total global TTC" }),
            (12, new[] { "Total global TTC: 642.00€", "Total repas : 5 (78.33€ HT)" }, new[] { "Tartuffe" }),
            (13, new[] { "2 spectacle(s)", "Nombre total de places: 5", "Total global TTC: 112.00€" }, new[] { "Cyrano" }),
            (14, new[] { "4 spectacle(s)", "Nombre total de places: 19", "Total global TTC: 420.00€" }, new[] { "Tartuffe" }),
        };
        // Each case lists text the report must contain and text it must not. Every report here
        // ends with "Fait!", while type 0 only reports that it is running and that there is no
        // result.
        foreach ((int type, string[] has, string[] hasnot) in cases)
        {
            string r = report(type);
            Assert.All(has, s => Assert.Contains(s, r));
            Assert.All(hasnot, s => Assert.DoesNotContain(s, r));
            Assert.EndsWith("Fait!", r);
        }
        Assert.Equal("En cours...\nAucun résultat!", report(0));

        // tickets at a VAT rate of 0% count in the totals
        using host h = helpers.start("UPDATE shows SET tva='0;20' WHERE id=5;");
        h.buildstats();
        string t = h.report(1, "tartuffe", "", week, nextweek);
        Assert.Contains("Tva à 0.00% HT:87.00 TVA:0.00€ TTC:87.00€", t);
        // The 0% tickets have equal net and gross totals, 87.00. The 4.00 remaining at 20% splits
        // into 3.33 net plus 0.67 VAT, so the totals are 87 + 3.33 = 90.33 net and 91.00 gross.
        Assert.Contains("Totaux HT:90.33€ TTC:91.00€ TVA:0.67€", t);
    }

    [Fact]
    public void payments_by_method_flag_odd_fixed_values_and_duplicates()
    {
        string r = report(2);
        Assert.Contains("Tartuffe PS", r);
        Assert.Contains("Chèque culture 3x10.00=30.00€", r);
        // The show's methods add up: 179 + 106 + 45 = 330. The 45 in culture vouchers is flagged
        // as abnormal, while 3 × 10.00 = 30.00 is not.
        Assert.Contains("<color=red>Des doublons de réservation existent</color>\r\nCarte bancaire 179.00€\r\nEspèces 106.00€\n\n<color=red>montant anormal pour ce moyen de paiement\r\nChèque culture 45.00€</color>\n\r*** Total: 330.00€", r);
        Assert.EndsWith("Chèque culture 75.00€</color>\n\r*** Total: 667.00€\nFait!", r);
        // The duplicate warning appears exactly once in the whole report.
        Assert.Equal(1, r.Split("doublons").Length - 1);
    }

    [Fact]
    public void transactions_between_the_dates()
    {
        string[] lines = report(3).Split('\n');
        Assert.Equal(new[] { "id=1", "id=2", "id=3", "id=4" }, lines.Skip(1).Select(l => l.Split(' ')[0]));
        // The fourth line is a refund, with negative amounts: gross −25 at 5.5% gives net 25 /
        // 1.055 ≈ 23.7 and VAT 1.3.
        Assert.EndsWith("ht=-23.7 %tva=5.5 tva=-1.3 ttc=-25 paiement=Espèces spectacle=Cyrano de Bergerac raison=remboursement", lines[3]);
    }

    [Fact]
    public void team_contracts_hours_and_cachets_per_person()
    {
        string r = report(4);
        Assert.Contains("<color=black>2 Léa Roux</color>", r);
        Assert.Contains("<color=purple>Groupé avec cachet précédent 60€</color>", r);
        Assert.Contains("<color=purple>Forfait 300€</color>", r);
        Assert.Contains("<color=purple>%(8)</color>", r);

        r = report(8);
        Assert.Contains("1 Julie Bernard\nTartuffe", r);
        // Two cachets over 24 hours for one person.
        Assert.Contains("Heures totales: 24.00\nTotal cachets: 2.0", r);
        // Marc Petit, cachet of 4 h a day: two shows on one day count once
        Assert.Contains("Heures totales: 12.00\n\n4 Sophie Blanc", r);
        Assert.Contains("OBJ-2026-006         Grande salle du Lac", r);
    }

    [Fact]
    public void turnover_day_by_day()
    {
        string[] lines = report(7).Split('\n');
        // Fourteen day lines, plus a header line and a total line.
        Assert.Equal(14 + 2, lines.Length);
        Assert.Equal("<color=black>" + DateTime.Today.AddDays(-6).ToString("D") + " Montant TTC=75, Nb places=3</color>", lines[2]);
        Assert.Equal("<color=blue>Total:  Montant TTC=642, Nb places=24</color>", lines[15]);
        // The show filter restricts the totals to that show's sales.
        Assert.EndsWith("Montant TTC=305, Nb places=12</color>", report(7, "cyrano"));

        // empty dates: from the first reservation's day to the last one's
        using host h = helpers.start();
        h.buildstats();
        lines = h.report(7, "", "", "", "").Split('\n');
        // Empty dates take the range from the reservations themselves. The first day line is six
        // days ago, and the last is the day of a reservation made two hours ago.
        Assert.StartsWith("<color=black>" + DateTime.Now.AddDays(-6).ToString("D") + " ", lines[1]);
        Assert.StartsWith("<color=black>" + DateTime.Now.AddHours(-2).ToString("D") + " ", lines[^2]);
        Assert.Equal("<color=blue>Total:  Montant TTC=642, Nb places=24</color>", lines[^1]);
    }

    [Fact]
    public void contracts_are_written_through_the_contract_tool()
    {
        // Removes contract files left by an earlier run, so the wait below can only succeed on
        // files this run writes.
        foreach (string f in Directory.GetFiles(".", "contrat_*.txt"))
            File.Delete(f);
        string r = report(9);
        Assert.Contains("<color=red>Léa Roux: Numéro sécurité sociale non documenté</color>", r);
        Assert.Contains("<color=red>Léa Roux: Adresse postale non documentée</color>", r);
        // A person with complete details gets no warning line.
        Assert.DoesNotContain("Julie Bernard: ", r);

        string[] files = { "contrat_Julie_Bernard.txt", "contrat_Marc_Petit.txt", "contrat_Léa_Roux.txt" };
        // The files are written in the background, so the test waits up to 10 s for all three to
        // exist and be non-empty.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => files.All(f => File.Exists(f) && new FileInfo(f).Length > 0), 10000));
        string julie = File.ReadAllText(files[0]);
        Assert.Contains("comédien", julie);
        Assert.Contains("Mme Julie Bernard, de nationalité Française", julie);
        // 2 cachets of 118 come to 236 in total.
        Assert.Contains("- 2 cachets de 118 euros bruts,\n- Soit un total de 236 euros.", julie);
        Assert.Contains("- Tartuffe  (n° d’objet :OBJ-2026-005)", julie);
        Assert.Contains("Durée du travail : 24 heures par mois", julie);
        Assert.Contains("technicien", File.ReadAllText(files[1]));
        foreach (string f in files)
            File.Delete(f);

        // venues of every show, the first one's too; a Sunday's hours count in its week
        using host h = helpers.start("UPDATE shows SET dt='2026-11-30 20:00:00' WHERE id=5; UPDATE shows SET dt='2026-12-06 21:00:00' WHERE id=1; UPDATE shows SET dt='2026-12-13 21:00:00' WHERE id=2; UPDATE shows SET dt='2027-01-10 20:00:00' WHERE id=4;");
        h.buildstats();
        h.report(9, "", "", "30/11/2026 00:00:00", "13/12/2026 23:59:59");
        Assert.True(System.Threading.SpinWait.SpinUntil(() => files.All(f => File.Exists(f) && new FileInfo(f).Length > 0), 10000));
        julie = File.ReadAllText(files[0]);
        Assert.Contains("Lieux de représentation : Petite salle 14 quai du Lac, 74000 Annecy\r\nGrande salle du Lac 12 quai du Lac, 74000 Annecy\n", julie);
        Func<int, int, string> day = (m, d) => new DateTime(2026, m, d).ToLongDateString();
        // Weeks run from Monday to Sunday, so the Sunday show's hours are added to the first week:
        // 12 hours, then 6 in the second week.
        Assert.EndsWith("Semaine du " + day(11, 30) + " au " + day(12, 6) + " : 12 heures\r\nSemaine du " + day(12, 7) + " au " + day(12, 13) + " : 6 heures", julie.TrimEnd());
        foreach (string f in files)
            File.Delete(f);
    }

    [Fact]
    public void show_and_room_filters()
    {
        // Filters match case-insensitively on part of the name: "cyrano" keeps one show.
        string r = report(1, "cyrano");
        Assert.StartsWith("1 spectacle(s)", r);
        Assert.Contains("Cyrano de Bergerac GS", r);
        // The room filter "ps" keeps three shows, and no show in room GS remains.
        r = report(1, "", "ps");
        Assert.StartsWith("3 spectacle(s)", r);
        Assert.DoesNotContain(" GS ", r);
        Assert.EndsWith("Aucun résultat!", report(1, "nothing of the kind"));
        // A filter that matches nothing turns report 7 into only the running and no-result lines.
        Assert.Equal("En cours...\nAucun résultat!", report(7, "nothing of the kind"));
    }
}
