// The host's part: what Unity, the scene and the login screen do before and around the two screens.
// Starts the web service replacement with seed.sql, logs in as the seed's operator, builds a screen's
// GameObjects with every public field wired as the scene would, and runs frames at about 60 a second.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TMPro;
using TicketingService;
using UnityEngine;
using UnityEngine.UI;

public class host : IDisposable
{
    public readonly WebService service;
    public readonly pcloud cloud;
    public readonly GameObject waitpanel = new GameObject("waitpanel");
    public mainscan scan;
    public dlgbox dlg;
    public stats2 stats;

    // sql: run after the seed (the tests' changes to it)
    public host(string sql = "")
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        service = new WebService(port, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")) + sql);

        cloud = new GameObject("cloud").AddComponent<pcloud>();
        cloud.url = "http://127.0.0.1:" + port + "/";
        waitpanel.SetActive(false);
        cloud.waitpanel = waitpanel;

        // the login screen: the seed's operator and its owners
        login.loginid = 1;
        login.loginowner = 1;
        pcloud.p_owners = new List<pcloud.p_owner>
        {
            new pcloud.p_owner { id = 1, name = "Théâtre du Lac" },
            new pcloud.p_owner { id = 2, name = "Compagnie des Ombres" },
        };
    }

    static T add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    public mainscan buildscan()
    {
        Dropdown owners = add<Dropdown>("ddownerslist");
        foreach (pcloud.p_owner o in pcloud.p_owners)
            owners.options.Add(new Dropdown.OptionData(o.name));
        owners.value = pcloud.p_owners.FindIndex(o => o.id == login.loginowner);

        dlg = add<dlgbox>("dlgbox");
        dlg.message = dlg.gameObject.AddComponent<TMP_Text>();
        dlg.gameObject.SetActive(false);

        scan = add<mainscan>("mainscan");
        scan.qdt = add<QRDecodeTest>("qrdecode");
        scan.dcc = add<DeviceCameraController>("camera");
        scan.ddownerslist = owners.gameObject;
        scan.dlg = dlg;
        scan.yes = add<AudioSource>("yes");
        scan.okenfant = add<AudioSource>("okenfant");
        scan.ohno = add<AudioSource>("ohno");
        scan.badshow = add<AudioSource>("badshow");
        scan.alreadyscanned = add<AudioSource>("alreadyscanned");
        scan.refunded = add<AudioSource>("refunded");
        scan.currtime = add<TMP_Text>("currtime");
        scan.fromextrenalscranncer = add<TMP_InputField>("fromextrenalscranncer");
        scan.useexternalscanner = add<Toggle>("useexternalscanner");
        scan.fromscannerlist = new GameObject("fromscannerlist");
        scan.lastscanokdetail = add<TMP_Text>("lastscanokdetail");
        scan.stats = add<TMP_Text>("stats");
        scan.cloud = cloud;
        scan.showdd = add<Dropdown>("showdd");
        return scan;
    }

    public stats2 buildstats()
    {
        stats = add<stats2>("stats2");
        stats.results = add<TMP_InputField>("results");
        stats.showfilter = add<InputField>("showfilter");
        stats.roomfilter = add<InputField>("roomfilter");
        stats.startdatefilter = add<InputField>("startdatefilter");
        stats.enddatefilter = add<InputField>("enddatefilter");
        stats.type = add<TMP_Dropdown>("type");
        stats.cloud = cloud;
        stats.suivicaisse = new GameObject("suivicaisse");
        stats.validatecaisse = new GameObject("validatecaisse");

        // the contract tool, where stats2 runs it: on Linux a file of that exact name, a link to the stand-in
        string exe = Application.streamingAssetsPath + "\\Release\\net8.0\\pdf.exe";
        if (!OperatingSystem.IsWindows())
        {
            File.Delete(exe);
            File.CreateSymbolicLink(exe, Path.Combine(AppContext.BaseDirectory, "pdf"));
        }
        return stats;
    }

    // Runs frames for about ms milliseconds.
    public void run(int ms)
    {
        until(() => false, ms);
    }

    // Runs frames until done holds or ms milliseconds have passed; tells whether it holds.
    public bool until(Func<bool> done, int ms)
    {
        Stopwatch sw = Stopwatch.StartNew();
        while (!done())
        {
            if (sw.ElapsedMilliseconds > ms)
                return false;
            Engine.Frame();
            Thread.Sleep(16);
        }
        return true;
    }

    // Runs the report: type and filters set after the screen's start, then refresh, until it is done.
    public string report(int type, string show = "", string room = "", string start = null, string end = null)
    {
        until(() => stats.startdatefilter.text.Length > 0, 1000);
        stats.type.value = type;
        stats.showfilter.text = show;
        stats.roomfilter.text = room;
        stats.startdatefilter.text = start ?? stats.startdatefilter.text;
        stats.enddatefilter.text = end ?? stats.enddatefilter.text;
        stats.results.text = "";
        stats.refresh();
        until(() => stats.results.text.Length > 0 && Engine.running == 0, 30000);
        return stats.results.text;
    }

    public void Dispose()
    {
        Engine.End();
        service.Dispose();
    }
}
