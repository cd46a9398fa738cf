/*
 * Applies the saved theme colour to whichever sprite, animator, UI or particle components sit on
 * this GameObject. Each type is checked on its own, so more than one can be tinted. This runs on
 * every enable and can also be called directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class TintObject : MonoBehaviour
{
    private void OnEnable()
    {
        Tint();
    }

    public void Tint()
    {
        // Only components on this GameObject itself are looked up; children are not tinted.
        tk2dSprite sprite = this.gameObject.GetComponent<tk2dSprite>();
        tk2dClippedSprite clipped = this.gameObject.GetComponent<tk2dClippedSprite>();
        tk2dSlicedSprite sliced = this.gameObject.GetComponent<tk2dSlicedSprite>();
        tk2dTiledSprite tiled = this.gameObject.GetComponent<tk2dTiledSprite>();
        FateAnimator animator = this.gameObject.GetComponent<FateAnimator>();
        Text text = this.gameObject.GetComponent<Text>();
        Image image = this.gameObject.GetComponent<Image>();
        ParticleSystem particle = this.gameObject.GetComponent<ParticleSystem>();

        // Only red, green and blue come from the theme. Each component keeps its own alpha, so
        // faded or transparent elements stay that way.
        if (sprite != null)
        {
            sprite.color = new Color(
                SaveManager.ThemeColor.r, SaveManager.ThemeColor.g, SaveManager.ThemeColor.b,
                sprite.color.a);
        }

        if (clipped != null)
        {
            clipped.color = new Color(
                SaveManager.ThemeColor.r, SaveManager.ThemeColor.g, SaveManager.ThemeColor.b,
                clipped.color.a);
        }

        if (sliced != null)
        {
            sliced.color = new Color(
                SaveManager.ThemeColor.r, SaveManager.ThemeColor.g, SaveManager.ThemeColor.b,
                sliced.color.a);
        }
        
        if (tiled != null)
        {
            tiled.color = new Color(
                SaveManager.ThemeColor.r, SaveManager.ThemeColor.g, SaveManager.ThemeColor.b,
                tiled.color.a);
        }

        if (animator != null)
        {
            animator.tintColor = new Color(
                SaveManager.ThemeColor.r, SaveManager.ThemeColor.g, SaveManager.ThemeColor.b,
                animator.tintColor.a);
        }

        if (text != null)
        {
            text.color = new Color(
                SaveManager.ThemeColor.r, SaveManager.ThemeColor.g, SaveManager.ThemeColor.b,
                text.color.a);
        }
        
        if (image != null)
        {
            image.color = new Color(
                SaveManager.ThemeColor.r, SaveManager.ThemeColor.g, SaveManager.ThemeColor.b,
                image.color.a);
        }

        if (particle != null)
        {
            var pm = particle.main;

            // A three-argument Color has alpha 1, so unlike the other components the particle
            // start colour becomes fully opaque. Setting it through the main module struct writes
            // through to the particle system.
            pm.startColor = new Color(SaveManager.ThemeColor.r, SaveManager.ThemeColor.g, SaveManager.ThemeColor.b);
        }
    }

}
