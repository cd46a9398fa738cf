using System;

// Which music track CuriousSound last played: file name and set.
[Serializable]
public struct CuriousSoundMusicData
{
	public string filename;
	public CuriousSoundMusic set;

	public CuriousSoundMusicData(string filename, CuriousSoundMusic set)
	{
		this.filename = filename;
		this.set = set;
	}
}
