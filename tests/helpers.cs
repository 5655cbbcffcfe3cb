using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Xunit;

// The screens share static state (login ids, the engine's scene): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class helpers
{
    static readonly StringWriter console = new StringWriter();

    // A ticket's QR code, as the ticketing service prints it.
    public static string code(int resid, int rank)
    {
        using Aes aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(pcloud.aeskey);
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes("BT2" + resid + "." + rank), Encoding.UTF8.GetBytes(pcloud.aesiv)));
    }

    // A host with a fresh scene, its seed changed by sql; what the screens print from now on goes to output().
    public static host start(string sql = "")
    {
        mainscan.pleaserefreshreserve = 0;
        UnityEngine.SceneManagement.SceneManager.loadedscene = -1;
        Console.SetOut(console);
        console.GetStringBuilder().Clear();
        return new host(sql);
    }

    public static string output()
    {
        string s = console.ToString();
        console.GetStringBuilder().Clear();
        return s;
    }

    // A request to the web service replacement, as another device would send it.
    public static string post(host h, params string[] fields)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        for (int i = 0; i < fields.Length; i += 2)
            form[fields[i]] = fields[i + 1];
        using HttpClient http = new HttpClient();
        return http.PostAsync(h.cloud.url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    // The scanned field of a reservation of show 2, on the service.
    public static string scanned(host h, int resid)
    {
        foreach (string line in post(h, "action", "getreserves", "showid", "2", "owner", "1").Split('\n'))
            if (line.StartsWith(resid + "*"))
                return line.Split('*')[8];
        return null;
    }
}
