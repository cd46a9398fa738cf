/*
 * Moves this object opposite to the device tilt, measured from a stored anchor, and eases it
 * toward that target. Once it has settled within 0.5 units for 0.1 seconds, the current tilt
 * becomes the new anchor, so a held tilt drifts back to centre.
 */
using UnityEngine;

public class TiltParallax : MonoBehaviour
{
	public float ParallaxMultiplier = 1f;
	
	private float ParallaxAmount = 75;
	
	Vector3 StartPos;
	
	float AnchorX;
	float AnchorY;
	
	float CalibrateTimer;
	float CalibrateThreshold = 0.5f;
	void Start()
	{
		StartPos = transform.localPosition;
	}
	
	void OnEnable()
	{
		// The anchors persist in PlayerPrefs between enables; a key that was never set reads as 0.
		AnchorX = PlayerPrefs.GetFloat("anchorX");
		AnchorY = PlayerPrefs.GetFloat("anchorY");
	}
	
	void OnDisable()
	{
		PlayerPrefs.SetFloat("anchorX", AnchorX);
		PlayerPrefs.SetFloat("anchorY", AnchorY);
	}

	// Update is called once per frame
	void Update ()
	{
		float FromAnchorX = AnchorX - Mathf.Clamp(Input.acceleration.x, -1,1);
		float FromAnchorY = AnchorY - Mathf.Clamp(Input.acceleration.y, -1,1);
		
		// Example: with anchor 0, acceleration x 0.2 and multiplier 1, FromAnchorX is −0.2, so the
		// target x is StartPos.x + 15.
		Vector3 newPos = new Vector3(StartPos.x - FromAnchorX*ParallaxAmount*ParallaxMultiplier, StartPos.y  - FromAnchorY*ParallaxAmount*ParallaxMultiplier, StartPos.z);
		
		transform.localPosition = Vector3.Lerp(transform.localPosition, newPos, Time.deltaTime*2);
		
		float dist = Vector3.Distance(transform.localPosition, newPos);
		
		if(dist <= CalibrateThreshold)
		{
			CalibrateTimer+= Time.deltaTime;
			
			if (CalibrateTimer >= 0.1f)
			{
				AnchorX = Input.acceleration.x;
				AnchorY = Input.acceleration.y;
			}
		}
		else
		{
			CalibrateTimer = 0;
		}
		
		
	}
}
