/*
 * Dresses the preview blob at Rotator/Blop from saved choices (form mesh, decal, theme color,
 * happy face); Setup must run first, since it assigns Blop.
 */
using UnityEngine;
using UnityEngine.UI;
public class PainterDialog : MonoBehaviour 
{
	private Transform Blop;

	public void Setup() {
		Blop = transform.Find("Rotator/Blop");
		// Instantiate gives this object its own copy of the mesh instead of the shared loaded
		// asset.
		Blop.GetComponent<MeshFilter>().mesh =Instantiate(Resources.Load<Mesh>("Blop/Form/" + SaveManager.Form));
		// "blank" means no decal, so the pattern texture is cleared.
		if (SaveManager.Decal != "blank")
		{
			Blop.GetComponent<Renderer>().material.SetTexture("_Pattern",Resources.Load<Texture>("Blop/Decal/" + SaveManager.Decal));
		}
		else
		{
			Blop.GetComponent<Renderer>().material.SetTexture("_Pattern",null);
		}
		Blop.GetComponent<Renderer>().material.SetFloat("_PatternScale",3f);
		Blop.GetComponent<Renderer>().material.SetFloat("_PanSpeed",1f);
		Blop.GetComponent<PaintDeform>().Reset();
		Blop.GetComponent<Renderer>().material.color = SaveManager.ThemeColor;
		NormalFace();
	}

	private void NormalFace() {
		string faceType = "face";
		// The cat form gets "blop-cat-happy"; every other form loads "blop-face-happy".
		if (SaveManager.Form == "cat")
		{
			faceType = "cat";
		}
		Blop.GetComponent<Renderer>().material.SetTexture("_Face",Resources.Load<Texture>("Textures/Faces/blop-" + faceType + "-happy"));
	}
}
