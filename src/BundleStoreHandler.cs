/*
 * Tracks which bundle packs the player can still buy and fills a store list with them. Init reads
 * the bought ids from user data, then rebuilds packIds from the eligible, unbought entries of
 * BundlePackData.objectList. BundlesAvailable, NearestTimeEnd and CreateList read these static
 * lists, so they see old values until Init's callback runs. CheckBundlesAvailability calls Init
 * once for each listed pack that is no longer eligible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BundleStoreHandler : MonoBehaviour
{
	public static List<int> packIds = new List<int>();

	public static List<int> packsBought = new List<int>();

	public Transform holder;

	public GameObject prefab;

	public GameObject textBundlesEmpty;

	public static int BundlesAvailable
	{
		get
		{
			int count = 0;
			for (int i = packIds.Count - 1; i >= 0; i--)
			{
				// Init already leaves bought ids out, so this equals packIds.Count unless
				// packsBought changes later.
				if (!packsBought.Contains(packIds[i]))
				{
					count++;
				}
			}
			return count;
		}
	}

	public static DateTime NearestTimeEnd
	{
		get
		{
			// With no packs listed, DateTime.MaxValue is returned.
			DateTime value = DateTime.MaxValue;
			for (int i = 0; i < packIds.Count; i++)
			{
				if (BundlePackData.objectList[packIds[i]].timeEnd < value)
				{
					value = BundlePackData.objectList[packIds[i]].timeEnd;
				}
			}
			return value;
		}
	}

	public static void Init()
	{
		PlayfabManager.GetUserData("bundlepacks_bought", delegate(string data)
		{
			packsBought = new List<int>();
			if (!string.IsNullOrEmpty(data))
			{
				// Ids are stored '#'-separated, so "3#5#" gives 3 and 5; the empty last piece is
				// skipped.
				string[] ids = data.Split('#');
				for (int i = 0; i < ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
					{
						packsBought.Add(int.Parse(ids[i]));
					}
				}
			}
			packIds = new List<int>();
			foreach (KeyValuePair<int, BundlePackData> entry in BundlePackData.objectList)
			{
				if (entry.Value.Eligible && !packIds.Contains(entry.Key) && !packsBought.Contains(entry.Key))
				{
					packIds.Add(entry.Key);
				}
			}
			PaddockHandler.Instance.SetBtnBundlePack();
			Debug.Log("[BUNDLE STORE HANDLER] Parsed " + BundlePackData.objectList.Count + " total bundles, " + packIds.Count + " are available to buy and " + packsBought.Count + " are already bought.");
		});
	}

	public static void BundlePackRequest()
	{
		PaddockHandler.Instance.GotoBundlePack();
	}

	public static void CheckBundlesAvailability()
	{
		for (int i = 0; i < packIds.Count; i++)
		{
			if (!BundlePackData.objectList[packIds[i]].Eligible)
			{
				Init();
			}
		}
	}

	public void CreateList()
	{
		ClearList();
		int bundlesAvailable = BundlesAvailable;
		if (bundlesAvailable > 0)
		{
			for (int i = 0; i < packIds.Count; i++)
			{
				BundlePackHandler component = holder.InstantiateAsChild(prefab).GetComponent<BundlePackHandler>();
				component.Set(BundlePackData.objectList[packIds[i]]);
			}
		}
		// The empty-store text shows whenever no unbought pack is left.
		textBundlesEmpty.SetActive(bundlesAvailable <= 0);
	}

	public void ClearList()
	{
		holder.transform.DestroyChilds();
	}
}
