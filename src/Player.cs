/// <summary>
/// Nickname and level, for the local player or an opponent.
/// </summary>
public class Player {
	public string playerNickname;
	public int level;
}
