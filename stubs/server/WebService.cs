// Replacement of the theatre's ticketing web service, which can't be had here: an HttpListener on 127.0.0.1
// over an in-memory SQLite database made from schema.sql and a data script. It answers the actions that
// pcloud sends (form fields action, owner, ...), one row a line, fields separated by '*'.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Microsoft.Data.Sqlite;

namespace TicketingService
{
    public class WebService : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");

        public WebService(int port, string datascript)
        {
            db.Open();
            run(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")) + datascript);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
            lock (db)
                db.Dispose();
        }

        void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                int status = 200;
                string answer;
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (db)
                        answer = handle(HttpUtility.ParseQueryString(body));
                }
                catch (Exception e)
                {
                    status = 500;
                    answer = e.Message;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes);
                ctx.Response.Close();
            }
        }

        string handle(NameValueCollection f)
        {
            string owner = f["owner"];
            switch (f["action"])
            {
                case "getshows":
                    return select("shows", f["all"] == "1" ? "" : " AND dt>=datetime('now','localtime','-1 day')", owner);
                case "getrooms":
                    return select("rooms", "", owner);
                case "getusers":
                    return select("users", "", owner);
                case "getsc":
                    return select("sc", "", owner);
                case "getpms":
                    return select("pms", "", owner);
                case "gettransactions":
                    return select("transactions", "", owner);
                case "getreserves":
                    return select("reserves", " AND showid=$p", owner, f["showid"]);
                case "getreserves2":
                    return select("reserves", " AND (" + padded(f["where"]) + ")", owner);
                case "scanned":
                    run("UPDATE shows SET dirtycount=dirtycount+1 WHERE owner=$owner AND id=(SELECT showid FROM reserves WHERE id=$p AND owner=$owner);"
                        + "UPDATE reserves SET scanned=$q WHERE id=$p AND owner=$owner", owner, f["resid"], f["scanned"]);
                    return "OK";
                case "getshowdirtycount":
                    return select("shows", " AND id=$p", owner, f["showid"], "dirtycount||'*'||id");
                default:
                    throw new InvalidOperationException("Action inconnue: " + f["action"]);
            }
        }

        // MySQL takes '2026-12-1 0:0:0'; the stored dates are 'yyyy-MM-dd HH:mm:ss'.
        static string padded(string where)
        {
            return Regex.Replace(where, @"'(\d{4})-(\d{1,2})-(\d{1,2}) (\d{1,2}):(\d{1,2}):(\d{1,2})'", m =>
                string.Format("'{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}'", m.Groups[1].Value, int.Parse(m.Groups[2].Value),
                    int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value), int.Parse(m.Groups[5].Value), int.Parse(m.Groups[6].Value)));
        }

        SqliteCommand command(string sql, string owner, string p, string q)
        {
            SqliteCommand c = db.CreateCommand();
            c.CommandText = sql;
            c.Parameters.AddWithValue("$owner", owner ?? "");
            c.Parameters.AddWithValue("$p", p ?? "");
            c.Parameters.AddWithValue("$q", q ?? "");
            return c;
        }

        void run(string sql, string owner = null, string p = null, string q = null)
        {
            using SqliteCommand c = command(sql, owner, p, q);
            c.ExecuteNonQuery();
        }

        // The owner's rows of a table, without the owner and dirtycount columns, ordered by id.
        string select(string table, string condition, string owner, string p = null, string columns = "*")
        {
            using SqliteCommand c = command("SELECT " + columns + " FROM " + table + " WHERE owner=$owner" + condition + " ORDER BY id", owner, p, null);
            using SqliteDataReader r = c.ExecuteReader();
            StringBuilder sb = new StringBuilder();
            while (r.Read())
            {
                List<string> fields = new List<string>();
                for (int i = 0; i < r.FieldCount; i++)
                {
                    if (r.GetName(i) == "owner" || r.GetName(i) == "dirtycount")
                        continue;
                    fields.Add(r.IsDBNull(i) ? "" : Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture));
                }
                sb.Append(string.Join("*", fields)).Append('\n');
            }
            return sb.ToString();
        }
    }
}
