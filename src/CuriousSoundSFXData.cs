using System;

// Which sound effect CuriousSound last played: file name and set.
[Serializable]
public struct CuriousSoundSFXData
{
	public string filename;
	public CuriousSoundSFX set;

	public CuriousSoundSFXData(string filename, CuriousSoundSFX set)
	{
		this.filename = filename;
		this.set = set;
	}
}
