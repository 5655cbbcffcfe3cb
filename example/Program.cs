// The example host: dotnet run --project example -- scan | stats TYPE [SHOW] [ROOM] [START] [END]
using System;
using System.Linq;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs the screens from a console. "scan" reads commands and scanned codes from standard input.
/// "stats" prints one report.
/// </summary>
static class Program
{
    /// <summary>
    /// Returns 0 after either mode. Any other arguments, or a TYPE that does not parse as an int,
    /// print the usage and return 1.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "scan")
        {
            using host h = new host();
            h.buildscan();
            // Runs about 1.8 s of frames before the first printout, because pcloud hands replies
            // to the screen only in a later frame's Update.
            h.run(1800);
            show(h);
            string line;
            // Each line is echoed, handled, and given another 1.8 s of frames before the state is
            // printed. The loop ends when ReadLine returns null at end of input.
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                command(h, line.Trim());
                h.run(1800);
                show(h);
            }
            return 0;
        }
        if (args.Length > 1 && args[0] == "stats" && int.TryParse(args[1], out int type))
        {
            using host h = new host();
            h.buildstats();
            // SHOW and ROOM default to "". START and END stay null, so report keeps whatever dates
            // the screen filled in itself.
            Console.WriteLine(h.report(type, args.ElementAtOrDefault(2) ?? "", args.ElementAtOrDefault(3) ?? "", args.ElementAtOrDefault(4), args.ElementAtOrDefault(5)));
            h.run(1000);
            return 0;
        }
        Console.Error.WriteLine("usage: scan (commands on standard input) | stats TYPE [SHOW] [ROOM] [START] [END]");
        return 1;
    }

    // One line of standard input, as the scene's controls or the camera would hand it to the screen.
    static void command(host h, string line)
    {
        mainscan scan = h.scan;
        // Only the first space splits, so the argument may itself contain spaces. For example,
        // "owner 2" gives the command "owner" and the argument "2"; a line with no space gets an
        // empty argument.
        string[] w = line.Split(' ', 2);
        string arg = w.Length > 1 ? w[1] : "";
        switch (w[0])
        {
            case "show":
                // A non-numeric argument selects option 0.
                scan.showdd.value = int.TryParse(arg, out int n) ? n : 0;
                scan.selectedshowchange();
                return;
            case "owner":
                // The argument is matched against owner ids, not positions: "owner 2" selects
                // index 1 with the host's two owners. An id that matches nothing yields -1, which
                // is what the dropdown gets.
                scan.ddownerslist.GetComponent<UnityEngine.UI.Dropdown>().value = pcloud.p_owners.FindIndex(o => o.id.ToString() == arg);
                scan.onddownerchange();
                return;
            case "ext":
                // Only the toggle is set and no handler is called. Any argument other than "on"
                // turns it off.
                scan.useexternalscanner.isOn = arg == "on";
                return;
            case "torch":
                scan.ontorchchange(arg == "on");
                return;
            case "ok":
                h.dlg.close();
                return;
            case "back":
                scan.onback();
                return;
        }
        // A line that is not a command counts as a scanned code. With the external scanner on, it
        // is appended to the input field with a newline. Otherwise the camera must be decoding
        // within 3 s, or the code is dropped with a message.
        if (scan.useexternalscanner.isOn)
            scan.fromextrenalscranncer.text += line + "\n";
        else if (h.until(() => scan.qdt.decoding, 3000))
            scan.coderead(line);
        else
            Console.WriteLine("caméra arrêtée: code non lu");
    }

    static void show(host h)
    {
        mainscan scan = h.scan;
        // Looks the owner up by login.loginowner. The null-conditional prints an empty name when
        // no owner has that id.
        Console.WriteLine("propriétaire: " + pcloud.p_owners.FirstOrDefault(o => o.id == login.loginowner)?.name);
        for (int i = 0; i < scan.showdd.options.Count; i++)
            Console.WriteLine((i == scan.showdd.value ? " *" : "  ") + i + ": " + scan.showdd.options[i].text);
        Console.WriteLine("stats: " + scan.stats.text);
        Console.WriteLine("dernier scan: " + scan.lastscanokdetail.text);
        if (h.dlg.gameObject.activeSelf)
            Console.WriteLine("message: " + h.dlg.message.text);
        Console.WriteLine("scanner externe: " + (scan.useexternalscanner.isOn ? "oui" : "non") + ", caméra: " + (scan.qdt.decoding ? "en lecture" : "arrêtée") + ", lampe: " + (scan.dcc.torch ? "allumée" : "éteinte"));
        // Stays -1 until SceneManager.LoadScene has been called.
        if (SceneManager.loadedscene >= 0)
            Console.WriteLine("scène chargée: " + SceneManager.loadedscene);
    }
}
