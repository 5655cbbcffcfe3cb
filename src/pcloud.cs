/*
 * Client of the ticketing web service. Each request method posts a form, carrying an action field
 * and its parameters, on one of three channels that each allow one request at a time. Update then
 * delivers the reply text on the main thread, in a frame after the send, through that channel's
 * success or error event. Replies hold one record a line with '*'-separated fields, which the
 * parse methods turn into the typed lists; the position lookups and sort work on those lists.
 * Channel 0 also drives the wait panel and currequest, and DecryptString reads a ticket's QR code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public class pcloud : MonoBehaviour
{
	public string url;

	public GameObject waitpanel;
	/// <summary>
	/// Counter read at each channel-0 send. When it is above 0 the wait panel is not shown, and the
	/// count drops by one when that reply arrives, so setting it to 1 hides the panel for exactly
	/// the next channel-0 request.
	/// </summary>
	public int hidewaitpanel;
	/// <summary>
	/// 1 from a channel-0 send until its reply has been delivered, then 0.
	/// </summary>
	public int currequest;

	/// <summary>
	/// OnSuccess/OnError serve channel 0, OnSuccess3/OnError3 channel 1, and OnSuccess5/OnError5
	/// channel 2.
	/// </summary>
	public event Action<string> OnSuccess, OnError, OnSuccess3, OnError3, OnSuccess5, OnError5;

	public const string aeskey="Bt2-billetterie-theatre-2024-key";
	public const string aesiv="Bt2-billet-iv-16";

	static readonly HttpClient http=new HttpClient();

	// une requête en cours par canal : principal, 3 et 5
	readonly Task<(bool,string)>[] requests=new Task<(bool,string)>[3];
	/// <summary>
	/// Frame in which each channel's request was sent. Update uses it to hold a reply back until a
	/// later frame, even if the task has already completed.
	/// </summary>
	readonly int[] requestframes=new int[3];
	/// <summary>
	/// Whether the current channel-0 request skipped the panel, so that Update decrements
	/// hidewaitpanel instead of hiding the panel.
	/// </summary>
	bool waitpanelhidden;

	[Serializable]
	public class p_show
	{
		public int id;
		public DateTime dt;
		public int room;
		public string showname, prices, tva, status, peoples, internalid;
		public double dauteur, frais, astpcnv;
		public string capacity;
	}

	[Serializable]
	public class p_room
	{
		public int id;
		public string name, shortname, postaladdress;
	}

	[Serializable]
	public class p_user
	{
		public int id;
		public string email, firstname, lastname, titre, nationalite, numss, numcongesspectacle, datenaissance, lieunaissance, postaladd;
	}

	[Serializable]
	public class p_reserve
	{
		public int id, showid;
		public DateTime date;
		public string firstname, lastname, types, printed, refunded, scanned, origin, tpayd;
	}

	[Serializable]
	public class p_sc
	{
		public int id;
		public DateTime timestamp;
		public double amount;
	}

	[Serializable]
	public class p_pm
	{
		public int id;
		public string title;
		public double fixedvalue;
	}

	[Serializable]
	public class p_journal
	{
		public int id;
		public DateTime timestamp;
		public double ht, ttva, tva, ttc;
		public string mp, spectacle, reason;
	}

	[Serializable]
	public class p_owner
	{
		public int id;
		public string name;
	}

	public static List<p_owner> p_owners=new List<p_owner>();

	public List<p_show> p_shows=new List<p_show>();
	public List<p_room> p_rooms=new List<p_room>();
	public List<p_user> p_users=new List<p_user>();
	public List<p_reserve> p_reserves=new List<p_reserve>();
	public List<p_sc> p_scs=new List<p_sc>();
	public List<p_pm> p_pms=new List<p_pm>();
	public List<p_journal> p_journaux=new List<p_journal>();

	// envoie action et paramètres en POST sur le canal, -1 s'il est occupé
	int send(int channel,string action,params (string,object)[] parameters)
	{
		// A busy channel refuses the request with -1 and sends nothing; the caller has to try
		// again once the reply is in.
		if(requests[channel]!=null)
			return -1;

		Dictionary<string,string> form=new Dictionary<string,string>();
		form["action"]=action;
		foreach((string name,object value) in parameters)
			form[name]=value is bool b?(b?"1":"0"):value.ToString();

		requestframes[channel]=Time.frameCount;
		requests[channel]=post(form);
		if(channel==0)
		{
			currequest=1;
			// Decided at send time, so changing hidewaitpanel while the request is pending does
			// not affect it.
			waitpanelhidden=hidewaitpanel>0;
			if(!waitpanelhidden && waitpanel!=null)
				waitpanel.SetActive(true);
		}
		return 0;
	}

	async Task<(bool,string)> post(Dictionary<string,string> form)
	{
		try
		{
			// Any status other than 200 is an error carrying the body; a thrown exception becomes
			// an error carrying its message. The task therefore never faults.
			HttpResponseMessage r=await http.PostAsync(url,new FormUrlEncodedContent(form));
			return (r.StatusCode==HttpStatusCode.OK,await r.Content.ReadAsStringAsync());
		}
		catch(Exception e)
		{
			return (false,e.Message);
		}
	}

	// les réponses sont remises sur le thread principal, dans une frame postérieure à la requête
	void Update()
	{
		for(int channel=0;channel<requests.Length;channel++)
		{
			Task<(bool,string)> t=requests[channel];
			// Skips a free channel, an unfinished request, and a request sent during the current
			// frame.
			if(t==null || !t.IsCompleted || requestframes[channel]>=Time.frameCount)
				continue;
			// Freed before the event fires, so a handler can send again on the same channel.
			requests[channel]=null;
			(bool ok,string s)=t.Result;
			Action<string> ev;
			if(channel==0)
			{
				currequest=0;
				if(waitpanelhidden)
					hidewaitpanel--;
				else if(waitpanel!=null)
					waitpanel.SetActive(false);
				ev=ok?OnSuccess:OnError;
			}
			else if(channel==1)
				ev=ok?OnSuccess3:OnError3;
			else
				ev=ok?OnSuccess5:OnError5;
			// With no subscriber, the reply is dropped.
			ev?.Invoke(s);
		}
	}

	public int getshows(int owner,bool all)
	{
		// All get* methods share channel 0, so a second one returns -1 while the first is pending.
		return send(0,"getshows",("owner",owner),("all",all));
	}

	public int getrooms(int owner,bool all)
	{
		return send(0,"getrooms",("owner",owner),("all",all));
	}

	public int getusers(int owner)
	{
		return send(0,"getusers",("owner",owner));
	}

	public int getreserves(int showid,int owner,bool all)
	{
		return send(0,"getreserves",("showid",showid),("owner",owner),("all",all));
	}

	public int getreserves2(string where,int owner,bool all)
	{
		return send(0,"getreserves2",("where",where),("owner",owner),("all",all));
	}

	public int getsc(int owner)
	{
		return send(0,"getsc",("owner",owner));
	}

	public int getpms(int owner)
	{
		return send(0,"getpms",("owner",owner));
	}

	public int gettransactions(int owner,bool all)
	{
		return send(0,"gettransactions",("owner",owner),("all",all));
	}

	public int getshowdirtycount(int owner,int showid)
	{
		// Uses channel 1, independent of channel 0 and the wait panel.
		return send(1,"getshowdirtycount",("owner",owner),("showid",showid));
	}

	public int scanned(int loginid,int resid,string scanned,int showid,int owner)
	{
		// Uses channel 2, so a scan result can be sent while a channel-0 request is pending.
		return send(2,"scanned",("loginid",loginid),("resid",resid),("scanned",scanned),("showid",showid),("owner",owner));
	}

	// une ligne par enregistrement, champs séparés par '*'
	static List<string[]> rows(string s)
	{
		// Strips '\r' and drops empty lines. For example, "1*a\r\n\n2*b" becomes ["1","a"] and
		// ["2","b"].
		return s.Split('\n').Select(l=>l.TrimEnd('\r')).Where(l=>l.Length>0).Select(l=>l.Split('*')).ToList();
	}

	static int toint(string s)
	{
		// A value that does not parse gives 0.
		int.TryParse(s,out int v);
		return v;
	}

	static double todouble(string s)
	{
		// Invariant culture, so "12.5" reads as 12.5 and a comma decimal does not parse and gives
		// 0.
		double.TryParse(s,NumberStyles.Any,CultureInfo.InvariantCulture,out double v);
		return v;
	}

	static DateTime todate(string s)
	{
		// Requires exactly "yyyy-MM-dd HH:mm:ss"; anything else gives DateTime.MinValue.
		DateTime.TryParseExact(s,"yyyy-MM-dd HH:mm:ss",CultureInfo.InvariantCulture,DateTimeStyles.None,out DateTime v);
		return v;
	}

	public void parseshows(string s)
	{
		// Rows with fewer than 13 fields are dropped, extra fields are ignored, and the previous
		// list is replaced.
		p_shows=rows(s).Where(f=>f.Length>=13).Select(f=>new p_show{id=toint(f[0]),dt=todate(f[1]),room=toint(f[2]),showname=f[3],prices=f[4],tva=f[5],status=f[6],peoples=f[7],internalid=f[8],dauteur=todouble(f[9]),frais=todouble(f[10]),astpcnv=todouble(f[11]),capacity=f[12]}).ToList();
	}

	public void parserooms(string s)
	{
		p_rooms=rows(s).Where(f=>f.Length>=4).Select(f=>new p_room{id=toint(f[0]),name=f[1],shortname=f[2],postaladdress=f[3]}).ToList();
	}

	public void parseusers(string s)
	{
		p_users=rows(s).Where(f=>f.Length>=11).Select(f=>new p_user{id=toint(f[0]),email=f[1],firstname=f[2],lastname=f[3],titre=f[4],nationalite=f[5],numss=f[6],numcongesspectacle=f[7],datenaissance=f[8],lieunaissance=f[9],postaladd=f[10]}).ToList();
	}

	public void parsereserves(string s,bool append)
	{
		List<p_reserve> l=rows(s).Where(f=>f.Length>=11).Select(f=>new p_reserve{id=toint(f[0]),showid=toint(f[1]),date=todate(f[2]),firstname=f[3],lastname=f[4],types=f[5],printed=f[6],refunded=f[7],scanned=f[8],origin=f[9],tpayd=f[10]}).ToList();
		// Append keeps the reserves already loaded, so several replies can be collected into one
		// list.
		if(append)
			p_reserves.AddRange(l);
		else
			p_reserves=l;
	}

	public void parsesc(string s)
	{
		p_scs=rows(s).Where(f=>f.Length>=3).Select(f=>new p_sc{id=toint(f[0]),timestamp=todate(f[1]),amount=todouble(f[2])}).ToList();
	}

	public void parsepms(string s)
	{
		p_pms=rows(s).Where(f=>f.Length>=3).Select(f=>new p_pm{id=toint(f[0]),title=f[1],fixedvalue=todouble(f[2])}).ToList();
	}

	public void parsejournaux(string s)
	{
		p_journaux=rows(s).Where(f=>f.Length>=9).Select(f=>new p_journal{id=toint(f[0]),timestamp=todate(f[1]),ht=todouble(f[2]),ttva=todouble(f[3]),tva=todouble(f[4]),ttc=todouble(f[5]),mp=f[6],spectacle=f[7],reason=f[8]}).ToList();
	}

	public int getshowposfromid(int id)
	{
		// Returns -1 when no show has that id, and the first match when ids repeat.
		return p_shows.FindIndex(x=>x.id==id);
	}

	public int getroomposfromid(int id)
	{
		return p_rooms.FindIndex(x=>x.id==id);
	}

	public int getuserposfromid(int id)
	{
		return p_users.FindIndex(x=>x.id==id);
	}

	public int getreserveposfromid(int id)
	{
		return p_reserves.FindIndex(x=>x.id==id);
	}

	public void sortshowbydate()
	{
		// OrderBy is stable, so shows with equal dates keep their order.
		p_shows=p_shows.OrderBy(x=>x.dt).ToList();
	}

	// code QR d'un billet : Base64 du message "BT2<id réservation>.<rang>" chiffré en AES-CBC
	public static bool DecryptString(string code,ref string msg)
	{
		// msg is assigned only on success and keeps the caller's value on failure.
		try
		{
			using Aes aes=Aes.Create();
			// Aes accepts only 16, 24 or 32 key bytes and a 16-byte IV; any other length throws
			// here and the method returns false.
			aes.Key=Encoding.UTF8.GetBytes(aeskey);
			aes.IV=Encoding.UTF8.GetBytes(aesiv);
			byte[] data=Convert.FromBase64String(code);
			// Invalid Base64 or bad padding throws and returns false. The decrypted text is not
			// checked against the expected form here.
			msg=Encoding.UTF8.GetString(aes.DecryptCbc(data,aes.IV));
			return true;
		}
		catch(Exception)
		{
			return false;
		}
	}
}
