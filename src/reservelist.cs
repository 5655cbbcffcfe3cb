/*
 * Ticket helpers over pcloud's loaded shows. getcapacity returns a show's capacity string, and
 * toplacestr tallies a reservation's tickets per category and per price, returning a readable
 * summary.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class reservelist : MonoBehaviour
{
	// "catégorie:capacité;..." du spectacle, "" s'il est inconnu
	public static string getcapacity(pcloud cloud,int showid)
	{
		int pos=cloud.getshowposfromid(showid);
		if(pos<0)
			return "";
		return cloud.p_shows[pos].capacity;
	}

	// compte les billets d'une réservation par catégorie (nombre, TTC, HT) et par tarif
	public static string toplacestr(pcloud cloud,int showid,string types,ref List<uint> nbs,ref List<double> amounts,ref List<double> taux,ref List<uint> sold,string printed,string refunded,bool onlyprinted,bool notrefunded,bool refundedtickets,bool onlyplace)
	{
		// An unknown show returns "" and leaves the ref lists as they were.
		int pos=cloud.getshowposfromid(showid);
		if(pos<0)
			return "";
		string[] prices=cloud.p_shows[pos].prices.Split(';');
		string[] tvas=cloud.p_shows[pos].tva.Split(';');
		// One category per ';' part of the capacity; an empty capacity still gives one category.
		int ncat=getcapacity(cloud,showid).Split(';').Length;

		nbs=new List<uint>();
		amounts=new List<double>();
		taux=new List<double>();
		sold=new List<uint>();
		for(int i=0;i<ncat;i++)
		{
			nbs.Add(0);
			amounts.Add(0);
			taux.Add(0);
		}
		for(int i=0;i<prices.Length;i++)
			sold.Add(0);

		// Parallel ';' lists with one entry per ticket. A ticket missing from printed counts as
		// printed, and one missing from refunded counts as not refunded.
		string[] ttab=types.Split(';');
		string[] ptab=printed.Split(';');
		string[] rtab=refunded.Split(';');
		for(int j=0;j<ttab.Length;j++)
		{
			if(!int.TryParse(ttab[j],out int type) || type<0 || type>=prices.Length)
				continue;
			if(onlyprinted && ptab.Length>j && ptab[j]=="0")
				continue;
			bool isrefunded=rtab.Length>j && rtab[j]=="1";
			// A ticket counts only when its refund state is requested; with both flags false
			// nothing counts.
			if(!((notrefunded && !isrefunded) || (refundedtickets && isrefunded)))
				continue;

			// A price is "label:ttc:category:tva index". For example, "Plein:12,50:0:1" with tva
			// "5,5;10" adds 12.5 to category 0 and 12.5/1.10 ≈ 11.36 to taux.
			string[] price=prices[type].Split(':');
			if(price.Length<4)
				continue;
			// An unparsable category reads as 0.
			int.TryParse(price[2],out int category);
			if((onlyplace && category!=0) || category<0 || category>=ncat)
				continue;
			double.TryParse(price[1].Replace(',','.'),NumberStyles.Any,CultureInfo.InvariantCulture,out double ttc);
			double rate=0;
			// A missing or out-of-range tva index leaves the rate at 0, so the amount without tax
			// equals TTC.
			if(int.TryParse(price[3],out int tvaindex) && tvaindex>=0 && tvaindex<tvas.Length)
				double.TryParse(tvas[tvaindex].Replace(',','.'),NumberStyles.Any,CultureInfo.InvariantCulture,out rate);

			nbs[category]++;
			amounts[category]+=ttc;
			taux[category]+=ttc/(1+rate/100);
			sold[type]++;
		}

		List<string> labels=new List<string>();
		for(int i=0;i<sold.Count;i++)
		{
			if(sold[i]>0)
				labels.Add(sold[i]+" "+prices[i].Split(':')[0]);
		}
		return string.Join(", ",labels);
	}
}
