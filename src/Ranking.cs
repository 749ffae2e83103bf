/*
 * Computes the XP curve and rank icons, and promotes the saved level once enough XP is earned;
 * checkLevel combines saved values with the running match's temporary XP and writes back through
 * Saving.
 */
using UnityEngine;

public class Ranking : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	public static float progressionRate = 1.13f;
	public static float levelOne = 500f;

	public static int maxLevel = 40;
	public static int maxPrestige = 10;
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Promotes at most one level per call and keeps the surplus XP; at maxLevel it returns false
	/// and changes nothing.
	/// </summary>
	public static bool checkLevel(){
		int xp = int.Parse(Saving.getValue("xp"))+GameManager.gameShell.tempXP;
		int level = int.Parse(Saving.getValue("level"));
		int prestige = int.Parse(Saving.getValue("prestige"));
		if(xp >= xpForNextLevel(level)){
			if(level >= maxLevel){
				 return false;
			}
			Saving.setValue("xp",""+(xp - xpForNextLevel(level)));
			Saving.incrementValue("level",1);
			Saving.saveGame(false);
			return true;
		}
		return false;
	}

	public static Sprite getRankIcon(int prestige, int rank){
		string sRank = ""+rank;
		if(rank < 10)
			sRank = "0"+rank;
		// Any prestige above zero selects a prestige icon and ignores the rank.
		if(prestige > 0){
			return Resources.Load<Sprite>("prestige"+prestige);
		}
		if(rank > 20)
			rank = 20;

		Sprite icon = Resources.Load<Sprite>("rank"+(rank));
		if(icon)
			return icon;
		return Resources.Load<Sprite>("rank1");
	}

	public static Sprite getRankIcon(string prestige, string rank){
		int r = int.Parse(rank);
		// Two levels share one icon: level 5 gives ceil(2.5) = 3.
		int nr = Mathf.CeilToInt(r/2f);
		return getRankIcon(int.Parse(prestige),nr);
	}

	//returns the total amount of XP required to reach the level
	public static int xpForLevel(int level){
		// Level n needs levelOne times progressionRate to the power n-1, so level 3 is 500 × 1.13
		// × 1.13 = 638.45, rounded to 638; level 1 or below gives 500.
		float curXP = Ranking.levelOne;
		for(int i = 0; i < level-1;i++){
			curXP *= Ranking.progressionRate;
		}
		return Mathf.RoundToInt(curXP);
	}

	public static int xpForNextLevel(int level){
		int xpForNext = xpForLevel(level+1);
		return Mathf.Clamp(xpForNext,0,1000000);
	}

	public static int xpToNextLevel(int level,int xp){
		int next = level+1;
		return Mathf.Clamp(xpForLevel(next)-xp,0,1000000);
	}
}
