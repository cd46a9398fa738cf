using System;

// Which voice line CuriousSound last played: file name and set.
[Serializable]
public struct CuriousSoundVOData
{
	public string filename;
	public CuriousSoundVO set;

	public CuriousSoundVOData(string filename, CuriousSoundVO set)
	{
		this.filename = filename;
		this.set = set;
	}
}
