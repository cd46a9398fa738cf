/*
 * Draws a coloured laser beam that starts at this object, runs along its forward axis, bounces off
 * angled Rebound colliders and stops at the first other solid hit, with particles at the end
 * point. Setup must run first: it decodes colour and direction from an integer, tints the beam,
 * paint and particle materials, and caches the components that LateUpdate uses. Each frame,
 * LateUpdate retraces the path, passes its length to the beam shader and tells Painter components
 * when the beam starts or stops touching them, remembering the current one in hitPainter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Laser : MonoBehaviour
{
    LineRenderer line;
    Transform particles;

    /// <summary>
    /// color indexes SaveManager.GameColors and is also the value given to Painter; direction is a
    /// quarter-turn index.
    /// </summary>
    int direction, color;

    /// <summary>
    /// Painter hit in the previous frame, compared against each new trace.
    /// </summary>
    Painter hitPainter;

    public void Setup(int options)
    {
        // Decimal digits of options: the first is the colour and the second the direction, so 23
        // gives colour 2 and direction 3 (270 degrees); a single digit leaves direction at 0.
        if (options.ToString().Length >= 1)
        {
            color = int.Parse(options.ToString()[0].ToString());
        }
        if (options.ToString().Length >= 2)
        {
            direction = int.Parse(options.ToString()[1].ToString());
        }

        Color c = SaveManager.GameColors[color];
        Color glowC = c * 1.05f;

        transform.localRotation = Quaternion.Euler(0, FindRotation(direction), 0);
        
        line = transform.Find("Beam").GetComponent<LineRenderer>();
        line.enabled = true;
        line.startColor = Color.white;
        line.endColor = Color.white;
        line.material.SetColor("_Color1", c);
        line.material.SetColor("_Color2", glowC);
        line.startWidth = .1f;
        line.endWidth = .1f;
        line.numCornerVertices = 1;

        Material mat = transform.Find("paint").GetComponent<Renderer>().material;
        mat.color = c;

        particles = transform.Find("Particles");
        particles.GetComponent<Renderer>().material.color = c;
        // Particles stay hidden until DelayStart shows them 0.1 seconds later.
        particles.gameObject.SetActive(false);

        StartCoroutine(DelayStart());
    }

    IEnumerator DelayStart()
    {
        yield return new WaitForSeconds(.1f);
        particles.gameObject.SetActive(true);
    }

    private float FindRotation(int value)
    {
        float rot = 0f;
        // Values outside 0 to 3 match no case and give 0 degrees.
        switch (value)
        {
            case 0:
                rot = 0f;
                break;
            case 1:
                rot = 90f;
                break;
            case 2:
                rot = 180f;
                break;
            case 3:
                rot = 270f;
                break;

        }
        return rot;
    }

    void LateUpdate()
    {
        line.positionCount = 2;
        line.SetPosition(0, line.transform.position);
        line.SetPosition(1, line.transform.position + line.transform.forward * 99);

        Painter newHitPainter = null;

        float lineDistance = 0f;

        List<Vector3> points = new List<Vector3>() { line.transform.position };

        Vector3 dir = line.transform.forward;
        Vector3 normal = Vector3.zero;
        Collider currentCollider = null;
        bool complete = false;
        while (!complete)
        {
            Vector3 pos = points[points.Count - 1];
            RaycastHit[] hits = Physics.RaycastAll(pos, dir);
            // RaycastAll returns hits in no set order, so they are sorted to reach the nearest
            // usable hit first.
            hits = hits.OrderBy(h => h.distance).ToArray();

            bool reflected = false;
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider.isTrigger)
                    continue;
                if (hit.collider.sharedMaterial != null && hit.collider.sharedMaterial.name == "Ignored")
                    continue;

                // The hit point keeps the emitter's height so the beam stays level.
                Vector3 p = new Vector3(hit.point.x, line.transform.position.y, hit.point.z);
                points.Add(p);

                lineDistance += Vector3.Distance(pos, p);
                normal = hit.normal;
                currentCollider = hit.collider;

                if (hit.collider.name == "Rebound")
                {
                    // Reflects only when both normal x and z have a fractional part, meaning a
                    // face not aligned to an axis; an axis-aligned Rebound face stops the beam
                    // like any wall.
                    if (hit.normal.x % 1f != 0f)
                    {
                        if (hit.normal.z % 1f != 0f)
                        {
                            dir = Vector3.Reflect(dir, hit.normal);
                            reflected = true;
                            break;
                        }
                    }
                }

                if (hit.collider.name == "BlopCollider")
                {
                    newHitPainter = hit.collider.transform.parent.GetComponent<Painter>();
                }

                complete = true;
                break;
            }
            // Without a reflection the trace ends here; if nothing was hit, points holds only the
            // start position.
            if (!reflected)
            {
                complete = true;
                break;
            }
        }

        // Calls happen only when the hit Painter changes, so a Painter is told once when the beam
        // arrives and once when it leaves, not every frame.
        if (hitPainter != newHitPainter)
        {
            if (hitPainter != null)
            {
                hitPainter.RemoveLaser(color);
            }
            if (newHitPainter != null)
            {
                newHitPainter.AddLaser(color);
            }
        }
        hitPainter = newHitPainter;

        line.material.SetFloat("_Distance", lineDistance);
        // The particles sit slightly off the last surface and face along its normal, which stays
        // zero when nothing was hit.
        particles.position = points[points.Count - 1] + normal * .02f;
        particles.rotation = Quaternion.LookRotation(normal);

        line.positionCount = points.Count;
        line.SetPositions(points.ToArray());
    }
}
