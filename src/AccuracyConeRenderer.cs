/*
 * Draws a shot's error cone with a LineRenderer and destroys its own GameObject once Lifespan runs
 * out. Each property setter raises linesNeedUpdate. While the flag is set, Update rebuilds every
 * vertex: spokes run from the origin to points on an elliptical rim around ShotDirection, and then
 * the rim itself is traced as a closed loop.
 */
using UnityEngine;

public class AccuracyConeRenderer : MonoBehaviour {
	const int ConeSections = 10;
	
	/// <summary>
	/// Distance from the origin to each rim point; every rim point is a unit direction scaled by
	/// this value.
	/// </summary>
	float length = 1;
	public float Length {
		get { return length; }
		set { length = value; linesNeedUpdate = true; }
	}
	
	Vector3 shotDirection = new Vector3(1, 1, 0);
	public Vector3 ShotDirection {
		get { return shotDirection; }
		set { shotDirection = value; linesNeedUpdate = true; }
	}
	
	float horizontalErrorDegrees = 20;
	public float HorizontalErrorDegrees {
		get { return horizontalErrorDegrees; }
		set { horizontalErrorDegrees = value; linesNeedUpdate = true; }
	}
	
	float verticalErrorDegrees = 10;
	public float VerticalErrorDegrees {
		get { return verticalErrorDegrees; }
		set { verticalErrorDegrees = value; linesNeedUpdate = true; }
	}

	public float Lifespan = 10;

	bool linesNeedUpdate = true;
	/// <summary>
	/// Lifespan counts down by frame time and is checked before any drawing, so the frame in which
	/// it reaches zero destroys the object and draws nothing.
	/// </summary>
	void Update() {
		Lifespan -= Time.deltaTime;
		if (Lifespan <= 0) {
			Destroy(gameObject);
			return;
		}
		
		if (linesNeedUpdate) {
			//Set the color of the line to green
			var lineRenderer = GetComponent<LineRenderer>();
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			block.SetColor("_TintColor", Color.green);
			lineRenderer.SetPropertyBlock(block);

			// Splits the shot direction into a heading in the XZ plane and an elevation above that
			// plane. For the default (1,1,0) this gives a heading of 0 and an elevation of 45°.
			float shotDirectionHorizontalAngle = Mathf.Atan2(shotDirection.z, shotDirection.x);
			float shotDirectionHorizontalLength = new Vector2(shotDirection.x, shotDirection.z).magnitude;
			float shotDirectionVerticalAngle = Mathf.Atan(shotDirection.y / shotDirectionHorizontalLength);
			
			// Vertex layout: index 0 is the origin, then one origin/tip pair per section (1..20),
			// then 11 ring points (21..31) for 32 in all. With 10 sections that is 10*3+2.
			int vertexCount = ConeSections * 3 + 2;
			lineRenderer.SetVertexCount(vertexCount);
			lineRenderer.SetPosition(0, new Vector3(0, 0, 0));
			for (int i = 0; i < ConeSections; i++) {
				float rotationFraction = i * Mathf.PI * 2 / ConeSections;
				// The cosine moves the heading and the sine moves the elevation, so the rim is an
				// ellipse whose half-widths are the two error angles. At i=0 the heading gets +20°
				// and the elevation +0°.
				float horizontalAngle = shotDirectionHorizontalAngle + horizontalErrorDegrees * Mathf.Deg2Rad * Mathf.Cos(rotationFraction);
				float verticalAngle = shotDirectionVerticalAngle + verticalErrorDegrees * Mathf.Deg2Rad * Mathf.Sin(rotationFraction);
				float cosVerticalAngle = Mathf.Cos(verticalAngle);
				
				// Returning to the origin before each tip makes the single polyline draw a
				// separate spoke to every rim point.
				lineRenderer.SetPosition(i * 2 + 1, Vector3.zero);
				// Converts heading and elevation into a unit vector, with y coming from the
				// elevation, and then scales it by length.
				lineRenderer.SetPosition(i * 2 + 2, new Vector3(cosVerticalAngle * Mathf.Cos(horizontalAngle), Mathf.Sin(verticalAngle), cosVerticalAngle * Mathf.Sin(horizontalAngle)) * length);
			}

			int ringStart = ConeSections * 2 + 1;
			// The <= bound adds an eleventh point at 2π, which lands on the first rim point and
			// closes the ring.
			for (int i = 0; i <= ConeSections; i++) {
				float rotationFraction = i * Mathf.PI * 2 / ConeSections;
				float horizontalAngle = shotDirectionHorizontalAngle + horizontalErrorDegrees * Mathf.Deg2Rad * Mathf.Cos(rotationFraction);
				float verticalAngle = shotDirectionVerticalAngle + verticalErrorDegrees * Mathf.Deg2Rad * Mathf.Sin(rotationFraction);
				float cosVerticalAngle = Mathf.Cos(verticalAngle);

				lineRenderer.SetPosition(i + ringStart, new Vector3(cosVerticalAngle * Mathf.Cos(horizontalAngle), Mathf.Sin(verticalAngle), cosVerticalAngle * Mathf.Sin(horizontalAngle)) * length);
			}
		}
	}
}
