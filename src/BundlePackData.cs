/*
 * Describes a purchasable bundle: currency and crate contents, store ids, VIP points, discount and
 * a UTC time window. Eligible combines the app-version match, that window and PlayerHasAllBikes,
 * which looks up each listed crate in CratePerc.allBikecrates and checks its bikes against
 * PlayerBikeXpData.objectList.
 */
using System.Collections.Generic;
using Facebook.Unity;
using System;
using System.Linq;
using UnityEngine;

public class BundlePackData
{
	public class ItemCurrency
	{
		public CurrencyType currency_type;
		public string icon_type;
		public int quantity_type;

		public ItemCurrency(CurrencyType currency_type, string icon_type, int quantity_type)
		{
			this.currency_type = currency_type;
			this.icon_type = icon_type;
			this.quantity_type = quantity_type;
		}
	}

	public class ItemCrate
	{
		public string lbl_crate;
		public string icon_crate;
		public string dt_crate;

		public ItemCrate(string lbl_crate, string icon_crate, string dt_crate)
		{
			this.lbl_crate = lbl_crate;
			this.icon_crate = icon_crate;
			this.dt_crate = dt_crate;
		}
	}

	public static Dictionary<int, BundlePackData> objectList;

	public int id;
	public string lbl_name;
	public List<string> version;
	public List<ItemCurrency> itemCurrency = new List<ItemCurrency>();
	public List<ItemCrate> itemCrate = new List<ItemCrate>();

	public string storeapple;
	public string storegoogle;
	public int vip_points;
	public int discount;
	public DateTime timeStart;
	public DateTime timeEnd;

	public double Time { get { return (timeEnd - timeStart).TotalHours; } }

	public bool Eligible
	{
		get {
			// Reading Eligible stamps an unset start with the current time, so the window opens at
			// the first check and Time shrinks from that point on.
			if (timeStart == default(DateTime))
				timeStart = DateTime.UtcNow;
			
			return IsThisVersion && DateTime.UtcNow >= timeStart && DateTime.UtcNow < timeEnd && !PlayerHasAllBikes();
		}
	}
	/// <summary>
	/// Count == 0 is tested first, so version[0] is only read on a non-empty list; an empty first
	/// entry matches every app version.
	/// </summary>
	public bool IsThisVersion { get { return version == null || version.Count == 0 || version.Contains(Application.version) || string.IsNullOrEmpty(version[0]); } }

	public bool checkd = false;

	private bool PlayerHasAllBikes()
	{
		bool allHaved = true;
		for (var i = 0; i < itemCrate.Count; i++)
		{
			if (CratePerc.allBikecrates.ContainsKey(itemCrate[i].dt_crate))
			{
				List<CratePerc> list = CratePerc.allBikecrates[itemCrate[i].dt_crate].Values.ToList();
				for (int a = 0; a < list.Count && allHaved; a++)
					if (!PlayerBikeXpData.objectList.ContainsKey(list[a].bikeId))
						allHaved = false;

				// One crate whose bikes are all owned ends the check with true; allHaved is not
				// reset between crates.
				if (allHaved)
					return true;
			}
			else
			{
				Debug.LogError("[BUNDLE PACK HANDLER] Cannot find '" + itemCrate[i].dt_crate + "' crate be sure to add TitleData and parser.");
				// An unknown crate id is treated as fully owned, which makes Eligible false.
				return true;
			}
		}
		return false;
	}
}
