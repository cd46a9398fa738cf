// Handle returned by CuriousSound.PlayVO; its SetID extension renames the playing clip's id.
public class CuriousSoundVOType
{
	public CuriousSound curiousSound;

	public CuriousSoundVOType(CuriousSound curiousSound)
	{
		this.curiousSound = curiousSound;
	}
}
