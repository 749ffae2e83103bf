/// <summary>
/// A map the menu can load: its name, its size label and the game modes it supports.
/// </summary>
public class Map
{
	public string name;
	public string size;
	public string[] gameModes;

	public Map(string name, string size, string[] gameModes)
	{
		this.name = name;
		this.size = size;
		this.gameModes = gameModes;
	}
}
