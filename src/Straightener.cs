/*
 * Eases any VEHICLE-tagged collider inside this trigger upright to this object's up axis, keeping
 * its heading.
 */
using UnityEngine;

public class Straightener : MonoBehaviour {
	
	void OnTriggerStay(Collider col) {
		if(col.tag == "VEHICLE") {
			col.transform.rotation = Quaternion.Slerp(col.transform.rotation, Quaternion.LookRotation(col.transform.forward, transform.up), Time.deltaTime*10f);
		}
	}
}
