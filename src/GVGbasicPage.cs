using UnityEngine;
using System.Collections;
using System.Text;

/// <summary>
/// The guild arena's screen: the player's and the enemy guild's name, score and castle defence,
/// the enemies' number, the arena's time left, the guild's chat and the arena's log, the team's
/// rest, the result of the player's last fight and the attack on the enemy guild.
/// </summary>
public class GVGbasicPage : MonoBehaviour {
	public UILabel ourNameLabel;
	public UILabel ourScoreLabel;
	public UILabel ourDefenceLabel;
	public UILabel enemyNameLabel;
	public UILabel enemyScoreLabel;
	public UILabel enemyDefenceLabel;
	public UILabel enemyNumLabel;
	public UILabel leftTimeLabel;
	public UILabel chatLabel;
	public UILabel infoLabel;
	public UILabel coolDownLabel;
	public UILabel resultLabel;
	public UILabel messageLabel;

	/// <summary>
	/// Shows the arena's data as last fetched.
	/// </summary>
	public void UpdateData() {
		KnightGuildArenaSystem arena = ClientData.instance.kgArena;
		KnightGuildArenaData data = arena.GetArenaData();
		ShowGuild(data.ourArenaData, ourNameLabel, ourScoreLabel, ourDefenceLabel);
		ShowGuild(data.enemyArenaData, enemyNameLabel, enemyScoreLabel, enemyDefenceLabel);
		enemyNumLabel.text = Caption.Get("ArenaEnemyNum", data.enemyNum.ToString());
		long left = arena.GetArenaLeftTime();
		leftTimeLabel.text = string.Format("{0:00}:{1:00}:{2:00}", left / 3600, left / 60 % 60, left % 60);

		StringBuilder chat = new StringBuilder();
		foreach (GuildChat line in data.guildChatArrary) {
			chat.AppendLine(line.name + ": " + line.text);
		}
		chatLabel.text = chat.ToString().TrimEnd();
		StringBuilder info = new StringBuilder();
		foreach (GuildArenaInfo line in data.guildArenaInfoArray) {
			info.AppendLine(Caption.Get("Arena" + line.guild) + " " + Caption.Get("Arena" + line.type, line.mainUser, line.subUser, line.value.ToString()));
		}
		infoLabel.text = info.ToString().TrimEnd();

		long rest = arena.GetTeamCoolDownLeftTime();
		coolDownLabel.text = rest > 0 ? Caption.Get("ArenaTeamRest", rest.ToString()) : string.Empty;
		KnightGuildArenaBattleResult result = arena.GetBattleResult();
		resultLabel.text = result == null ? string.Empty
			: Caption.Get(result.win ? "ArenaWin" : "ArenaLose", result.enemy, result.attackCastleValue.ToString());
		// An attack whose wait ran out without a match has ended.
		if (arena.IsAttacking() && arena.GetClientAttackWaitLeftTime() < 0) {
			messageLabel.text = Caption.Get("ArenaAttackLapsed");
		}
	}

	private static void ShowGuild(GuildArenaData guild, UILabel name, UILabel score, UILabel defence) {
		if (guild == null) {
			return;
		}
		name.text = guild.name;
		score.text = guild.score.ToString();
		defence.text = guild.curDeffence + "/" + guild.maxDeffence;
	}

	/// <summary>
	/// The attack button: attacks the enemy guild; the arena's polling then asks for the match.
	/// </summary>
	public void OnClickAttack() {
		StartCoroutine(Attack());
	}

	private IEnumerator Attack() {
		KnightGuildArenaResponseObject kgao = new KnightGuildArenaResponseObject();
		IEnumerator e = ClientData.instance.kgArena.AttackGuild(kgao);
		while (e.MoveNext()) {
			yield return e.Current;
		}
		messageLabel.text = kgao.Success ? Caption.Get("ArenaAttackWait") : kgao.ToMessage;
	}
}
