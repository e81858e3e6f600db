/*
 * Declares CareerData with no fields or methods; only UnityEngine is imported.
 */
using UnityEngine;

public class CareerData
{
}
