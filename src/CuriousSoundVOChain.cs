// One voice line waiting in CuriousSound's chain, played when the line before it ends.
public class CuriousSoundVOChain
{
	public string filename;
	public CuriousSoundVO set;
	public float volume;
	public float delay;

	public CuriousSoundVOChain(string filename, CuriousSoundVO set, float volume, float delay)
	{
		this.filename = filename;
		this.set = set;
		this.volume = volume;
		this.delay = delay;
	}
}
