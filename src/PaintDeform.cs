/*
 * Animates a mesh's vertices every frame in one of three modes. DeformMesh or DeformMeshTube start
 * a short directional squash, DeformMeshRebound starts a diagonal rebound squash, and otherwise
 * the mesh wobbles with an idle sine wave. Each mode eases the current vertices toward targets
 * built from the rest pose captured on the first Update, so switching modes blends instead of
 * snapping. Every trigger sets a 0.1 second timer. When the timer runs out, snapSpeed is raised
 * and then decays back to 5, so the return to the wobble starts fast.
 */
using UnityEngine;

public class PaintDeform : MonoBehaviour
{
    /// <summary>
    /// Rest-pose vertices. Every target is computed from these, never from the current mesh, so
    /// offsets do not build up from frame to frame.
    /// </summary>
    Vector3[] baseHeight;
    Vector2[] baseUV;

    public float scale = 0.1f;
    public float speed = 5.0f;
    public float noiseStrength = 0.1f;
    float snapSpeed = 5f;

    float noiseWalk = 1f;
    public bool isReboundDeforming;

    bool isDeforming;
    float deformTime;
    string deformDirection;

    float currentDeform;

    /// <summary>
    /// Clearing the cached rest pose makes the next Update capture the mesh's current vertices as
    /// the new base.
    /// </summary>
    public void Reset()
    {
        baseHeight = null;
        baseUV = null;
    }

    void Start()
    {
        // The wobble amplitude falls between 0.025 and 0.075, and a coin flip inverts the wave for
        // about half of the instances.
        scale = Random.Range(0.025f, 0.075f);
        if(Random.value > 0.5f) { scale *= -1f; }
        // Random.Range with int arguments excludes the upper bound, so speed is 3, 4 or 5.
        speed = Random.Range(3, 6);
        noiseStrength = 0f;
    }

