// Handle returned by CuriousSound.PlaySoundOverride; its SetID extension renames the playing clip's id.
public class CuriousSoundSFXType
{
	public CuriousSound curiousSound;

	public CuriousSoundSFXType(CuriousSound curiousSound)
	{
		this.curiousSound = curiousSound;
	}
}
