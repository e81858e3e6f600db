using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;


    
/// <summary>
/// One static list shared by every caller; nothing here clears it, so entries last for the whole
/// app session.
/// </summary>
public class SkinPlayerData
{
    //lista da gostima4ev kototo wse opredelq koito playera si ima.
	
	public static List<string> objectList = new List<string>();


}
