/*
 * Holds one static list of ints for the whole program; it stays null until something assigns it.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDataHandler {
    public static List<int> TilesList;
}
