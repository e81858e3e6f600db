/*
 * Holds a bike skin's id and sprite names, plus a static registry keyed by string.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;


		public class BikeSkinData
	{
		public string id;
		public string sprite;
		public string spriteLock;


		public static Dictionary<string, BikeSkinData> objectList = new Dictionary<string, BikeSkinData>();
	}
