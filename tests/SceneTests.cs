/*
 * Drives the example scene frame by frame through Host and checks throttle input, terrain
 * selection, the straightener and the marker's motion. Each test starts from a fresh scene and the
 * reset statics of its base class.
 */
using UnityEngine;
using Xunit;

public class SceneTests : SceneTest {
	
	[Fact]
	public void KeysMoveTheSliderAndADragMovesIdealThrottle() {
		Host.keys.Add(KeyCode.W);
		Host.Run(25);
		// Twenty-five frames of W give 0.5, and the next test's ten plus one give 0.22, both
		// fitting a rise of 0.02 per frame from zero.
		Assert.Equal(0.5f, s.throttle.value, 3);
		Assert.Equal(PlaneController.throttle, s.progress.value);
		
		Host.keys.Clear();
		s.throttle.value = 0.2f;
		Host.Run(1);
		Assert.Equal(0.2f, PlaneController.idealThrottle);
	}
	
	[Fact]
	public void AHeldKeyWinsOverADrag() {
		Host.keys.Add(KeyCode.W);
		Host.Run(10);
		s.throttle.value = 0.9f;
		Host.Run(1);
		Assert.Equal(0.22f, s.throttle.value, 3);
		Assert.Equal(0.22f, PlaneController.idealThrottle, 3);
	}
	
	[Fact]
	public void TheSettersTerrainAloneIsActiveAndTheSetterIsGone() {
		Host.Run(1);
		Assert.False(s.terrains[0].activeSelf);
		Assert.True(s.terrains[1].activeSelf);
		Assert.Null(GameObject.FindWithTag("TERRAINSETTER"));
	}
	
	[Fact]
	public void WithoutASetterTheFirstTerrainIsActive() {
		// Removing the setter before the first frame means the scene starts without one.
		Host.roots.Remove(s.setter);
		Host.Run(1);
		Assert.True(s.terrains[0].activeSelf);
		Assert.False(s.terrains[1].activeSelf);
	}
	
	[Fact]
	public void TheStraightenerRollsAVehicleTowardItsUpAndLeavesOtherTags() {
		Host.Run(1);
		s.straightener.transform.rotation = Quaternion.AngleAxis(40, Vector3.forward);
		s.ground.transform.rotation = Quaternion.AngleAxis(40, Vector3.forward);
		float before = Vector3.Dot(t.up, s.straightener.transform.up);
		
		s.straightener.gameObject.SendMessage("OnTriggerStay", plane.collider);
		s.straightener.gameObject.SendMessage("OnTriggerStay", s.ground);
		Assert.True(Vector3.Dot(t.up, s.straightener.transform.up) > before + 0.01f);
		// 0.766 is cos 40°, so the ground's tilt survives the message unchanged.
		Assert.Equal(0.766f, s.ground.transform.up.y, 3);
	}
	
	[Fact]
	public void TheMarkerSpinsBobsAndPulses() {
		Transform m = s.cross.transform;
		Vector3 start = m.localPosition;
		float length = m.localScale.magnitude, smallest = 9, largest = 0, bob = 0;
		for(int i = 0; i < 60; i++) {
			Host.Run(1);
			smallest = System.Math.Min(smallest, m.localScale.x/length);
			largest = System.Math.Max(largest, m.localScale.x/length);
			bob = System.Math.Max(bob, Mathf.Abs(m.localPosition.y - start.y));
		}
		Assert.InRange(smallest, 2.2f, 2.21f);
		Assert.InRange(largest, 4.19f, 4.2f);
		Assert.InRange(bob, 0.299f, 0.3f);
		// A dot product below -0.7 means the marker has turned more than about 134 degrees from
		// world forward.
		Assert.True(Vector3.Dot(m.forward, Vector3.forward) < -0.7f);
	}
}
