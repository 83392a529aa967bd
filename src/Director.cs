/*
 * Holds a PHPHandler; the example scenes assign the one on the same object.
 */
using UnityEngine;

public class Director : MonoBehaviour
{
	public PHPHandler PHP;
}
