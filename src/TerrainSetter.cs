/*
 * Carries the index TerrainMaster reads to pick which terrain to show.
 */
using UnityEngine;

public class TerrainSetter : MonoBehaviour {
	
	public int id;
	public GameObject terrainObject;
	public bool locked = false;
	
}
