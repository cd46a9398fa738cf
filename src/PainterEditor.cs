/*
 * Prepares a preview blob. It loads the saved form mesh and decal into the material, resets the
 * deformation, then applies a color and a matching face texture. Colors 4, 5 and 6 get the
 * superhappy face and reset the object's scale to one, while other colors get the happy face. Cat
 * forms use the cat face textures.
 */
using UnityEngine;

public class PainterEditor : MonoBehaviour {


	Transform Blop;
    /// <summary>
    /// Index into SaveManager.GameColors. It is kept between Setup calls, so Setup with the default
    /// -1 reapplies the last color, which is 0 on first use.
    /// </summary>
    int color;
  

	public void Setup(int _color = -1)
    {
       
        Blop = transform.Find("Rotator/Blop");
        // The loaded mesh is instantiated so PaintDeform can change this copy without touching the
        // shared asset; the previous copy is destroyed.
        Destroy(Blop.GetComponent<MeshFilter>().mesh);
        Blop.GetComponent<MeshFilter>().mesh = Instantiate( Resources.Load<Mesh>("Blop/Form/" + SaveManager.Form));
        // The value "blank" means no decal, so the pattern texture is cleared.
        if (SaveManager.Decal != "blank")
        {
            Blop.GetComponent<Renderer>().material.SetTexture("_Pattern", Resources.Load<Texture>("Blop/Decal/" + SaveManager.Decal));
        }
        else
        {
            Blop.GetComponent<Renderer>().material.SetTexture("_Pattern", null);
        }
        Blop.GetComponent<Renderer>().material.SetFloat("_PatternScale", 6f);
        Blop.GetComponent<Renderer>().material.SetFloat("_PanSpeed", 0.5f);

        Blop.GetComponent<PaintDeform>().Reset();
        if(_color != -1)
        {
            color = _color;
        }
        SetColor();
    }


    void SetColor()
    {
        bool superhappy = false;
        if (color == 4 || color == 5 || color == 6)
        {
            superhappy = true;
            transform.localScale = Vector3.one;
        }
        Blop.GetComponent<Renderer>().material.color = SaveManager.GameColors[color];
        //mouth
        if(superhappy)
        {
            MixFace();

        }

        else
        {
            NormalFace();

        }



      
    }
    void MixFace()
    {
        string append = "face";
        if (SaveManager.Form == "cat")
        {
            append = "cat";
        }
        Blop.GetComponent<Renderer>().material.SetTexture("_Face", Resources.Load<Texture>("Textures/Faces/blop-"+append+"-superhappy"));
    }
    void NormalFace()
    {
        string append = "face";
        if (SaveManager.Form == "cat")
        {
            append = "cat";
        }
        Blop.GetComponent<Renderer>().material.SetTexture("_Face", Resources.Load<Texture>("Textures/Faces/blop-"+append+"-happy"));
    }
}
