/*
 * Wobbles a mesh every frame in y using a position-based sine wave plus Perlin noise, computed
 * from the vertices captured on the first Update. The amplitudes ease toward scale and
 * noiseStrength at rampSpeed, so StartStraight lets a shape begin flat and grow its wobble. With
 * OnlyRenderScreen set, an off-screen object skips all work and disables its collider.
 */
using UnityEngine;

public class ShapeDeform : MonoBehaviour
{
    //Only Render On Screen
    public bool OnlyRenderScreen;

    public bool Randomize = true;
    public bool StartStraight = false;

    float currScale = 0;
    float currNoise = 0;

    public float scale = 0.1f;
    public float speed = 5.0f;
    public float noiseStrength = 0.1f;
    public float rampSpeed = 1.0f;

    float noiseWalk = 1f;
    Vector3[] baseHeight;
    
    
    void OnEnable ()
    {
        //Set Random Values
        if (Randomize)
        {
            // Randomize overwrites the inspector values on every enable. Integer Range makes speed
            // 2, 3, 4 or 5.
            scale = Random.Range(0.05f, 0.15f);
            speed = Random.Range(2, 6);
            noiseStrength = 0.1f;
        }

        if (StartStraight)
        {
            currScale = 0;
            currNoise = 0;
        }
        else
        {
            currScale = scale;
            currNoise = noiseStrength;
        }
        

       
    }

    //Render Only On Screen
    void Update () {

        if (OnlyRenderScreen)
        {
            if (!GetComponent<Renderer>().isVisible)
            {
                if (GetComponent<Collider>())
                {
                    GetComponent<Collider>().enabled = false;
                }
                return;
            }
            else
            {
                if (GetComponent<Collider>())
                {
                    GetComponent<Collider>().enabled = true;
                }
            }
        }

        // At a rampSpeed of 1 and 60 fps, each frame closes about 1/60 of the gap to the target
        // amplitude.
        currScale = Mathf.Lerp(currScale, scale, Time.deltaTime * rampSpeed);
        currNoise = Mathf.Lerp(currNoise, noiseStrength,Time.deltaTime * rampSpeed);


        Mesh mesh = GetComponent<MeshFilter>().mesh;
        if (baseHeight == null) { baseHeight = mesh.vertices; }

        // The vertices are rebuilt from the rest pose every frame instead of blended with the
        // current mesh, so the wave tracks time exactly.
        Vector3[] tempVertices = new Vector3[baseHeight.Length];
        for (int i = 0; i < tempVertices.Length; i++)
        {
            Vector3 temp = baseHeight[i];
            temp.y += Mathf.Sin(Time.time * speed + baseHeight[i].x + baseHeight[i].y + baseHeight[i].z) * currScale;
            temp.y += Mathf.PerlinNoise(baseHeight[i].x + noiseWalk, baseHeight[i].y + Mathf.Sin(Time.time * 0.1f)) * currNoise;
            tempVertices[i] = temp;
        }

        mesh.vertices = tempVertices;
        mesh.RecalculateNormals();
    }
}
