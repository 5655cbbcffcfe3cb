/*
 * Runs a ticket scanning screen: it loads the owner's shows, rooms and users through a chain of
 * pcloud requests, then lists upcoming shows in a dropdown. Codes come from qdt through coderead
 * and codereadbr, or from an external scanner typing lines into an input field. Each scan is
 * checked against the loaded reservations. A valid scan marks its slot in the reservation's
 * scanned list and sends that list with cloud.scanned. Update polls a per-show dirty count once a
 * second, reloads reservations and scan statistics when it changes, and applies the delayed qdt
 * restart and torch state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UnityEngine.SceneManagement;
using TMPro;
using System.Globalization;
using UnityEngine.UI;

/// <summary>
/// Callback handlers subscribe to a shared cloud event just before a request and unsubscribe in
/// both the success and error handler. They also unsubscribe at once if the request call returns a
/// negative value, so each handler runs at most once per request.
/// </summary>
public class mainscan : MonoBehaviour
{	
	public QRDecodeTest qdt;
	public GameObject ddownerslist;
	
	/// <summary>
	/// Owner active when the scene started, restored into login.loginowner on leave or destroy,
	/// since onddownerchange overwrites that static.
	/// </summary>
	public int saveowner;

	public dlgbox dlg;

	/// <summary>
	/// Reservation id and zero-based ticket slot of the last scan sent; onscanok reads them, so
	/// they must still describe the scan whose request is answering.
	/// </summary>
	private UInt32 resid;
	private UInt32 rang;


	/// <summary>
	/// Last code and its tick time, used to drop the same code read again within 2000 ms in camera
	/// mode.
	/// </summary>
	private string lastcode;
	private int lasttime;

	/// <summary>
	/// A pending qdt.Play, run by Update once TickCount passes pleaseplaytime.
	/// </summary>
	private bool pleaseplay;
	private int pleaseplaytime;

	/// <summary>
	/// A pending torch change: Update applies settorchstat through dcc.setTorch once TickCount
	/// passes pleasesettorchtime.
	/// </summary>
	private bool pleasesettorch;
	private int pleasesettorchtime;
	private bool settorchstat;

	public AudioSource yes;
	public AudioSource okenfant;
	public AudioSource ohno;
	public AudioSource badshow;
	public AudioSource alreadyscanned;
	public AudioSource refunded;

	public TMP_Text currtime;

	public TMP_InputField fromextrenalscranncer;
	public Toggle useexternalscanner;

	/// <summary>
	/// Split-part counts of the external scanner text; a new nlines value means a new line was
	/// typed.
	/// </summary>
	private int lastnlines;
	private int nlines;

	public GameObject fromscannerlist;

	/// <summary>
	/// Id and p_shows index of the selected show, -1 until one is chosen; the dirty count is polled
	/// only while the id is above 0.
	/// </summary>
	private int currentshowid=-1;
	private int currentshowpos=-1;

	public TMP_Text lastscanokdetail;

	public TMP_Text stats;

	/// <summary>
	/// Reservation reload request read by Update: 0 none, 1 normal, 2 reload with the wait panel
	/// hidden.
	/// </summary>
	public static int pleaserefreshreserve;

	public DeviceCameraController dcc;

	private bool lasttorchstat;

	/// <summary>
	/// Next tick at which the dirty count may be polled, and the last count seen.
	/// </summary>
	private int lasttimegetdirtycount;
	private int lastdirtycountvalue;
	public pcloud cloud;

	/// <summary>
	/// Maps dropdown option k (k from 1, option 0 being the placeholder) to p_shows index
	/// ddindexs[k-1].
	/// </summary>
	List<int> ddindexs;
	public Dropdown showdd;

	/// <summary>
	/// Puts back the owner that was active when the scene started.
	/// </summary>
	public void OnDestroy()
	{
		login.loginowner=saveowner;
	}
	
	/// <summary>
	/// Switches login.loginowner to the owner picked in ddownerslist, clears the selected show, and
	/// reloads everything for that owner.
	/// </summary>
	public void onddownerchange()
	{
		currentshowid = -1;
		currentshowpos = -1;

		Dropdown dd=ddownerslist.GetComponent<Dropdown>();
		login.loginowner=pcloud.p_owners[dd.value].id;

		refresh();
	}


	/// <summary>
	/// Both timers start at the current tick, so the first dirty count poll can run as soon as a
	/// show is selected.
	/// </summary>
	void Start()
	{
		lasttimegetdirtycount=System.Environment.TickCount;

		lasttime=System.Environment.TickCount;
		saveowner=login.loginowner;
		refresh();
	}

	/// <summary>
	/// Starts the load chain getshows, getrooms, getusers; each success handler parses its reply
	/// and starts the next step, and the last one fills the show dropdown.
	/// </summary>
	public void refresh()
	{

		cloud.OnSuccess+=ongetshowsuccess;
    	cloud.OnError+=ongetshowerror;
		
		if(cloud.getshows(login.loginowner,false)<0)
		{
			cloud.OnSuccess-=ongetshowsuccess;
    		cloud.OnError-=ongetshowerror;
			
		}	

		// Scanning stays stopped until a show's reservations are loaded.
		qdt.Stop();
	}

	private void ongetshowerror(string s)
	{
		cloud.OnSuccess-=ongetshowsuccess;
    	cloud.OnError-=ongetshowerror;
	}

	private void ongetshowsuccess(string s)
	{
		cloud.OnSuccess-=ongetshowsuccess;
    	cloud.OnError-=ongetshowerror;
	
		cloud.parseshows(s);

		cloud.OnSuccess+=ongetroomsuccess;
    	cloud.OnError+=ongetroomserror;
		
		if(cloud.getrooms(login.loginowner,false)<0)
		{
			cloud.OnSuccess-=ongetroomsuccess;
    		cloud.OnError-=ongetroomserror;
			
		}
	}

	private void ongetroomserror(string s)
	{
		cloud.OnSuccess-=ongetroomsuccess;
    	cloud.OnError-=ongetroomserror;
	}

	private void ongetroomsuccess(string s)
	{
		cloud.OnSuccess-=ongetroomsuccess;
    	cloud.OnError-=ongetroomserror;
	
		cloud.parserooms(s);

		cloud.OnSuccess+=ongetuserssuccess;
    	cloud.OnError+=ongetuserserror;
		
		if(cloud.getusers(login.loginowner)<0)
		{
			cloud.OnSuccess-=ongetuserssuccess;
    		cloud.OnError-=ongetuserserror;
			
		}
	}

	private void ongetuserserror(string s)
	{
		cloud.OnSuccess-=ongetuserssuccess;
    	cloud.OnError-=ongetuserserror;
	}

	private void ongetuserssuccess(string s)
	{
		cloud.OnSuccess-=ongetuserssuccess;
    	cloud.OnError-=ongetuserserror;
		
		cloud.parseusers(s);
		fillshowdd();
	}


	/// <summary>
	/// Reports an error in a dialog in camera mode; in external scanner mode it writes the time and
	/// message to lastscanokdetail, so no dialog blocks typed input.
	/// </summary>
	private void errbox(string s)
	{
		if(!useexternalscanner.isOn)
			dlg.errbox(s);
		else
			lastscanokdetail.text=DateTime.Now.ToLongTimeString()+" "+s;
	}

	/// <summary>
	/// Checks a camera or scanner code against p_reserves of the selected show. Codes that decrypt
	/// are read as "BT2&lt;resid&gt;.&lt;slot&gt;"; others starting with PP, PB, PR or PO are read
	/// as fixed-width text. Every path ends at done, which stops qdt and schedules its restart 1000
	/// ms later.
	/// </summary>
	public void coderead(string code)
	{
		Debug.Log("coderead1:"+code);
		// Anti-rebound: in camera mode, the same code within 2000 ms is dropped but still triggers
		// the delayed restart.
		if(code==lastcode && (System.Environment.TickCount-lasttime)<2000 && !useexternalscanner.isOn)
		{
			qdt.Stop();
			pleaseplay=true;
			pleaseplaytime=System.Environment.TickCount+1000;

			Debug.Log("codereadantirebond(droped):"+code);

			return;
		}
		Debug.Log("coderead2:"+code);
		lastcode=code;

		lasttime=System.Environment.TickCount;

		string outmsg="";
		if(!pcloud.DecryptString(code,ref outmsg))
		{
			// Fixed-width code: characters 18 to 25 hold the reference id and 26 to 28 the
			// one-based slot. For example "00001234" then "003" give refid 1234 and slot index 2.
			if(code.Length>=29 && (code.Substring(0,2)=="PP" 
				 || code.Substring(0,2)=="PB" 
				 || code.Substring(0,2)=="PR"
				 || code.Substring(0,2)=="PO"))
			{
				string refidstr=code.Substring(18,8);
				string printedstr=code.Substring(26,3);

				int refid=-1;
				int printed=-1;
				// int.TryParse sets 0 on failure, so a bad slot becomes -1 after the decrement and
				// is rejected below.
				int.TryParse(refidstr,out refid);
				int.TryParse(printedstr,out printed);
				printed--;
				rang=(UInt32)printed;

				int i;

				// The reservation is found by the "(TREF=<refid>)" tag in its origin text.
				string treftag="(TREF="+refid.ToString()+")";

				for(i=0;i<cloud.p_reserves.Count;i++)
				{
					if(cloud.p_reserves[i].origin.IndexOf(treftag)>=0)
						break;
				}
				if(i==cloud.p_reserves.Count)
				{
					badshow.Play();
					errbox("Réservation introuvable pour le spectacle sélectionné");
					goto done;
				}	
				resid=(UInt32)cloud.p_reserves[i].id;
						
				// printed, refunded and scanned are semicolon lists with one entry per ticket
				// slot; the printed count bounds the slot index.
				string[] printedtab=cloud.p_reserves[i].printed.Split(';');
				if(printed<0 || printed>=printedtab.Length)
				{
					ohno.Play();
					errbox("Numéro d'indice invalide pour cette réservation");
					goto done;			
				}

				// refunded may be shorter than printed; a missing entry means not refunded.
				string[] refundedtab=cloud.p_reserves[i].refunded.Split(';');

				bool refunded=false;
				if(refundedtab.Length>printed)
				{
					if(refundedtab[printed]=="1")
						refunded=true;
				}
				
				if(refunded)
				{
					this.refunded.Play();
					errbox("Ticket remboursé");
					goto done;	
				}

				// The scanned list is padded with empty entries up to the printed count so any
				// valid slot can be indexed and written.
				List<string> scannedtab=cloud.p_reserves[i].scanned.Split(';').ToList();
				while(scannedtab.Count<printedtab.Length)
					scannedtab.Add("");
				
				// A non-empty entry has the form "<loginid>$<date>"; the scanner's email is shown
				// only when both parts exist and the login id is in p_users.
				if(scannedtab[printed].Length!=0)
				{
					string[] scanparts=scannedtab[(int)rang].Split('$');
					int loginid=-1;
					int.TryParse(scanparts[0],out loginid);
					int userpos=cloud.getuserposfromid(loginid);
					if(scanparts.Length>=2 && loginid>=0 && userpos>=0)
					{
							alreadyscanned.Play();
							errbox("Ticket valide pour ce spectacle mais déjà scanné par "+cloud.p_users[userpos].email+" le "+scanparts[1]);
							goto done;		
					}
					
					alreadyscanned.Play();
					errbox("Ticket valide pour ce spectacle mais déjà scanné");

					goto done;

				}
				// The slot is marked locally with the current login id and a French-format date,
				// and the whole list is sent to the server.
				scannedtab[(int)rang]=login.loginid.ToString()+"$"+DateTime.Now.ToString(new CultureInfo("FR-fr"));

				cloud.OnError5+=onscanerr;
				cloud.OnSuccess5+=onscanok;
				if(cloud.scanned(login.loginid,(int)resid,string.Join(';',scannedtab),currentshowid,login.loginowner)<0)
				{
					errbox("Erreur dans cloud.scanned");
					ohno.Play();

					cloud.OnError5-=onscanerr;
					cloud.OnSuccess5-=onscanok;
				}
				goto done;
			}
			ohno.Play();
			errbox("Erreur à la lecture du code");
			goto done;
		}
		
		// The decrypted text must be "BT2" followed by something, for example "BT2123.2" gives
		// reservation 123 and slot index 1.
		if(outmsg.Length<=3 || outmsg.Substring(0,3)!="BT2")
		{
			ohno.Play();
			errbox("Code lu incohérent");
			goto done;
		}
		string[] tab=outmsg.Substring(3).Split('.');
		if(tab.Length!=2)
		{
			ohno.Play();
			errbox("Code lu invalide");
			goto done;
		}
		
		if(!UInt32.TryParse(tab[0],out resid))
		{
			ohno.Play();
			errbox("Numéro de réservation invalide");
			goto done;
		}

		// The slot is one-based in the code; 0 is rejected, then it is made zero-based.
		if(!UInt32.TryParse(tab[1],out rang) || rang<1)
		{
			ohno.Play();
			errbox("Numéro d'indice de la réservation invalide");
			goto done;
		}
		rang--;

		//cherchons si le id fait partit des shows charger
		int j;
		for(j=0;j<cloud.p_reserves.Count;j++)
		{
			if(cloud.p_reserves[j].id==resid)
				break;
		}
		if(j==cloud.p_reserves.Count)
		{
			badshow.Play();
			errbox("Réservation introuvable pour le spectacle sélectionné");
			goto done;
		}	
						
		string[] ptab=cloud.p_reserves[j].printed.Split(';');
		if(rang>=ptab.Length)
		{
			ohno.Play();
			errbox("Numéro d'indice invalide pour cette réservation");
			goto done;			
		}


		//on fait le scan chez moi puis on envoi au serveur

		string[] rtab=cloud.p_reserves[j].refunded.Split(';');

		bool isrefunded=false;
		if(rtab.Length>rang)
		{
			if(rtab[rang]=="1")
				isrefunded=true;
		}

	
		if(isrefunded)
		{
			refunded.Play();
			errbox("Ticket remboursé");
			goto done;	
		}


		List<string> stab=cloud.p_reserves[j].scanned.Split(';').ToList();
		while(stab.Count<ptab.Length)
			stab.Add("");
		
		if(stab[(int)rang].Length!=0)
		{
			string[] scanparts=stab[(int)rang].Split('$');
			int loginid=-1;
			int.TryParse(scanparts[0],out loginid);
			int userpos=cloud.getuserposfromid(loginid);
			if(scanparts.Length>=2 && loginid>=0 && userpos>=0)
			{
					alreadyscanned.Play();
					errbox("Ticket valide pour ce spectacle mais déjà scanné par "+cloud.p_users[userpos].email+" le "+scanparts[1]);
					goto done;		
			}
			
			alreadyscanned.Play();
			errbox("Ticket valide pour ce spectacle mais déjà scanné");

			goto done;
		}
		stab[(int)rang]=login.loginid.ToString()+"$"+DateTime.Now.ToString(new CultureInfo("FR-fr"));

		cloud.OnError5+=onscanerr;
		cloud.OnSuccess5+=onscanok;
		if(cloud.scanned(login.loginid,(int)resid,string.Join(';',stab),currentshowid,login.loginowner)<0)
		{
			errbox("Erreur dans cloud.scanned");
			ohno.Play();

			cloud.OnError5-=onscanerr;
			cloud.OnSuccess5-=onscanok;

		}

	// Common exit: stop qdt and let Update restart it 1000 ms later.
	done:
		qdt.Stop();
		pleaseplay=true;
		pleaseplaytime=System.Environment.TickCount+1000;
	}

	/// <summary>
	/// Handles a 16-digit barcode. The reservation whose origin contains "cb=&lt;code&gt;" is used,
	/// and the slot is the count of "cb=" tags before the match. The remaining checks and the send
	/// match coderead.
	/// </summary>
	public void codereadbr(string code)
	{
		Debug.Log("codereadbr1:"+code);
		if(code==lastcode && (System.Environment.TickCount-lasttime)<2000 && !useexternalscanner.isOn)
		{
			qdt.Stop();
			pleaseplay=true;
			pleaseplaytime=System.Environment.TickCount+1000;

			Debug.Log("codereadantirebond(droped):"+code);

			return;
		}
		Debug.Log("codereadbr2:"+code);
		lastcode=code;

		lasttime=System.Environment.TickCount;		

		int i;

		string cbstr="cb="+code;
	
		int cbpos=-1;

		for(i=0;i<cloud.p_reserves.Count;i++)
		{
			cbpos=cloud.p_reserves[i].origin.IndexOf(cbstr);
			if(cbpos>=0)
				break;
		}
		if(i==cloud.p_reserves.Count)
		{
			badshow.Play();
			errbox("Réservation introuvable pour le spectacle sélectionné");
			goto done;
		}	

		int printed=0;

		rang=0;
		// For origin "cb=111;cb=222" and code 222, the text before the match splits into two
		// parts, giving slot 1; a match at the start gives one part and slot 0.
		string[] cbsbefore=cloud.p_reserves[i].origin.Substring(0,cbpos).Split("cb=");

		if(cbsbefore.Length>1)
		{
			printed=cbsbefore.Length-1;
			rang=(UInt32)printed;
		}
		resid=(UInt32)cloud.p_reserves[i].id;
				
		string[] printedtab=cloud.p_reserves[i].printed.Split(';');
		if(printed>=printedtab.Length)
		{
			ohno.Play();
			errbox("Numéro d'indice invalide pour cette réservation");
			goto done;			
		}

		string[] refundedtab=cloud.p_reserves[i].refunded.Split(';');

		bool refunded=false;
		if(refundedtab.Length>printed)
		{
			if(refundedtab[printed]=="1")
				refunded=true;
		}
		
		if(refunded)
		{
			this.refunded.Play();
			errbox("Ticket remboursé");
			goto done;	
		}

		List<string> scannedtab=cloud.p_reserves[i].scanned.Split(';').ToList();
		while(scannedtab.Count<printedtab.Length)
			scannedtab.Add("");
		
		if(scannedtab[printed].Length!=0)
		{
			string[] scanparts=scannedtab[(int)rang].Split('$');
			int loginid=-1;
			int.TryParse(scanparts[0],out loginid);
			int userpos=cloud.getuserposfromid(loginid);
			if(scanparts.Length>=2 && loginid>=0 && userpos>=0)
			{
					alreadyscanned.Play();
					errbox("Ticket valide pour ce spectacle mais déjà scanné par "+cloud.p_users[userpos].email+" le "+scanparts[1]);
					goto done;		
			}
			
			alreadyscanned.Play();
			errbox("Ticket valide pour ce spectacle mais déjà scanné");

			goto done;

		}
		scannedtab[(int)rang]=login.loginid.ToString()+"$"+DateTime.Now.ToString(new CultureInfo("FR-fr"));

		cloud.OnError5+=onscanerr;
		cloud.OnSuccess5+=onscanok;
		if(cloud.scanned(login.loginid,(int)resid,string.Join(';',scannedtab),currentshowid,login.loginowner)<0)
		{
			errbox("Erreur dans cloud.scanned");
			ohno.Play();

			cloud.OnError5-=onscanerr;
			cloud.OnSuccess5-=onscanok;
		}


	done:
		qdt.Stop();
		pleaseplay=true;
		pleaseplaytime=System.Environment.TickCount+1000;
	}


	/// <summary>
	/// A failed scan send plays the error sound, reports it and schedules the torch to be restored.
	/// </summary>
	void onscanerr(string s)
	{
    	cloud.OnError5-=onscanerr;
		cloud.OnSuccess5-=onscanok;
		ohno.Play();
		settorchstat=lasttorchstat;
		pleasesettorchtime=System.Environment.TickCount+500;
		pleasesettorch=true;
		errbox("Erreur dans onscanerr: "+s);
	}

	/// <summary>
	/// After a successful send, shows the time, holder name and, when the slot's price entry has at
	/// least six colon fields, its label and amount.
	/// </summary>
	void onscanok(string s)
	{
		bool playsaudioenfant=false;
    	cloud.OnError5-=onscanerr;
		cloud.OnSuccess5-=onscanok;

		int reservepos=cloud.getreserveposfromid((int)resid);
		if(reservepos>=0)
		{
			lastscanokdetail.text=DateTime.Now.ToLongTimeString();
			lastscanokdetail.text+=" "+cloud.p_reserves[reservepos].firstname+" "+cloud.p_reserves[reservepos].lastname+" ";

				
			// types holds one price index per slot, into the colon-separated entries of the
			// selected show's prices list.
			string[] typetab=cloud.p_reserves[reservepos].types.Split(';');
			if(typetab.Length>rang)
			{
				int pricepos=-1;
				if(int.TryParse(typetab[rang],out pricepos))
				{
					
					string[] pricetab=cloud.p_shows[currentshowpos].prices.Split(';');
					if(pricetab.Length>pricepos)
					{

						string[] price=pricetab[pricepos].Split(':');
						if(price.Length>=6)
						{
							lastscanokdetail.text+=price[0]+" "+price[1]+"€";
							// Labels containing "enfant", in any case, play okenfant instead of
							// yes.
							if(price[0].IndexOf("enfant",StringComparison.OrdinalIgnoreCase)>=0)
								playsaudioenfant=true;
						}

						
					}
				}
			}

		}

		if(playsaudioenfant)
			okenfant.Play();
		else
			yes.Play();
		settorchstat=lasttorchstat;
		pleasesettorchtime=System.Environment.TickCount+500;
		pleasesettorch=true;
	}

	/// <summary>
	/// Returns the last complete line of the scanner text, which ends with a newline. For "A\nB\n"
	/// the split gives three parts, nlines 3, and "B" is returned; text without a newline is
	/// returned whole with nlines 1.
	/// </summary>
	string getlastline(string s)
	{
		nlines=0;
		if(s.Length==0)
			return s;
		
		string[] tab=s.Split('\n');
		
		nlines=tab.Length;
		if(nlines>1)
			return tab[nlines-2];
		return s;
	}
	
	// Update is called once per frame
	void Update()
	{	
		// In external scanner mode, qdt is stopped and the input field is kept focused so typed
		// scans land in it.
		if(!useexternalscanner.isOn)
		{
			fromscannerlist.SetActive(false);
		}
		else
		{
			fromscannerlist.SetActive(true);

			// While dlg.dlgresult is -1, scanner input is not read, and onback is refused as well.
			if(dlg.dlgresult == -1)
				goto afterscanner;
			
			qdt.Stop();

			if(!fromextrenalscranncer.isFocused)
				fromextrenalscranncer.Select();

			string l=getlastline(fromextrenalscranncer.text);

			// Only a change in line count triggers a read, so each typed line is handled once.
			if(lastnlines!=nlines)
			{
				bool isbarcode=false;
				// Exactly 16 digits are treated as a barcode; anything else goes through
				// decryption.
				if(l.Length==16)
				{
					int pos;
					for(pos=0;pos<16;pos++)
					{
						if(l[pos]<'0' || l[pos]>'9')
							break;
					}
					if(pos==16)
					{
						Debug.Log("BR:"+l);
						isbarcode=true;
					}
				}
				Debug.Log(nlines.ToString()+"["+l+"]");
			
				lastnlines=nlines;

				if(l.Length>0)
				{
					if(isbarcode)
					{
						codereadbr(l);
					}
					else
					{
						string outmsg="";
						if(pcloud.DecryptString(l,ref outmsg))
							coderead(l);
						else
						{
							string dirty=l;

							// If decryption fails, the listed letter pairs are swapped one
							// character at a time, each only once, and decryption is retried only
							// if the text changed.
							for(int i=0;i<l.Length;i++)
							{
								char c=l[i];
								switch(c)
								{
									case 'Q': c='A';break;
									case 'W': c='Z';break;
									case '?': c='M';break;
									case 'Z': c='W';break;

									case 'A': c='Q';break;
								}

								l=l.Substring(0,i)+c.ToString()+l.Substring(i+1);
							}
							
							if(dirty!=l && 
								 pcloud.DecryptString(l,ref outmsg))
								coderead(l);
						}
					}
					

					// Past ten parts the field is cleared and counters reset, so the text does not
					// grow without bound.
					if(nlines>10)
					{
						fromextrenalscranncer.text="";
						lastnlines=0;
						nlines=0;
					}
				}
			}
		}
		
	afterscanner:

		if(pleasesettorch && pleasesettorchtime<System.Environment.TickCount)
		{
			pleasesettorch=false;
			dcc.setTorch(settorchstat);
		}

		DateTime dt=System.DateTime.Now;
		currtime.text=dt.Day.ToString("00")+"/"+dt.Month.ToString("00")+"/"+dt.Year.ToString("0000")+" "+dt.Hour.ToString("00")+":"+dt.Minute.ToString("00")+":"+dt.Second.ToString("00")+"."+dt.Millisecond.ToString("000");

		// The delayed qdt restart runs only in camera mode, and also schedules the torch to be
		// restored 500 ms later.
		if(!useexternalscanner.isOn && pleaseplay && pleaseplaytime<System.Environment.TickCount)
		{
			pleaseplay=false;
			qdt.Play();
			settorchstat=lasttorchstat;
			pleasesettorchtime=System.Environment.TickCount+500;
			pleasesettorch=true;
		}
		
		// Reservations reload only when cloud.currequest is 0, so the reload does not start while
		// another request is pending.
		if(pleaserefreshreserve!=0 && cloud.currequest==0)
		{
			bool hideit=(pleaserefreshreserve==2);
			pleaserefreshreserve=0;
			refreshreserve(hideit);
		}

		// The next poll is allowed only after a reply sets lasttimegetdirtycount 1000 ms ahead.
		if(	currentshowid>0 && System.Environment.TickCount>=lasttimegetdirtycount)
		{
			cloud.OnSuccess3+=ongetshowdirtycountok;
    		cloud.OnError3+=ongetshowdirtycounterr;
			
			if(cloud.getshowdirtycount(login.loginowner,currentshowid)<0)
			{
				cloud.OnSuccess3-=ongetshowdirtycountok;
				cloud.OnError3-=ongetshowdirtycounterr;
			}	
		}
	}

	/// <summary>
	/// Option 0 is the placeholder, so choosing it only stops scanning; other options map through
	/// ddindexs[value-1].
	/// </summary>
	public void selectedshowchange()
	{
		if(showdd.value<=0)
		{
			qdt.Stop();
			return;
		}
		
		currentshowid=cloud.p_shows[ddindexs[showdd.value-1]].id;
		currentshowpos=ddindexs[showdd.value-1];

		pleaserefreshreserve=1;
	}

	/// <summary>
	/// Loads reservations of the selected show; with hidewaitpanel it increments
	/// cloud.hidewaitpanel before the request.
	/// </summary>
	void refreshreserve(bool hidewaitpanel)
	{
		cloud.OnError+=ongetreserveerror;
    	cloud.OnSuccess+=ongetreservesuccess;
		if(hidewaitpanel)
			cloud.hidewaitpanel++;
		
		if(cloud.getreserves(currentshowid,login.loginowner,false)<0)
		{
			cloud.OnError-=ongetreserveerror;
    		cloud.OnSuccess-=ongetreservesuccess;

		}
	}
	private void ongetreserveerror(string s)
	{
		cloud.OnError-=ongetreserveerror;
    	cloud.OnSuccess-=ongetreservesuccess;
	}

	/// <summary>
	/// Parses the reservations, then counts, for every slot whose price entry has "0" as its third
	/// field and which is not refunded, the printed and the scanned tickets. After that it restarts
	/// qdt.
	/// </summary>
	private void ongetreservesuccess(string s)
	{
		cloud.OnError-=ongetreserveerror;
    	cloud.OnSuccess-=ongetreservesuccess;

		cloud.parsereserves(s,false);

		int i,j;
		int sumtot=0;
		int sumscanned=0;

		string[] pricetab=cloud.p_shows[currentshowpos].prices.Split(';');

		for(i=0;i<cloud.p_reserves.Count;i++)
		{

			string[] ttab=cloud.p_reserves[i].types.Split(';');
			string[] ptab=cloud.p_reserves[i].printed.Split(';');

			string[] stab=cloud.p_reserves[i].scanned.Split(';');

			string[] rtab=cloud.p_reserves[i].refunded.Split(';');

			for( j=0;j<ptab.Length;j++)
			{	
				int pricepos=-1;
				// A type that fails to parse becomes 0, the first price entry; an index outside
				// pricetab skips the slot.
				int.TryParse(ttab[j],out pricepos);

				if(pricepos<0 || pricepos>=pricetab.Length)
					continue;

				string[] price=pricetab[pricepos].Split(':');

				if(price[2]!="0")
					continue;
				
				if(rtab.Length>j)
				{
					if(rtab[j]=="1")
						continue;
				}
				
				// A slot counts toward the total only when its printed entry is not "0", while any
				// non-empty scan entry counts as scanned.
				if(ptab[j]!="0")
					sumtot++;
				
				if(stab.Length>j)
				{
					if(stab[j].Length>0)
						sumscanned++;
				}
			}
		}


		// An empty total shows 0%, avoiding a division by zero; 3 scanned of 4 shows "3/4 scannés
		// (75.00%)".
		float pourc=sumtot==0?0:(float)sumscanned/sumtot;
		pourc*=100;
		stats.text=sumscanned.ToString()+"/"+sumtot.ToString()+" scannés ("+pourc.ToString("0.00")+"%)";
		


		qdt.Play();
		settorchstat=lasttorchstat;
		pleasesettorchtime=System.Environment.TickCount+500;
		pleasesettorch=true;
	}




	/// <summary>
	/// Returns to scene 1 after stopping qdt and restoring the saved owner.
	/// </summary>
	public void onback()
	{
		if(dlg.dlgresult == -1)
			return;
		
		qdt.Stop();
		
		login.loginowner=saveowner;
			
		SceneManager.LoadScene(1);		
	}

	/// <summary>
	/// Returns the short name of the room with this id, or "??" when it is not loaded.
	/// </summary>
	string getroomshortname(int id)
	{
		int i;
		int rpos=-1;
		for(i=0;i<cloud.p_rooms.Count;i++)
		{
			if(id==cloud.p_rooms[i].id)
			{
				rpos=i;
				break;
			}
		}

		if(rpos>=0 && cloud.p_rooms.Count>rpos)
			return cloud.p_rooms[rpos].shortname;

		return "??";
	}

	/// <summary>
	/// Lists shows dated no earlier than 180 minutes ago, each as "&lt;fr-FR date&gt; &lt;room&gt;
	/// &lt;name&gt;", sorts them by date and then inserts the placeholder at index 0. The sort must
	/// run before the insert, because it keeps ddindexs aligned with options by position.
	/// </summary>
	public void fillshowdd()
	{
		ddindexs=new List<int>();
		showdd.options=new List<Dropdown.OptionData>();


		DateTime nt=DateTime.Now+new TimeSpan(0,-180,0);
		for(int i=0;i<cloud.p_shows.Count;i++)
		{
			if(cloud.p_shows[i].dt<nt)
				continue;
			
			string sr=getroomshortname(cloud.p_shows[i].room);
			
			Dropdown.OptionData od=new Dropdown.OptionData(cloud.p_shows[i].dt.ToString(new CultureInfo("fr-FR"))+" "+sr+" "+cloud.p_shows[i].showname);
			showdd.options.Add(od);
			ddindexs.Add(i);
		}

		sortdd();

		Dropdown.OptionData chooseod=new Dropdown.OptionData("Choisissez un spectacle...");
		showdd.options.Insert(0,chooseod);
		showdd.captionText.text="Choisissez un spectacle...";
		showdd.value=0;
	}

	/// <summary>
	/// Bubble sort on the date in the first two space-separated parts of each option text, in the
	/// form dd/MM/yyyy HH:mm:ss that fillshowdd writes. After each swap it restarts from the top,
	/// and it stops after a full pass with no swap.
	/// </summary>
	void sortdd()
	{
		bool checkAgain=true;
		while (checkAgain)
		{   
			for (int i = 0; i < showdd.options.Count - 1; i++)
			{
				Dropdown.OptionData cur = showdd.options[i];
				Dropdown.OptionData next = showdd.options[i+1];
				string[] subscur=cur.text.Split(' ');
				string[] subsnext=next.text.Split(' ');
				
				if(subscur.Length>=2 && subsnext.Length>=2)
				{
				DateTime dtcur=System.DateTime.ParseExact(subscur[0]+" "+subscur[1], 
				"dd/MM/yyyy HH:mm:ss", 
				System.Globalization.CultureInfo.InvariantCulture);
				
				DateTime dtnext=System.DateTime.ParseExact(subsnext[0]+" "+subsnext[1], 
				"dd/MM/yyyy HH:mm:ss", 
				System.Globalization.CultureInfo.InvariantCulture);
				
				if (dtcur>dtnext)
				{
					showdd.options[i].text = next.text; 
					showdd.options[i + 1].text = cur.text;//I have won a swap. 
				
					int tmpi;
					// The ddindexs entries are swapped with the texts so each option still maps to
					// its show.
					tmpi=ddindexs[i];
					ddindexs[i]=ddindexs[i+1];
					ddindexs[i+1]=tmpi;

			   		goto check;//I need to break the for loop to restart to scratch for int i=0.
				}
				}
			}


			checkAgain=false;//If the code reaches that point then there have been no more swaps and no need for a reboot.

			check:
			;

		}
	}

	/// <summary>
	/// The reply is "&lt;count&gt;*&lt;other&gt;"; a changed count queues a reservation reload,
	/// with the wait panel shown only when the previous count was -1.
	/// </summary>
	private void ongetshowdirtycountok(string s)
	{
		cloud.OnSuccess3-=ongetshowdirtycountok;
    	cloud.OnError3-=ongetshowdirtycounterr;
		string[] tab=s.Split('*');
		if(tab.Length==2)
		{
			int newcount=0;
			if(int.TryParse(tab[0],out newcount))
			{
				if(newcount!=lastdirtycountvalue)
				{
					pleaserefreshreserve=(lastdirtycountvalue==-1?1:2);
					lastdirtycountvalue=newcount;
				}
			}
		}

		// Success and error both allow the next poll one second later.
		lasttimegetdirtycount=System.Environment.TickCount+1000;
	}

	private void ongetshowdirtycounterr(string s)
	{
		cloud.OnSuccess3-=ongetshowdirtycountok;
    	cloud.OnError3-=ongetshowdirtycounterr;


		lasttimegetdirtycount=System.Environment.TickCount+1000;

		Debug.LogError("ongetshowdirtycounterr "+s);
	}

	
	/// <summary>
	/// Stores the torch state that each later delayed torch change puts back.
	/// </summary>
	public void ontorchchange(bool stat)
	{
		lasttorchstat=stat;
	}

}
