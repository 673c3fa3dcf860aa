/*
 * On load, shows only the terrain whose index matches a TERRAINSETTER-tagged object's id, then
 * destroys that object; without one, it shows terrain 0.
 */
using UnityEngine;

public class TerrainMaster : MonoBehaviour {
	
	public GameObject[] terrains; 
	
	void Awake() {
		GameObject setterObject = GameObject.FindWithTag("TERRAINSETTER");
		TerrainSetter setter = setterObject != null ? setterObject.GetComponent<TerrainSetter>() : null;
		
		if(setter != null) {
			for(int i=0;i<terrains.Length;i++) {
				if(setter.id == i)
					terrains[i].SetActive(true);
				else terrains[i].SetActive(false);
			}
			Destroy(setter.gameObject);
		}
		else {
			terrains[0].SetActive(true);
		}
	}
}
