/// <summary>
/// The match state; GameManager sends it over the network as its int value.
/// </summary>
public enum GameState
{
	None,
	PreGame,
	InProgress,
	PostGame,
	InsufficientPlayers
}
