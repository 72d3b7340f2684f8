/*
 * Parses store JSON for in-app credits. GoogleReceipt unwraps a receipt nested as JSON strings
 * inside JSON. GetProducts reads a fixed set of product entries and splits them by store.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BestHTTP;

/// <summary>
/// product 영수증 정보
/// </summary>
[Serializable] public class IVGoogleReceiptData
{
	public string productID;
	public string transactionID;
	public string orderID;
	public string packageName;
	public string purchaseToken;
	public string purchaseDate;
	public string purchaseState;

}
/// <summary>
/// product 정보
/// </summary>
[Serializable] public class IVProductData
{
	public string name;
	public int    credits;
	public string uuid;
	public string store;
	public bool   popular;
	public bool   bestprice;
}


public static class CreditJsonHelper
{
	/// <summary>
	/// The outer object's "Payload" string is parsed as JSON. Its "json" string is parsed again and
	/// mapped onto IVGoogleReceiptData by field name.
	/// </summary>
	public static IVGoogleReceiptData GoogleReceipt(string json)
	{
		try
		{
			string payload = (string)JObject.Parse(json)["Payload"];
			payload.Replace(@"\","");
			string googlereceipt = (string)JObject.Parse(payload)["json"];
			var data = JObject.Parse(googlereceipt).ToObject<IVGoogleReceiptData>();
			return data;
		}
		catch(Exception e)
		{
			// Any parse or cast failure is logged and ends in a null result.
			Debug.LogException(e);
		}

		return null;
	}

	/// <summary>
	/// Both lists are always created, even when nothing is added to them.
	/// </summary>
	public static void GetProducts(string jsondata,out List<IVProductData> google,out List<IVProductData> appstore)
	{
		var Data = JObject.Parse(jsondata);

		google = new List<IVProductData>() ;
		appstore = new List<IVProductData>();

		// Reads exactly the keys "0" through "9". A missing key or field makes the indexing or
		// cast throw, and nothing here catches it.
		for(int i=0;i<10;i++)
		{
			var p = new IVProductData();
			p.name = Data[$"{i}"]["definitionId"].ToString();
			p.credits = (int)Data[$"{i}"]["credits"];
			p.uuid = Data[$"{i}"]["uuid"].ToString() ;
			p.store = Data[$"{i}"]["store"].ToString();
			p.popular = (bool)Data[$"{i}"]["popular"];
			p.bestprice = (bool)Data[$"{i}"]["bestprice"];
			// The match is case-sensitive, so any store text that does not contain "Google" lands
			// in appstore.
			if(p.store.Contains("Google"))
				google.Add(p);
			else
                appstore.Add(p);

		}
	}
}
