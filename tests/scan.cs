/*
 * Tests the scan screen through a host. Opening it lists the current shows, and choosing one loads
 * its reservations and starts the decoder. Codes then go to coderead, as the camera or the
 * external scanner would send them. Each read plays a sound that the screen prints as "son: name",
 * which helpers.output collects. Accepted tickets are written to the service's scanned field,
 * which helpers.scanned reads back. Refusals open the dialog h.dlg, except with the external
 * scanner, where they are listed on the screen.
 */
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class scantests
{
    // The scan screen opened and, when show > 0, that entry of its list chosen, its reservations loaded.
    static host open(int show = 1)
    {
        host h = helpers.start();
        h.buildscan();
        // Entry 0 is the placeholder, so more than one entry means the show list has arrived.
        Assert.True(h.until(() => h.scan.showdd.options.Count > 1, 5000));
        if (show > 0)
        {
            h.scan.showdd.value = show;
            // Setting value raises no change event, so the handler is called directly.
            h.scan.selectedshowchange();
            // The show is ready once its statistics line is filled and the decoder is playing.
            Assert.True(h.until(() => h.scan.stats.text.Length > 0 && h.scan.qdt.decoding, 5000));
        }
        // Clears the sounds printed while opening, so a test only sees what its own reads play.
        helpers.output();
        return h;
    }

    // A code read by the camera once it decodes; returns the sounds played.
    static string read(host h, string code)
    {
        Assert.True(h.until(() => h.scan.qdt.decoding, 3000));
        h.scan.coderead(code);
        string played = "";
        // The += keeps text from earlier polls, so a sound printed between two polls is not lost.
        h.until(() => (played += helpers.output()).Length > 0, 3000);
        return played;
    }

    [Fact]
    public void opening_lists_the_current_shows_by_date_with_their_room()
    {
        using host h = open(0);
        string[] options = h.scan.showdd.options.Select(o => o.text).ToArray();
        Assert.Equal("Choisissez un spectacle...", options[0]);
        Assert.Equal(4, options.Length);
        Assert.EndsWith(" GS Cyrano de Bergerac", options[1]);
        Assert.EndsWith(" PS Le Malade imaginaire", options[2]);
        Assert.EndsWith(" GS Les Fourberies de Scapin", options[3]);
        // open(0) chooses nothing, so the dropdown stays on its placeholder.
        Assert.Equal(0, h.scan.showdd.value);
    }

    [Fact]
    public void choosing_a_show_shows_its_printed_places_scanned()
    {
        using host h = open();
        // One of the show's 12 printed places is already scanned: 1 / 12 = 8.33%.
        Assert.Equal("1/12 scannés (8.33%)", h.scan.stats.text);
    }

    [Fact]
    public void a_ticket_code_is_accepted_and_marked_scanned_once()
    {
        using host h = open();
        Assert.Equal("son: yes\n", read(h, helpers.code(1, 1)));
        // Ticket slots are ';'-separated and indexed by rank. Rank 1 fills the first of the three
        // slots with "1$" and a dd/MM/yyyy HH:mm:ss time, and the other two stay empty.
        Assert.Matches(@"^1\$\d\d/\d\d/\d{4} \d\d:\d\d:\d\d;;$", helpers.scanned(h, 1));
        Assert.EndsWith(" Alice Dupont Plein tarif 25€", h.scan.lastscanokdetail.text);

        // read again at once: dropped
        h.scan.coderead(helpers.code(1, 1));
        // The same code read again right away produces no sound within 500 ms.
        h.run(500);
        Assert.Equal("", helpers.output());

        // Rank 3 is the child-rate ticket, which has its own sound.
        Assert.Equal("son: okenfant\n", read(h, helpers.code(1, 3)));
        Assert.EndsWith(" Alice Dupont Tarif enfant 12€", h.scan.lastscanokdetail.text);
    }

    [Fact]
    public void refusals_have_their_own_message_and_sound()
    {
        using host h = open();
        (string code, string sound, string message)[] cases =
        {
            (helpers.code(10, 1), "badshow", "Réservation introuvable pour le spectacle sélectionné"),
            (helpers.code(1, 4), "ohno", "Numéro d'indice invalide pour cette réservation"),
            (helpers.code(2, 1), "refunded", "Ticket remboursé"),
            (helpers.code(9, 1), "alreadyscanned", "Ticket valide pour ce spectacle mais déjà scanné par accueil@theatre-du-lac.fr le "),
            ("hello", "ohno", "Erreur à la lecture du code"),
            (helpers.code(1, 0), "ohno", "Numéro d'indice de la réservation invalide"),
        };
        foreach ((string code, string sound, string message) in cases)
        {
            // Refusals print their sound synchronously, so each is checked without waiting. They
            // leave the dialog open with dlgresult -1.
            h.scan.coderead(code);
            Assert.Equal("son: " + sound + "\n", helpers.output());
            Assert.StartsWith(message, h.dlg.message.text);
            Assert.Equal(-1, h.dlg.dlgresult);
        }
        // None of the refused reads wrote anything to reservation 1.
        Assert.Equal("", helpers.scanned(h, 1));
    }

    [Fact]
    public void a_pp_code_finds_its_reservation_by_tref()
    {
        using host h = open();
        // A code starting with PP takes another lookup path, which matches reservation 5.
        Assert.Equal("son: yes\n", read(h, "PP000000000000000012345678001"));
        Assert.StartsWith("1$", helpers.scanned(h, 5));
        Assert.EndsWith(" Emma Faure Plein tarif 25€", h.scan.lastscanokdetail.text);
    }

    [Fact]
    public void the_external_scanner_reads_bar_codes_and_mixed_up_qr_codes()
    {
        using host h = open();
        h.scan.useexternalscanner.isOn = true;
        // The external scanner's field takes one code per line, read when the newline arrives.
        // This bar code fills only the second ticket slot of reservation 6, so the first slot
        // stays empty before the ';'.
        h.scan.fromextrenalscranncer.text += "6543210987654321\n";
        h.until(() => h.scan.lastscanokdetail.text.Length > 0, 3000);
        Assert.EndsWith(" François Blanc Tarif enfant 12€", h.scan.lastscanokdetail.text);
        Assert.StartsWith(";1$", helpers.scanned(h, 6));

        h.scan.fromextrenalscranncer.text += "IyjO+TditzLiZoK?A8hFCg==\n";
        h.until(() => h.scan.lastscanokdetail.text.Contains("David"), 3000);
        Assert.StartsWith("1$", helpers.scanned(h, 4));

        h.scan.fromextrenalscranncer.text += "0000000000000000\n";
        // An unknown code read from the external scanner is not reported in the dialog. It goes to
        // the last-scan line and the scanner's list.
        h.until(() => h.scan.lastscanokdetail.text.Contains("introuvable"), 3000);
        Assert.EndsWith(" Réservation introuvable pour le spectacle sélectionné", h.scan.lastscanokdetail.text);
        Assert.False(h.dlg.gameObject.activeSelf);
        Assert.True(h.scan.fromscannerlist.activeSelf);
    }

    [Fact]
    public void a_scan_elsewhere_reloads_the_reservations_without_the_wait_panel()
    {
        using host h = open();
        string when = DateTime.Now.ToString(new System.Globalization.CultureInfo("fr-FR"));
        // Another device posts a scan of reservation 3, with its own login and a time in the fr-FR
        // format.
        Assert.Equal("OK", helpers.post(h, "action", "scanned", "loginid", "2", "resid", "3", "scanned", "2$" + when + ";", "showid", "2", "owner", "1"));
        bool panel = false;
        Assert.True(h.until(() =>
        {
            // The |= remembers whether the wait panel showed at any poll while the reservations
            // reloaded, not only at the last one.
            panel |= h.waitpanel.activeSelf;
            return h.scan.stats.text.StartsWith("2/12");
        }, 4000));
        Assert.False(panel);

        h.scan.coderead(helpers.code(3, 1));
        // The refusal message ends with the other device's time exactly as it was posted.
        Assert.Equal("Ticket valide pour ce spectacle mais déjà scanné par accueil@theatre-du-lac.fr le " + when, h.dlg.message.text);
    }

    [Fact]
    public void owner_torch_and_back()
    {
        using host h = open();
        h.scan.ontorchchange(true);
        read(h, helpers.code(1, 2));
        // With the torch on, the controller's torch is expected to be on again after a read.
        Assert.True(h.until(() => h.scan.dcc.torch, 2000));

        h.scan.ddownerslist.GetComponent<Dropdown>().value = 1;
        h.scan.onddownerchange();
        // Owner 2 has a single show, so the list holds the placeholder plus one entry.
        Assert.True(h.until(() => h.scan.showdd.options.Count == 2, 3000));
        Assert.EndsWith(" SO Ombres chinoises", h.scan.showdd.options[1].text);
        Assert.Equal(2, login.loginowner);

        h.scan.coderead("hello");
        // While the refusal dialog is open, onback loads no scene.
        h.scan.onback();
        Assert.Equal(-1, SceneManager.loadedscene);
        h.dlg.close();
        h.scan.onback();
        Assert.Equal(1, SceneManager.loadedscene);
        // Leaving the screen after closing the dialog loads scene 1 and sets the owner back to 1.
        Assert.Equal(1, login.loginowner);
    }
}
