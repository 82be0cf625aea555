using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class MonsterCatchManager : MonoBehaviour {
	public GameObject screen;
	public WeaponView weaponView;
	public GameObject attackButtons;
	public BattleEntity player;
	public BattleEntity monster;
	public BattleSlicedBar bar;
	public GameObject attackView;
	public BattleLog log;
	public BattleRate rate;
	public BattleTimeout timeout;
	public BattleSkillView normalSkillView;
	public BattlePowerups powerups;
	public GameObject replayView;
	public AudioSource potionSound;
	public AudioSource stopBarSound;
	public Animator anim;
	public float startDelay = 1.0f;
	public float intervalDuration;
	public float effectIntervalDuration;
	public float endIntervalDuration;
	public float endDuration;
	public GameObject win;
	public GameObject loose;
	public GameObject record;
	public Text winText;
	public SoundFade lendMusic;
	public float replayTimeout = 5;
	private static MonsterCatchManager instance;
	private int turns;
	private int startTurn;
	private int turn;
	private float fixedTime;
	private string monsterName;
	private bool end;
	private bool started;
	private bool isWin;
	private int loses;
	private int powerBoost;
	private bool hunting;
	private float monsterPower;
	private float monsterDamage;
	private MissionBossInfo boss;


	private Queue<BattleAction> actions = new Queue<BattleAction>();
	private Dictionary<string,bool> spellUsed = new Dictionary<string, bool>();
	private Dictionary<string,int> monsterSpellCooldown = new Dictionary<string, int>();
	private List<IEnumerator> corroutines = new List<IEnumerator>();


	private bool showAttackButton;
	private bool primary;
	private float replayTimeoutT;
	private Action<bool> endAction;
	private EffectType lastUsedEffect;
	private BattleEntityInfo playerInfo;
	private BattleEntityInfo monsterInfo;
	private BattleReplay replay;
	private BattleReplay recordReplay;
	private bool attackUsed;
	private bool monsterAttackUsed;
	private bool isAttacking;
	private bool lockAction;
	private bool waitAction;
	private bool isNight;


	void Awake(){
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
		if (screen.activeSelf) {

			Player.instance.mp = player.mpBar.value;

			if (!end){
				
				//ejecutar replay
				if (replay != null){
					// In a replay, recorded actions are fed into the same queue that live input
					// uses. After the replay ends, the screen closes itself once replayTimeout
					// seconds of unscaled time have passed with no new action.
					BattleReplayAction action = replay.getActual();
					if (action != null){
						actions.Enqueue(action.action);
						replayTimeoutT = 0.0f;
					}else if (replay.isEnd()){
						// Unscaled time is used because timeScale is 0 for the whole battle.
						replayTimeoutT += Time.unscaledDeltaTime;
						if (replayTimeoutT > replayTimeout){
							forceExit();
							return;
						}
					}
				}

				//terminando caza
				if (player.isDead() || monster.isDead()){
					endHunt();
					return;
				}

				//bar timeout
				if (turn == 1 && timeout.timeout()){

					//acababa de atacar y se se me acabo el tiempo
					if (isAttacking) {
						endAttack();
					}

					//PASAR
					_pass();

				}

				//hacer accion que corresponde
				if (actions.Count > 0 && !actionLocked () && !waitAction){
					_doAction(actions.Dequeue());
				}
			}

		} else if (hunting){

			//fix to force close hunting
			hunting = false;
			Time.timeScale = 1.0f;

			MapScreen.showButtons();

		}
	}

	public static void replayHunt(BattleReplay replay){

		//version
		if (BattleReplay.version >= replay.v){

			//start hunt
			instance.replay = replay;
			replay.StartReplay();
			startHunt(replay.player,replay.monster,null);

		}else{

			//mostar error de version
			MsgManager.showError(TextLang.get("update_app"));

		}

	}

	public static void startHunt(string monsterName, Action<bool> action = null){

		//build
		MonsterValues monsterValues = MonsterAttrs.instance.get(monsterName);

		BattleEntityInfo playerInfo = BattleEntityInfo.getDefault();
		playerInfo.e = Element.None;
		startHunt(playerInfo,new BattleEntityInfo(){
			e = monsterValues.element,
			maxHP = monsterValues.maxHP,
			maxMP = 999999,
			mp = 999999,
			isMonster = true,
			monsterName = monsterName,
			damage = 1.0f,
			defence = monsterValues.defence,
			power = 1.0f,
			magicDefence = monsterValues.magicDefence,
			agility = monsterValues.agility * 0.8f,
			speed = monsterValues.speed,
			rnd = UnityEngine.Random.value
		},action);

		//Tutorial
		TutorialManager.instance.set("StartBattle");

	}

	public static void startHunt(BattleEntityInfo playerInfo, BattleEntityInfo monsterInfo, Action<bool> action = null){
		
		//pausar el juego, empezar la caza
		Time.timeScale = 0.0f;
		instance.hunting = true;

		//monster Name
		instance.monsterName = monsterInfo.monsterName;

		//monster Power
		instance.monsterPower = 1.0f;
		instance.monsterDamage = 1.0f;
		instance.boss = NPCS.instance.getBoss (monsterInfo.monsterName);
		if (instance.boss != null) {
			instance.monsterPower = instance.boss.powerFactor;
			instance.monsterDamage = instance.boss.damageFactor;
		}

		print(playerInfo.playerName+","+playerInfo.maxHP+","+playerInfo.playerSkin);
		print(monsterInfo.playerName+","+monsterInfo.maxHP+","+monsterInfo.playerSkin);

		instance.playerInfo = playerInfo;
		instance.monsterInfo = monsterInfo;

		if (instance.boss != null && instance.monsterInfo.isMonster) {
			instance.monsterInfo.specialName = instance.boss.showName;
			// Boss HP is scaled here, before start builds the entities from monsterInfo.
			instance.monsterInfo.maxHP = Mathf.RoundToInt(instance.monsterInfo.maxHP*instance.boss.HPFactor);
		}

		//start hunt
		instance.start();

		//activar screen
		instance.screen.SetActive(true);
		instance.win.SetActive(false);
		instance.loose.SetActive(false);
		instance.record.SetActive(false);

		//handle end
		instance.endAction = action;

		//hide Buttons
		MapScreen.hideButtons();

	}

	public void start(){

		// Every coroutine started by this screen is tracked so that finish can stop all of them.
		corroutines.Add(startCorroutine());
		StartCoroutine(corroutines[corroutines.Count - 1]);

	}

	private IEnumerator startCorroutine(){

		MonsterValues monsterValues = MonsterAttrs.instance.get(monsterName);
		Weapon weapon = Weapons.instance.get();
		if(isBattleMusic())
		{
			ScreenState.setMusic(lendMusic, 2);
		}
		player.build(playerInfo, monster, true);
		monster.build(monsterInfo, player, replay != null);
		weaponView.Build(weapon);
		attackButtons.SetActive(false);
		powerups.gameObject.SetActive(false);
		log.gameObject.SetActive(false);
		attackView.SetActive(false);
		bar.gameObject.SetActive(false);
		replayView.SetActive(replay != null);
		rate.start();
		powerups.build();
		timeout.build();
		setBoost(0);

		//valores de cada turno
		isNight = TimeSystem.isNight();

		isWin = false;
		end = false;
		lastUsedEffect = EffectType.None;
		turns = 0;
		actions = new Queue<BattleAction>();

		recordReplay = new BattleReplay();
		recordReplay.StartRecord(playerInfo,monsterInfo);

		spellUsed = new Dictionary<string, bool>();
		monsterSpellCooldown = new Dictionary<string, int>();

		if (monsterValues != null) {
			foreach (MonsterSkill s in monsterValues.skills) {
				monsterSpellCooldown [s.effect.ToString ()] = 0;
			}
		}

		attackUsed = false;
		monsterAttackUsed = false;
		lockAction = false;
		waitAction = false;

		//delay
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(startDelay));

		//set first Turn
		if (replay != null) {

			//sacar el turno que corresponde del replay
			startTurn = replay.startTurn;

		} else {

			//sumar la velocidad para saber cuanto tienen que esperar
			float speedSum = (playerInfo.speed + 1.0f) + (monsterInfo.speed + 1.0f);

			//buscar quien gano el RNGG
			float finalRNG = (playerInfo.rnd + monsterInfo.rnd) * 0.5f;
			// Averaging the two rolls and flipping it when the player rolled higher makes a higher
			// player roll push finalRNG down, which favours the player starting. Example: player
			// 0.8, monster 0.2 gives an average of 0.5, flipped to 0.5.
			if (playerInfo.rnd > monsterInfo.rnd) {
				finalRNG = 1.0f - finalRNG;
			}

			//si se le garantiza que el jugador toque primero (si es que la velocidad es igual o mayor)
			if (finalRNG * speedSum < (playerInfo.speed + 1.0f) || !TutorialManager.isFinish()) {
				startTurn = 1;
			} else {
				startTurn = 2;
			}
			print ("Sum: "+speedSum+", Player RNG"+playerInfo.rnd+", Monster RNG"+monsterInfo.rnd+", Start Turn: "+startTurn);

		}

		//poner el inicio en el record
		recordReplay.startTurn = startTurn;

		setTurn(startTurn);

	}

	public void setBoost(int b){
		Weapon weapon = Weapons.instance.get();
		powerBoost = b;
		normalSkillView.build(weapon,weapon.primary,powerBoost);
	}

	public static bool canUseAttack(){
		return !instance.attackUsed;
	}

	public void startAttack(bool primary = false){

		//validar que el turno es del player
		if (end || turn == 2 || attackUsed || lockAction || actionLocked ()) {
			return;
		}

		//validar magia para usar la skill
		int cost = 2;
		if (!player.canUseMP(cost)) {
			MsgManager.showError(TextLang.get("no_mana"));
			return;
		}

		//lock
		lockAction = true;
		attackUsed = true;
		this.primary = primary;

		//ocultar botones de action
		attackButtons.SetActive(false);
		powerups.gameObject.SetActive(false);

		attackView.SetActive(true);
		player.showBars(false,monster.getAgility());
		monster.showBars(false,monster.getAgility());
		bar.gameObject.SetActive(true);

		bar.play(monster.getAgility(), 0.1f);
	
		isAttacking = true;

	}

	public static void endAttack(){
		if (instance.attackView.activeSelf) {
			
			instance.corroutines.Add(instance.subAttack());
			instance.StartCoroutine(instance.corroutines[instance.corroutines.Count - 1]);

		}
	}

	public IEnumerator subAttack(){
		
		MonsterValues monsterValues = MonsterAttrs.instance.get(monsterName);
		Weapon weapon = Weapons.instance.get();
		WeaponSkill skill = weapon.primary;

		//DAÑO
		int pd = 0;
		int type = 0;
		bool effect = false;

		//el bar termina indicando un efecto
		int num = bar.get();
		switch (num) {

			//EFECTOS
			case 0:
				type = 2; //SHOW RATE
				Analytics.LogEvent("Hit","Miss",1);
				break;

			//let it go
			case 1:
				Analytics.LogEvent("Hit","Low",1);
				break;
			case 2:
				Analytics.LogEvent("Hit","Normal",1);
				break;
			case 3:
				Analytics.LogEvent("Hit","High",1);
				break;

			//CRITICAL
			case 4:
				Analytics.LogEvent("Hit","Critical",1);

				pd = getWeaponMaxNumber() + powerBoost;
				type = 1; //SHOW RATE

				if (UnityEngine.Random.value < skill.accuracy){
					effect = true;
				}

				break;
		}

		//EFECTO NORMAL POR PODER
		if (num == 1 || num == 2 || num == 3) {

			//PODER SACADO POR =  8 + ( (12 - 8) * (rate/4) )
			pd = Mathf.RoundToInt(Mathf.Lerp(getWeaponMinNumber() + powerBoost,getWeaponMaxNumber() + powerBoost,num / 3.0f));
			type = 0;

			//EFECTO
			if (UnityEngine.Random.value < skill.accuracy * (num / 3.0f)){
				effect = true;
			}

		}

		//ANIM QUITAR BAR
		stopBarSound.Play();
		rate.show(num);
		bar.stop();
		attackView.SetActive(false);
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(0.5f));

		//ACCION
		action(primary,pd,type,effect);

		//ANIM QUITAR BAR FINAL
		bar.gameObject.SetActive(false);
		player.showBars(true,0);
		monster.showBars(true,0);
		while (monster.isAnim() || player.isAnim()) {
			yield return null;
		}

		isAttacking = false;

		//mostrar acciones de nuevo
		showActions();

	}

	public static bool canUseSpell(string name){
		Spell spell = Spells.instance.get(name);
		return instance.player.canUseEffect(spell.effect) && !instance.spellUsed.ContainsKey(name) && instance.player.canUseMP(spell.getMana());
	}

	public static void useSpell(string name){
		instance._useSpell(name);
	}

	private bool actionLocked(){
		return player.isAnim() || monster.isAnim();
	}

	private void _useSpell(string name){

		//validar que el turno es del player
		Spell spell = Spells.instance.get(name);
		if (end || turn == 2 || !player.canUseEffect(spell.effect) || spellUsed.ContainsKey(name) || lockAction || actionLocked ()) {
			return;
		}

		SpellLevel level = spell.getLevel();

		//validar magia para usar la skill
		if (spell.getMana() > 0 && !player.canUseMP(spell.getMana())) {
			MsgManager.show(TextLang.get ("no_mana"),MsgMode.Msg);
			return;
		}

		//Output
		Analytics.LogEvent("Use_Skill",string.IsNullOrEmpty(spell.analyticsName) ? name : spell.analyticsName,1);

		//lock
		lockAction = true;
		spellUsed [name] = true;

		actionMagic(player,monster,Player.instance.getName(),spell.power,spell.getAccuracy(),spell.effect,level.effectLevel,spell.getMana());

	}

	public void action(bool primary, int d, int dt, bool effect){

		Weapon weapon = Weapons.instance.get();
		WeaponSkill skill = weapon.primary;
		EffectType e = effect ? skill.effect : EffectType.None;
		EffectAttrs a = skill.effectLevel >= 0 ? EffectTypesAttrs.instance.get(e,skill.effectLevel,false) : skill.custom;

		action(player,monster,Player.instance.getName(),d,dt,Weapons.instance.get().strokeAnim,skill.power,EffectTypesAttrs.instance.getSnapshot(e,a,skill.power,skill.effectLevel >= 0 ? skill.effectLevel : skill.anim),skill.name,2);

	}

	public IEnumerator monsterAttack(){

		MonsterValues monsterValues = MonsterAttrs.instance.get(monsterName);

		//esperar
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(2.0f));
		while (actionLocked ()) {
			yield return null;
		}

		//SHUFFLE ESPELLS
		List<MonsterSkill> skills = new List<MonsterSkill>();
		skills.AddRange (monsterValues.skills);
		// Each slot is swapped with a random slot so that the skills are tried in random order.
		for (int i = 0; i < skills.Count; i++) {
			int rnd = UnityEngine.Random.Range(0,skills.Count);
			MonsterSkill tmp = skills[i];
			skills[i] = skills[rnd];
			skills[rnd] = tmp;
		}

		//ver si puede hacer attaques especiales
		foreach (MonsterSkill s in skills) {

			// A skill is skipped when it is disabled or blocked, when it is still cooling down, when
			// too little HP has been lost, or when HP is below its disable threshold. It is also
			// skipped when the chance roll fails. Every remaining skill in the shuffled order fires,
			// one after another.
			if (s.effect == EffectType.None || !monster.canUseEffect(s.effect) || monsterSpellCooldown[s.effect.ToString()] > 0 || (1.0f - monster.hpBar.factor()) < s.activeHPLoss || monster.hpBar.factor() < s.disableHP || UnityEngine.Random.value > s.chance){
				continue;
			}

			//bloquear
			while (actionLocked()){
				yield return null;
			}

			//ataque
			monsterSubAttack(s);

			yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(2.0f));

		}
			
		//si el monstruo no a accionados ningun spell  (si el boss no hizo nada) es turno de el player
		if (!end) {
			_pass();
		}

	}

	public void monsterSubAttack(MonsterSkill skill){
		
		//si termino ya no hace nada
		if (end) {
			return;
		}

		MonsterValues monsterValues = MonsterAttrs.instance.get(monsterName);

		//type of attack
		int type = 0;

		//sacar poder saliente
		int power = Mathf.RoundToInt(Mathf.Lerp(getMonsterMinNumber(),getMonsterMaxNumber(),UnityEngine.Random.value));

		//tipo de efecto
		bool isNormal = skill.effect == EffectType.Normal;

		//calcular criticos (solo si esta atacando normal)
		if (isNormal) {

			//valores aleatorios
			float rand = UnityEngine.Random.value - player.getAgility();
			if (rand < monsterValues.missChance){
				type = 2;
			}else if (UnityEngine.Random.value < monsterValues.criticalChance){
				type = 1;
			}

			monsterAttackUsed = true;
			lastUsedEffect = EffectType.None;
			action(monster,player,TextLang.get("Monsters",',',monsterValues.showName),Mathf.RoundToInt(power * skill.power),type,monsterValues.strokeAnim,0, EffectType.None, 0, string.Empty,0);

		} else {

			//no me puede tirar el mismo ataque 2 veces (como Sonic boom con 6 turnos cooldown)
			// The cooldown is set one above the table value because endTurn lowers every entry by
			// one at the end of this same turn. A cooldown of 6 therefore still reads 6 on the
			// monster's next turn.
			monsterSpellCooldown [skill.effect.ToString ()] = EffectTypesAttrs.instance.get (skill.effect).cooldown + 1; //+1 porque al final de cada turno se le resta uno, y recien tendria que incrementar para el final del turno

			//poder de magia
			EffectAttrs at = skill.effectLevel >= 0 ? EffectTypesAttrs.instance.get (skill.effect, skill.effectLevel, true) : skill.custom;

			//sacar accuracy FALHAR
			type = 0;
			if (UnityEngine.Random.value > at.accuracy) {
				type = 2;
			}

			//poder poder?
			lastUsedEffect = skill.effect;
			action (monster, player, TextLang.get("Monsters", ',', monsterValues.showName), 0, type, StrokeAnimType.None, Mathf.RoundToInt (monsterPower * skill.power), 
				EffectTypesAttrs.instance.getSnapshot (skill.effect, at, skill.power, skill.effectLevel >= 0 ? skill.effectLevel : skill.anim), 
				EffectTypesAttrs.instance.get (skill.effect).showName, 0);

		}

	}

	private void actionMagic(BattleEntity self, BattleEntity opponent,string selfName, int power, float accuracy, EffectType effect, int effectLevel, int mana = 0){

		//DM FALLARTE?
		int type = 0;
		if (UnityEngine.Random.value > accuracy){
			type = 2;
		}

		action(self,opponent,selfName,0,type,StrokeAnimType.None,power,effect,effectLevel,EffectTypesAttrs.instance.get(effect).showName,mana);

	}


	private void action(BattleEntity self, BattleEntity opponent,string selfName, int pd, int type, StrokeAnimType strokeAnim, int power, EffectSnapshot snapshot, string effectName, int mana = 0){

		BattleAction action = new BattleAction();

		action.isSelf = self == player;
		action.selfName = selfName;
		action.pd = Mathf.RoundToInt(pd * self.info.damage);
		action.type = type;
		action.strokeAnim = strokeAnim;
		action.power = Mathf.RoundToInt(power * self.info.power);
		action.effect = snapshot;
		action.effectName = effectName;
		action.mp = mana;

		// A critical hit is scaled by 1.5 after the damage multiplier. Example: a pd of 10 becomes
		// 15.
		if (action.type == 1) {
			print("Critical: "+action.pd+" => "+Mathf.RoundToInt(action.pd*1.5f));
			action.pd = Mathf.RoundToInt (action.pd * 1.5f);
		}

		// Elemental scaling is baked into the action before it is queued and sent. _doAction only
		// recomputes the matchup flag for display and for opponentEffect.
		if (EffectTypesAttrs.instance.isOponentEffect (action.effect.e)) {

			//calculos de effectos especiales
			if (opponent.superEffective (action.effect.e)) {
				print ("Super Effective: " + action.effect.damage + " => " + action.effect.damage * 1.5f);
				action.effect.damage = action.effect.damage * 1.5f;
				action.effect.poisonDamage = action.effect.poisonDamage * 1.5f;
				action.effect.power = action.effect.power * 1.5f;
			} else if (opponent.underEffective (action.effect.e)) {
				print ("Low Effective: " + action.effect.e.ToString () + " , " + opponent.info.e.ToString ());
				action.effect.damage = action.effect.damage * 0.7f;
				action.effect.poisonDamage = action.effect.poisonDamage * 0.7f;
				action.effect.power = action.effect.power * 0.7f;
			}

		}

		//set
		actions.Enqueue(action);
		// The action has already been queued locally as the sender's view. BattleAction is a value
		// type, so the queue keeps its own copy and only the copy sent to the peer is inverted,
		// which makes the peer apply it from its own side.
		action.isSelf = !action.isSelf;
		if (MultiplayerBattleManager.instance.active){
			//de forma especial, si vuelvo a enviar se va a invertir, dejar asi
			MultiplayerBattleManager.instance.sendActionData(action);
		}
	}

	private void action(BattleEntity self, BattleEntity opponent,string selfName, int pd, int type, StrokeAnimType strokeAnim, int power, EffectType effect, int effectLevel, string effectName, int mana = 0){
		action(self,opponent,selfName,pd,type,strokeAnim,power,EffectTypesAttrs.instance.getSnapshot(effect,effectLevel,power * self.info.power, self.info.isMonster, effectLevel),effectName,mana);
	}


	private void _doAction(BattleAction action){

		//record
		recordReplay.addAction(action);

		// The lock is released once the action is being applied. It was set when the player
		// submitted the action.
		lockAction = false;
		// A pass starts the turn interval. The turn switches only after the animations finish.
		if (action.pass){

			//ocultar botones
			if (turn == 1) {
				hideActions();
				if (MultiplayerBattleManager.instance.active){
					timeout.stop();
				}
			}

			corroutines.Add(startInterval());
			StartCoroutine(corroutines[corroutines.Count - 1]);

		}else{

			BattleEntity selfO = (action.isSelf ? player : monster);
			BattleEntity opponentO = (action.isSelf ? monster : player);
		
			//sacar si el ataque toma efecto o no
			int matchup = 0;
			if (EffectTypesAttrs.instance.isOponentEffect(action.effect.e)){
				if (opponentO.superEffective(action.effect.e)){
					matchup = 1;
				}else if (opponentO.underEffective(action.effect.e)){
					matchup = 2;
				}
			}

			selfO.useMP(action.mp);

			//DAÑO
			int dp = 0;
			if (action.type == 1){
				anim.Play("Critical");
			}
			if (action.type == 2){
				if (EffectTypesAttrs.instance.isOponentEffect (action.effect.e)) {
					opponentO.miss();
				}
			}else if (action.type == 3){
				opponentO.fatal();
			}else{

				//cast
				if (action.effect.e != EffectType.None && action.effect.e != EffectType.Normal) {
					selfO.cast();
				}

				if (EffectTypesAttrs.instance.isOponentEffect (action.effect.e)) {			
					dp = opponentO.opponentEffect (action.pd, action.type, matchup, action.effect, action.strokeAnim);
					opponentO.addEffect(action.effect);
				}
				if (EffectTypesAttrs.instance.isSelfEffect (action.effect.e)) {
					selfO.selfEffect (dp, action.effect);
					selfO.addEffect(action.effect);
				}

			}

			//LOG
			if (action.effect.e != EffectType.None) {
				log.show(action.selfName,TextLang.get(action.effectName),action.type,dp);
			} else {
				log.show(action.selfName,string.Empty,action.type,dp);
			}

		}

	}

	public static void doAction(BattleAction action){
		instance.actions.Enqueue(action);
	}

	public void hideActions(){
		if (replay != null) {
			return;
		}

		attackButtons.SetActive(false);
		powerups.gameObject.SetActive(false);
	}

	public void showActions(){
		if (replay != null) {
			return;
		}

		attackButtons.SetActive(true);
		powerups.gameObject.SetActive(!MultiplayerBattleManager.instance.active);
	}

	public void pass(){

		//ya accionaba cosas
		if (lockAction || actionLocked ()) {
			return;
		}

		lockAction = true;
		_pass();

		//Tutorial
		TutorialManager.instance.set("BattlePass");

	}

	private void _pass(bool send = true){

		//build effect
		BattleAction action = new BattleAction();

		//DAÑO
		action.pass = true;
		actions.Enqueue(action);

		//printo en replay
		if (MultiplayerBattleManager.instance.active && send){
			MultiplayerBattleManager.instance.sendActionData(action);
		}

	}

	public void setTurn(int t){

		turn = t;
		monster.setTurn(turn==2);
		player.setTurn(turn==1);

		if (turn == 1) {
			player.mpBar.value += playerInfo.mpRegen;
		}
		if (turn == 2) {
			monster.mpBar.value += monsterInfo.mpRegen;
		}

		//start turn
		if (turn == 1 && player.isEntityTurn()){
			showActions();
			//empezar a contar el timeOut
			if (MultiplayerBattleManager.instance.active){
				timeout.start();
			}
		}else if (turn == 2 && monster.isEntityTurn()){

			hideActions();
			if (MultiplayerBattleManager.instance.active){
				timeout.stop();
			}

			//solo hacer esto si es un monstruo
			if (monsterInfo.isMonster && replay == null){
				corroutines.Add(monsterAttack());
				StartCoroutine(corroutines[corroutines.Count - 1]);
			}
		}else if (replay == null){
			_pass(false);
		}
	}

	private IEnumerator startInterval(){

		//esperar turno
		waitAction = true;
		while(player.isAnim() || monster.isAnim()){
			yield return null;
		}

		//Esperar un instante, asi entre una accion y otra hay puntajes
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(0.5f));

		//pasar turno
		if (turn == 1) {
			setTurn(2);
		}else{
			setTurn(1);
		}
		// endTurn runs after setTurn, so MP regen and start-of-turn AI happen before the damage
		// tick and the cooldown decrement.
		endTurn();
		waitAction = false;

	}

	public void endTurn(){

		//daytime
		player.damageTurn();
		monster.damageTurn();

		player.nextTurn();
		monster.nextTurn();

		monsterAttackUsed = false;

		// The keys are copied into a list first because writing to the dictionary while
		// enumerating its own key collection would throw.
		List<string> keys = new List<string> (monsterSpellCooldown.Keys);
		foreach (string k in keys){
			// Cooldowns are clamped at zero, so skills that were never used stay at 0.
			monsterSpellCooldown[k] = Mathf.Max(0,monsterSpellCooldown[k] - 1);
		}

		attackUsed = false;
		spellUsed = new Dictionary<string, bool>();
	}

	public void endHunt(){
		_endHunt(!player.isDead());
	}

	public void _endHunt(bool win){

		//si ya termino sale
		if (end) {
			return;
		}
		isWin = win;

		end = true;

		corroutines.Add(showEnd());
		StartCoroutine(corroutines[corroutines.Count - 1]);

	}

	public static void endHunt(bool win){
		instance._endHunt(win);
	}

	public IEnumerator showEnd(){

		//ocultar botones
		hideActions();

		//activar hunt
		player.setTurn(false);
		monster.setTurn(false);

		//animacion
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(endIntervalDuration));
	
		//mostrar mensajes correspondientes
		MonsterValues monsterValues = MonsterAttrs.instance.get(monsterName);

		//Ver si es replay
		if (replay != null) {
			
			//mostrar ventana
			win.SetActive(true);
			if (isWin) {
				winText.text = playerInfo.playerName+" "+TextLang.get("win");
			} else {
				winText.text = monsterInfo.playerName+" "+TextLang.get("win");
			}

		}else if (isWin){

			if (monsterValues != null && monster.battleMonsterSize.size > monsterValues.sizeRecord) {
				
				//mostrar ventana
				record.SetActive(true);

			}else{

				//mostrar ventana
				win.SetActive(true);

				//texto
				winText.text = TextLang.get("won");

			}

		}else{

			//mostrar ventana
			loose.SetActive(true);

		}

		//animacion
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(1.0f));

		finish(false);

	}

	public void finish(bool forced){

		//terminar corroutines
		if (!end){
			return;
		}
		foreach (IEnumerator c in corroutines){
			StopCoroutine(c);
		}
		corroutines.Clear();

		MonsterValues monsterValues = MonsterAttrs.instance.get(monsterName);
		Weapon weapon = Weapons.instance.get();

		//no importa si secancela la batalla por el back, SI cuenta como daño hecho
		Time.timeScale = 1.0f;

		//save battle on battle records
		bool finishedByDamage = player.isDead() || monster.isDead();
		// Only live multiplayer battles decided by damage are stored. Only the side that started
		// (startTurn 1) shares the record socially, so it is sent once.
		if (replay == null && finishedByDamage && MultiplayerBattleManager.instance.active) {

			//record final del replay
			recordReplay.winner = (isWin ? 1 : 2);

			//save
			BattleRecordsManager.instance.addRecord(recordReplay);

			//send to social
			if (startTurn == 1){
				MultiplayerSocial.instance.sendRecordBattle(recordReplay);
				if (MultiplayerBattleManager.instance.battleMode != 0) {
					if (isWin) {
						MultiplayerSocial.instance.sendLastBattle((MultiplayerBattleManager.instance.battleMode == 2),playerInfo.playerName,monsterInfo.playerName,recordReplay);
					} else {
						MultiplayerSocial.instance.sendLastBattle((MultiplayerBattleManager.instance.battleMode == 2),monsterInfo.playerName,playerInfo.playerName,recordReplay);
					}
				}
			}
		}

		//ver si no me fuerzan a salir
		if (MultiplayerBattleManager.instance.active) {
			
			//terminar la batalla
			MultiplayerBattleManager.instance.finish();

		} else if (!forced && replay == null && monsterValues != null) {

			if (isWin) {

				//add kill
				if (boss == null && !monsterValues.boss) {

					//track winning
					Analytics.LogEvent ("Battle_Monster_Win", monsterValues.name, 1);

					bool isNew = !monsterValues.know;
					monsterValues.drops.process (false, true);
					monsterValues.add (1, monster.battleMonsterSize.size);
					if (isNew && TutorialManager.isFinish()) {
						MonsterFoundManager.instance.show (monsterName);
					}

					//stars
					Stars.instance.addStars (monsterValues.stars,string.IsNullOrEmpty(weapon.analyticsName) ? weapon.name : weapon.analyticsName);

				} else {

					//special
					if (boss != null){
						Analytics.LogEvent ("Battle_Monster_Win", boss.showName, 1);
						SecurePrefs.instance.set("SpecialMonsterColected: "+boss.showName,1);
					}

					//attack mostrar eso
					if (monsterValues.boss) {
						Analytics.LogEvent ("Battle_Monster_Win", monsterValues.name, 1);
					}

					monsterValues.add (1, 0);
				}

			} else {

				//add kill
				if (boss == null && !monsterValues.boss) {
					// A loss gives back 30% of the stars scaled by the HP removed. Example: 10
					// stars with half HP removed gives 1.5, which rounds to 2.
					Stars.instance.addStars (Mathf.RoundToInt(monsterValues.stars * (1.0f-monster.hpBar.factor()) * 0.3f),string.IsNullOrEmpty(weapon.analyticsName) ? weapon.name : weapon.analyticsName);
					Analytics.LogEvent ("Battle_Monster_Lose", monsterValues.name, 1);
				}else{
					//special
					if (boss != null){
						Analytics.LogEvent ("Battle_Monster_Lose", boss.showName, 1);
					}
					//attack mostrar eso
					if (monsterValues.boss) {
						Analytics.LogEvent ("Battle_Monster_Lose", monsterValues.name, 1);
					}
				}
			}

		}

		if (replay == null) {

			//CALLBACK
			if (isWin) {

				//SEGUIR EJECUTANDO EL MISMO SCRIPT QUE INDICO EL HUNT
				if (endAction != null) {
					endAction(true);
				}

			} else {

				//submit Fail
				if (endAction != null) {
					endAction(false);
				}

				if (finishedByDamage) {

					//si no tiene ningun arma y tiene el tutorial hecho preguntar que si quiere pasar o no
					loses++;
					// The weapon-shop prompt is shown at most once, after 5 losses by damage in
					// this session with only one weapon available.
					if (loses >= 5 && ItemsAttrs.instance.countAvailables (ItemType.Weapon) == 1 && TutorialManager.isFinish () && SecurePrefs.instance.getInt("NeedWeapon",0,true) == 0) {
						MsgManager.show (TextLang.get ("need_weapon"), MsgMode.Ask, null, delegate(bool yes) {
							if (yes) {
								MenuManager.instance.goDirect((int)ScreenManager.Screen.Shop+","+(int)ShopType.Swords+",0");
							}
						});

						SecurePrefs.instance.set("NeedWeapon",1,true);
					}
						
				}

			}

		}

		replay = null;

		//cerrar
		screen.SetActive(false);

		if(isBattleMusic())
		{
			ScreenState.resetMusic(2);
		}

		//ver actualizacion de MAP
		MapScreen.showButtons();

		//Tutorial
		TutorialManager.instance.set("EndBattle");

	}

	public void forceExit(){
		if (!screen.activeSelf) {
			return;
		}
		isWin = false;
		end = true;
		finish(true);
	}

	public static bool usePowerup(string name){

		//verificar que se pueda usar un powerup
		if (instance.end || instance.turn == 2 || MultiplayerBattleManager.instance.active) {
			return false;
		}

		PowerupValues powerup = ItemsAttrs.instance.get(name).o.GetComponent<PowerupValues>();
		switch (powerup.type) {
			case PowerupType.HP:
				if (instance.player.fullHP()) {
					return false;
				}
				// The HP potion heals 30% of max HP and is refused when HP is already full. In
				// that case false is returned and nothing is consumed.
				instance.player.cure(Mathf.RoundToInt(instance.player.hpBar.maxValue * 0.3f));
				instance.potionSound.Play();
				break;
			case PowerupType.MP:
				if (instance.player.fullMP()) {
					return false;
				}
				instance.player.restoreMP(instance.player.mpBar.maxValue);
				instance.potionSound.Play();
				break;
		}

		//correcto
		return true;

	}

	public static BattleReplay getRecord(){
		return instance.recordReplay;
	}

	public static MonsterValues getActualMonster(){
		return MonsterAttrs.instance.get(instance.monsterName);
	}


	public int getWeaponMaxNumber(){
		Weapon w = Weapons.instance.get();
		return isNight ? w.nightMax : w.dayMax;
	}

	public int getWeaponMinNumber(){
		Weapon w = Weapons.instance.get();
		return isNight ? w.nightMin : w.dayMin;
	}

	public int getMonsterMinNumber(){
		return (int)(MonsterAttrs.instance.get(monsterName).minNumber * monsterDamage);
	}

	public int getMonsterMaxNumber(){
		return (int)(MonsterAttrs.instance.get(monsterName).maxNumber * monsterDamage);
	}

	public bool isBattleMusic(){
		MonsterValues m = MonsterAttrs.instance.get(monsterName);
		if (m != null) {
			if (m.isLend () || boss != null || m.boss) {
				return true;
			}
		}
		return false;
	}

	//safe var
	private static float criticalDiff = 0.8f;

}
