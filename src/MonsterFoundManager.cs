/*
 * Opens a screen showing the named monster, reached through the static instance after a first win
 * against it; hide closes it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterFoundManager : MonoBehaviour
{
	public static MonsterFoundManager instance;
	public GameObject screen;
	public MonsterView monsterView;
	
	void Awake () {
		// Static callers reach this object only after Awake has run.
		instance = this;
	}

	public void show(string monsterName){

		MonsterValues monsterValues = MonsterAttrs.instance.get(monsterName);

		//show screen
		screen.SetActive(true);
		monsterView.Build(monsterName);

	}

	public void hide(){
		screen.SetActive(false);
	}

}