    void Update()
    {
        // Reading MeshFilter.mesh gives this object its own mesh instance, so vertex edits do not
        // reach other objects that share the asset.
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        if (baseHeight == null) { baseHeight = mesh.vertices; }
        if (baseUV == null) { baseUV = mesh.uv; }

        // The directional squash takes priority. If both flags are set, the rebound branch waits,
        // and the two modes share deformTime.
        if (isDeforming)
        {
            deformTime -= Time.deltaTime;
            if(deformTime <= 0)
            {
                snapSpeed = 10;
                isDeforming = false;
            }

            Vector3[] tempVertices = mesh.vertices;
            for (int i = 0; i < tempVertices.Length; i++)
            {
                Vector3 temp = baseHeight[i];

                // worldScale grows as the grandparent shrinks. For example, a grandparent x scale
                // of 0.8 gives a stretch of 0.6 + 0.2 = 0.8.
                float worldScale = 1 - transform.parent.parent.localScale.x;

                // Example for "Right" with a grandparent scale of 1: a rest vertex at x = 0.5
                // targets 0.5 * 0.8 + 0.6 = 1.0.
                float squish = 0.8f;
                float stretch = 0.6f + worldScale;
                if (deformDirection == "Right")
                {
                    temp.x *= squish;
                    temp.x += stretch;
                }

                if (deformDirection == "Left")
                {
                    temp.x *= squish;
                    temp.x += -stretch;
                }

                if (deformDirection == "Down")
                {
                    temp.z *= squish;
                    temp.z += -stretch;
                }

                if (deformDirection == "Up")
                {
                    temp.z *= squish;
                    temp.z += stretch;
                }

                if (deformDirection == "Top")
                {
                    temp.y *= squish;
                    temp.y += -stretch;
                }

                Vector3 target = tempVertices[i];
                // The factor deltaTime * 10 closes about a sixth of the gap per frame at 60 fps
                // (10 / 60 ≈ 0.17).
                target = Vector3.Lerp(target, temp, Time.deltaTime * 10);
                tempVertices[i] = target;
            }

            mesh.vertices = tempVertices;
            mesh.RecalculateNormals();
        }
        else if (isReboundDeforming)
        {
            deformTime -= Time.deltaTime;
            if (deformTime <= 0)
            {
                snapSpeed = 15;
                isReboundDeforming = false;
            }

            float deformMax = 0.25f;

            // currentDeform rises at 5 per second and caps at 0.25, so it reaches the cap after
            // 0.05 s, inside the 0.1 s timer.
            currentDeform += Time.deltaTime * 5f;
            if(currentDeform > deformMax)
            {
                currentDeform = deformMax;
            }
            
            Vector3[] tempVertices = mesh.vertices;
            for (int i = 0; i < tempVertices.Length; i++)
            {
                Vector3 temp = baseHeight[i];

                float squish = 0.7f;

                if (deformDirection == "UpperRight")
                {
                    temp += new Vector3(currentDeform, 0, currentDeform);
                }

                if (deformDirection == "LowerRight")
                {
                    temp += new Vector3(currentDeform, 0, -currentDeform);
                }

                if (deformDirection == "LowerLeft")
                {
                    temp += new Vector3(-currentDeform, 0, -currentDeform);
                }

                if (deformDirection == "UpperLeft")
                {
                    temp += new Vector3(-currentDeform, 0, currentDeform);
                }

                // The squish scales the whole shifted vertex. For example, rest (1, 0, 1) with
                // "UpperRight" at full deform becomes (1.25, 0, 1.25) * 0.7 = (0.875, 0, 0.875).
                temp *= squish;

                Vector3 target = tempVertices[i];
                target = Vector3.Lerp(target, temp, Time.deltaTime * 10);
                tempVertices[i] = target;
            }

            mesh.vertices = tempVertices;
            mesh.RecalculateNormals();
        }
        else
        {
            // snapSpeed decays at 5 per second from 10 or 15 down to a floor of 5. After a squash,
            // the idle pull therefore stays stronger for one to two seconds.
            snapSpeed -= Time.deltaTime * 5;
            if(snapSpeed <= 5) { snapSpeed = 5; }

            Vector3[] tempVertices = mesh.vertices;
            for (int i = 0; i < tempVertices.Length; i++)
            {
                Vector3 temp = baseHeight[i];
                // The phase depends on the vertex position, so the wave travels across the surface
                // instead of lifting it uniformly.
                temp.y += Mathf.Sin(Time.time * speed + baseHeight[i].x + baseHeight[i].y + baseHeight[i].z) * scale;
                // Start sets noiseStrength to 0, so this term adds nothing unless the value is
                // changed afterwards.
                temp.y += Mathf.PerlinNoise(baseHeight[i].x + noiseWalk, baseHeight[i].y + Mathf.Sin(Time.time * 0.1f)) * noiseStrength;

                Vector3 target = tempVertices[i];
                target = Vector3.Lerp(target, temp, Time.deltaTime * snapSpeed);
                tempVertices[i] = target;
            }

            mesh.vertices = tempVertices;
            mesh.RecalculateNormals();
        }
    }

    public void DeformMesh(string direction)
    {
        CuriousSound.instance.PlaySound("blop-hit", CuriousSoundSFX.Game, 1f, 1f);
        deformDirection = direction;
        deformTime = 0.1f;
        isDeforming = true;
    }

    public void DeformMeshRebound(int angle)
    {
        CuriousSound.instance.PlaySound("blop-hit", CuriousSoundSFX.Game, 1f, 1f);

        // Any angle other than 0, 90, 180 or 270 keeps the previous deformDirection.
        switch (angle)
        {
            case 0: deformDirection = "UpperRight"; break;
            case 90: deformDirection = "LowerRight"; break;
            case 180: deformDirection = "LowerLeft"; break;
            case 270: deformDirection = "UpperLeft"; break;
        }
        // Resetting currentDeform restarts the diagonal ramp from zero for each rebound.
        currentDeform = 0f;
        deformTime = 0.1f;
        isReboundDeforming = true;
    }

    public void DeformMeshTube()
    {
        // "Top" lowers the vertices in y: rest y is scaled by 0.8 and then reduced by stretch.
        // Unlike the other triggers, no sound is played here.
        deformDirection = "Top";
        deformTime = 0.1f;
        isDeforming = true;

    }
}
