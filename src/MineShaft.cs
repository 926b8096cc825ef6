/*
 * Runs one mine shaft: it spawns up to three miners, keeps the shaft's cash, level and boost
 * multipliers, and drives an assigned manager's skill through timed coroutines. Initialize reads
 * both Property and Profiles, so they are set before it runs. Miners report back through SetCash
 * and IdleMiner; SetCash restarts idle miners while a manager is assigned, and StartMining zeroes
 * the idle count. A skill goes from ManagerSkill or ManagerAssign into ActiveSkill, which fills
 * mineShaftBoost, then into a boosting or bonus-cash coroutine, and on to ManagerCooldown, which
 * shows the boost button again. Neighbouring shafts are reached through Controller.MineShafts,
 * indexed by floor.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;

public class MineShaft : MonoBehaviour
{
	#region Structs
	/// <summary>
	/// Per-shaft stats read and replaced whole through Property; cash accumulates here and is
	/// mirrored on cashLabel.
	/// </summary>
	[Serializable]
	public struct Properties
	{
		public int floor; // ini untuk penanda index shaft berapa
		public int level;
		public int miners;
		public double cash;
		public double miningSpeed;
		public double workerCapacity;
		public double totalExtraction;
		public float walkingSpeed;
	}
	[Serializable]
	public struct MineShaftBoost
	{
		public int upgradeCost;
		public int miningSpeed;
		public int walkingSpeed;
		public int bonusTotalExtraction; // Ini untuk handle multiply income + juga bisa buat + ato -. Jangan penah diset 0 ya!!!
		/// <summary>
		/// Returns every multiplier to the neutral 1 and upgradeCost to 0. It runs at start and
		/// whenever a skill ends or the manager leaves.
		/// </summary>
		public void Refresh()
		{
			upgradeCost = 0;
			miningSpeed = 1;
			walkingSpeed = 1;
			bonusTotalExtraction = 1;
		}
	}
	#endregion
	#region Private Variables / Dependency Injection
	/// <summary>
	/// Counts miners that reported idle since the last StartMining; when it reaches minerList.Count
	/// the appoint button becomes usable.
	/// </summary>
	private int idleMiner = 0;
	private Profile profile = null;
	private Properties properties;
	private List<Miner> minerList = null;
	/// <summary>
	/// The coroutine handles are kept so ManagerUnassign can stop whichever one is running.
	/// </summary>
	private Coroutine managerCooldown = null;
	private Coroutine managerBoosting = null;
	private Coroutine spawnBonusCashEvery5Seconds = null; // Ini Hanya untuk Lucky Miner Manager
	private MineShaftBoost mineShaftBoost;
	private WaitForSeconds waitForSeconds;
	[SerializeField] private GameObject[] levelUpArrows = null;
	/// <summary>
	/// Indexed per miner: weed i gives miner i its digging x position and is shown when that miner
	/// spawns.
	/// </summary>
	[SerializeField] private GameObject[] weeds = null;
	[SerializeField] private float minerOffset = 0.0f;
	/// <summary>
	/// Portraits indexed 0 to 3 by experience; ActiveManager shows one at a time.
	/// </summary>
	[SerializeField] private GameObject[] managers = null;
	[SerializeField] private GUIButton levelButton = null;
	[SerializeField] private GUIButton managerButton = null;
	[SerializeField] private GUIButton appointButton = null;
	[SerializeField] private GameObject boostAura = null;
	[SerializeField] private GameObject managerNull = null;
	/// <summary>
	/// Prefabs are removed as they are used, so the miners of one shaft each get a different
	/// prefab.
	/// </summary>
	[SerializeField] private List<GameObject> minerPrefab = null;
	[SerializeField] private GameObject boostButton = null;
	[SerializeField] private GameObject targetManager = null; // Kalau target manager di set aktif berarti ini paling kiri atas ada pegawai
	[SerializeField] private Transform mineShaftGroup = null;
	[SerializeField] private Transform gatheringPoint = null;
	[SerializeField] private Transform exploitedPoint = null;
	[SerializeField] private Animation crateAnimation = null;
	[SerializeField] private SpriteRenderer skillSprite = null;
	[SerializeField] private TextMeshPro basementLabel = null;
	[SerializeField] private TextMeshPro cashLabel = null;
	[SerializeField] private TextMeshPro levelLabel = null;
	[SerializeField] private TextMeshPro timerLabel = null;
	#endregion
	#region Properties
	public MineShaftBoost Boosts
	{
		get { return mineShaftBoost; }
	}
	public Vector3 GatheringPoint
	{
		get { return gatheringPoint.position; }
	}
	public Vector3 ExploitedPoint
	{
		get { return exploitedPoint.position; }
	}
	public Profile Profiles
	{
		get { return profile; }
		set { profile = value; }
	}
	public Properties Property
	{
		get { return properties; }
		set { properties = value; }
	}
	#endregion
	#region Initials / Monobehaviour Events
	public void Initialize(Controller controller)
	{
		minerList = new List<Miner>();
		SetMiners(properties.miners);
		cashLabel.text = Utilities.ConvertCash(properties.cash);
		levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
		levelButton.onClicked.AddListener(() => 
		{ 
			controller.MineShaftPropertyDisplay(this);
			Sound.instance.Play("Popup");
			FullAdsManager.instance.ShowFullAds(TypeAds.LevelUp);
		});
		managerButton.onClicked.AddListener(() =>
		{
			Manager.instance.ManagerPropertyDisplay(this);
			Sound.instance.Play("Popup");
		});
		// Multipliers start neutral, and the boost button only shows when a manager is already
		// assigned.
		mineShaftBoost.Refresh();
		boostButton.SetActive(profile != null);
		waitForSeconds = new WaitForSeconds(1.0f);
		// Basement names cycle: with 5 labels, floor 7 shows label 2.
		int basement = properties.floor % Manager.instance.basementLabel.Length;
		basementLabel.text = Manager.instance.basementLabel[basement];
	}
	#endregion
	#region Manager Methods
	/// <summary>
	/// profile must be non-null. InstantBigBonusCash and SpawnBonusCashEveryFiveSeconds only set
	/// timings here; their cash is paid in ManagerSkill or the bonus coroutine.
	/// </summary>
	private void ActiveSkill() // Memutuskan skill yang akan diterapkan.
	{
		switch (profile.skill)
		{
			case Skill.MiningSpeed:
				mineShaftBoost.miningSpeed = profile.effective;
				break;
			case Skill.WalkingSpeed:
				mineShaftBoost.walkingSpeed = profile.effective;
				break;
			case Skill.WalkingSpeedAndMiningSpeed:
				mineShaftBoost.miningSpeed = profile.effective;
				mineShaftBoost.walkingSpeed = profile.effective;
				break;
			case Skill.InstantBigBonusCash:
				profile.cooldown = Manager.instance.GetSuperManagerCooldown(profile.skill);
				break;
			case Skill.UpgradeCost:
				mineShaftBoost.upgradeCost = profile.effective;
				// Lets the controller recheck the shafts now that upgradeCost has changed.
				Controller.instance.CheckUpdateMineShaft();
				break;
			case Skill.SpawnBonusCashEveryFiveSeconds:
				profile.maintain = Manager.instance.GetSuperManagerDuration(profile.skill);
				break;
			// The same bonus goes to this shaft and to each neighbour that exists, so floor 0
			// skips the one below and the last floor skips the one above. When the skill ends, the
			// neighbours' share is taken back with a negative value, while Refresh resets this
			// shaft's own value.
			case Skill.MultiplyIncomesCurrentAboveBelowShafts:
				profile.effective = Manager.instance.GetSuperManagerEffective(profile.skill);
				BonusTotalExtraction(profile.effective);
				if (properties.floor + 1 <= Controller.instance.MineShafts.Count - 1)
				{
					Controller.instance.MineShafts[properties.floor + 1].BonusTotalExtraction(profile.effective);
				}
				if (properties.floor - 1 >= 0)
				{
					Controller.instance.MineShafts[properties.floor - 1].BonusTotalExtraction(profile.effective);
				}
				break;
		}
	}
	/// <summary>
	/// Bonuses can stack on one shaft, for example its own skill plus a neighbour's. Starting at 1,
	/// a bonus of 3 replaces it (3), another 3 adds (6), removing 3 gives 3, and removing 3 again
	/// gives 0, which is raised back to 1 so income is never zeroed or negative.
	/// </summary>
	public void BonusTotalExtraction(int value) // Melakukan multiply pada current income.
	{
		if (mineShaftBoost.bonusTotalExtraction == 1) // Jika 1, berarti belum ada bonus.
		{
			mineShaftBoost.bonusTotalExtraction = value;
		}
		else
		{
			mineShaftBoost.bonusTotalExtraction += value;
		}
		if (mineShaftBoost.bonusTotalExtraction <= 0)
		{
			mineShaftBoost.bonusTotalExtraction = 1;
		}
	}
	/// <summary>
	/// Starts a skill from the boost button. It hides the button, applies the skill, sets
	/// maintainRemaining and stamps skillTime so that ManagerAssign can rebuild the timers later.
	/// Instant cash pays totalExtraction times effective at once and goes straight to cooldown;
	/// every other skill runs for the maintain time first.
	/// </summary>
	public void ManagerSkill(bool isX2Time) // Melakukan activation skill pada mineshaft yang dituju
	{
		boostButton.SetActive(false);
		Debug.Log(111);
		// This -1 is matched by the +1 that ManagerCooldown passes once the cooldown is over.
		Manager.instance.ActiveManager(-1);
		ActiveSkill();
		// The prestige tower's managerBoostTime lengthens the skill by that percentage, as the
		// manager list shows it.
		int maintain = profile.maintain + (int)(profile.maintain * SkillBuilder.instance.Property.managerBoostTime / 100f);
		// With maintain 300 and managerBoostTime 20 this gives 360 seconds, or 720 when doubled.
		if (isX2Time)
		{
			profile.maintainRemaining = maintain * 2;
		}
		else
		{
			profile.maintainRemaining = maintain;
		}
		profile.skillTime = DateTime.Now.ToString();
		if (profile.skill == Skill.UpgradeCost)
		{
			Controller.instance.CheckUpdateMineShaft();
		}
		if (profile.skill == Skill.InstantBigBonusCash)
		{
			SetCash(properties.totalExtraction * profile.effective);
			profile.cooldownRemaining = profile.cooldown;
			managerCooldown = StartCoroutine(ManagerCooldown());
		}
		else if (profile.skill == Skill.SpawnBonusCashEveryFiveSeconds)
		{
			spawnBonusCashEvery5Seconds = StartCoroutine(SpawnBonusCashEvery5Seconds());
		}
		else
		{
			managerBoosting = StartCoroutine(ManagerBoosting());
		}
		Sound.instance.Play("Boost");
	}
	/// <summary>
	/// Counts down one second per step. Whenever the remaining time is a multiple of 5, including
	/// the final 0, it adds the controller's idle cash times effective: a 30-second run pays at 25,
	/// 20, 15, 10, 5 and 0. Afterwards the cooldown starts from now.
	/// </summary>
	private IEnumerator SpawnBonusCashEvery5Seconds()
	{
		boostAura.SetActive(true);
		while (profile.maintainRemaining > 0)
		{
			timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
			yield return waitForSeconds;
			profile.maintainRemaining--;
			if (profile.maintainRemaining % 5 == 0)
			{
				double idleCash = Controller.instance.GetIdleCash();
				Controller.instance.SetCash(idleCash * profile.effective);
			}
		}
		profile.cooldownRemaining = profile.cooldown;
		profile.skillTime = DateTime.Now.ToString();
		managerCooldown = StartCoroutine(ManagerCooldown());
	}
	/// <summary>
	/// Ticks cooldownRemaining down to 0 once a second, then shows the boost button, clears the
	/// timer and passes +1 to Manager.ActiveManager. The inner guard keeps a value set to 0
	/// elsewhere from going negative.
	/// </summary>
	private IEnumerator ManagerCooldown()
	{
		boostAura.SetActive(false);
		while (profile.cooldownRemaining > 0)
		{
			timerLabel.text = Utilities.ConvertTime(profile.cooldownRemaining);
			yield return waitForSeconds;
			if (profile.cooldownRemaining > 0)
			{
				profile.cooldownRemaining--;
			}
		}
		boostButton.SetActive(true);
		timerLabel.text = string.Empty;
		Manager.instance.ActiveManager(1);
	}
	/// <summary>
	/// Ini Coroutine untuk boost + skill manager
	/// </summary>
	private IEnumerator ManagerBoosting()
	{
		boostAura.SetActive(true);
		while (profile.maintainRemaining > 0)
		{
			timerLabel.text = Utilities.ConvertTime(profile.maintainRemaining);
			yield return waitForSeconds;
			if (profile.maintainRemaining > 0)
			{
				profile.maintainRemaining--;
			}
		}
		mineShaftBoost.Refresh();
		if (profile.skill == Skill.UpgradeCost)
		{
			Controller.instance.CheckUpdateMineShaft();
		}
		if (profile.skill == Skill.MultiplyIncomesCurrentAboveBelowShafts)
		{ // Nonaktif bonus lantai atas dan lantai bawah
			if (properties.floor + 1 <= Controller.instance.MineShafts.Count - 1)
			{
				Controller.instance.MineShafts[properties.floor + 1].BonusTotalExtraction(- profile.effective); // Kurangi bonus
			}
			if (properties.floor - 1 >= 0)
			{
				Controller.instance.MineShafts[properties.floor - 1].BonusTotalExtraction(-profile.effective); // Kurangi bonus
			}
		}
		// The cooldown begins now, and skillTime marks its start for the offline catch-up in
		// ManagerAssign.
		profile.cooldownRemaining = profile.cooldown;
		profile.skillTime = DateTime.Now.ToString();
		managerCooldown = StartCoroutine(ManagerCooldown());
	}
	/// <summary>
	/// Shows an assigned manager and rebuilds its timers after time away. It then resumes whichever
	/// phase is left: the cooldown first, otherwise the remaining skill time, otherwise the ready
	/// state with the boost button. It ends by starting any idle miners.
	/// </summary>
	public void ManagerAssign()
	{
		targetManager.SetActive(true);
		managerNull.SetActive(false);
		switch (profile.experience)
		{
			case Experience.Junior:
				ActiveManager(0);
				break;
			case Experience.Senior:
				ActiveManager(1);
				break;
			case Experience.Executive:
				ActiveManager(2);
				break;
			case Experience.Expert:
				ActiveManager(3);
				break;
		}
		skillSprite.sprite = Manager.instance.GetSkillSprite(profile.skill, true, false);
		if (profile.skillTime != string.Empty)
		{
			// Seconds since skillTime, which marks the start of the last skill or cooldown.
			int waitingChargeTime = Utilities.GetOfflineTime(profile.skillTime);
			if (profile.cooldownRemaining > 0)
			{
				// The cooldown is restarted from its full length minus the elapsed time: a
				// cooldown of 600 with 250 seconds away leaves 350.
				profile.cooldownRemaining = profile.cooldown - waitingChargeTime;
				if (profile.cooldownRemaining < 0)
				{
					profile.cooldownRemaining = 0;
				}
			}
			if (profile.maintainRemaining > 0)
			{
				Database.Data data = Database.instance.GetData; // Cek Database
				profile.maintainRemaining = profile.maintainRemaining - Utilities.GetOfflineTime(data.mine[data.targetMine].offline); // Cek Database
				// Example: with cooldown 600 and 100 skill seconds left, 300 seconds away gives
				// maintainRemaining -200, so the cooldown becomes 400 and skillTime moves 200
				// seconds back.
				if (profile.maintainRemaining <= 0 && profile.skill != Skill.InstantBigBonusCash)
				{
					// The skill ran out while away, so its cooldown began when it ended; the stamp is
					// moved there. The instant cash skill started its cooldown with the skill itself.
					profile.cooldownRemaining = Mathf.Clamp(profile.cooldown + profile.maintainRemaining, 0, profile.cooldown);
					profile.skillTime = DateTime.Now.AddSeconds(profile.maintainRemaining).ToString();
				}
				if (profile.maintainRemaining < 0)
				{
					profile.maintainRemaining = 0;
				}
			}
		}
		// A running skill is applied again through ActiveSkill, so the multipliers are set before
		// its coroutine resumes.
		if (profile.cooldownRemaining > 0)
		{
			managerCooldown = StartCoroutine(ManagerCooldown());
		}
		else if (profile.maintainRemaining > 0)
		{
			ActiveSkill();
			if (profile.skill != Skill.SpawnBonusCashEveryFiveSeconds)
			{
				managerBoosting = StartCoroutine(ManagerBoosting());
			}
			else
			{
				spawnBonusCashEvery5Seconds = StartCoroutine(SpawnBonusCashEvery5Seconds());
			}
		}
		if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
		{
			Manager.instance.ActiveManager(1);
		}
		boostButton.SetActive(profile.cooldownRemaining == 0 && profile.maintainRemaining == 0); // boost button hanya akan muncul jika gada cooldown dan gada skil
		StartMining();
	}
	/// <summary>
	/// Shows only the portrait at index (0 Junior to 3 Expert); index must lie within managers.
	/// </summary>
	private void ActiveManager(int index)
	{
		for (int i = 0; i < managers.Length; i++) // Ini untuk nonaktifin semua manager
		{
			managers[i].SetActive(false);
		}
		managers[index].SetActive(true); // Yang Aktif
	}
	/// <summary>
	/// Stops every skill coroutine, settles the profile's timers, strips the boosts and clears the
	/// manager visuals. Since profile ends up null, miners return to rest after their current trip.
	/// </summary>
	public void ManagerUnassign()
	{
		boostAura.SetActive(false); // Off Visual
		if (managerCooldown != null)
		{
			StopCoroutine(managerCooldown); // Kalau cooldown sedang berjalan maka dimatikan!!!
		}
		if (managerBoosting != null)
		{
			StopCoroutine(managerBoosting); // Kalau maintain sedang berjalan maka di matikan!!!
		}
		if (spawnBonusCashEvery5Seconds != null)
		{
			StopCoroutine(spawnBonusCashEvery5Seconds); // Kalau maintain sedang berjalan maka di matikan!!!
		}
		// Only a manager in the ready state passes -1 here, mirroring the +1 it got when it became
		// ready.
		if (profile.cooldownRemaining == 0 && profile.maintainRemaining == 0)
		{
			Manager.instance.ActiveManager(-1);
		}
		// A skill cut short still costs its full cooldown, and the remaining skill time is
		// dropped. Only a running skill had given the neighbours its bonus.
		bool skillRunning = profile.maintainRemaining > 0 && profile.cooldownRemaining == 0;
		if (profile.maintainRemaining > 0 && profile.cooldownRemaining == 0)
		{
			profile.cooldownRemaining = profile.cooldown;
			profile.skillTime = DateTime.Now.ToString();
			profile.maintainRemaining = 0;
		}
		// This shaft's own multipliers are reset whether or not a skill was running.
		mineShaftBoost.Refresh();
		if (profile.skill == Skill.UpgradeCost)
		{
			Controller.instance.CheckUpdateMineShaft();
		}
		if (profile.skill == Skill.MultiplyIncomesCurrentAboveBelowShafts && skillRunning)
		{ // Nonaktif bonus
			if (properties.floor + 1 <= Controller.instance.MineShafts.Count - 1)
			{
				Controller.instance.MineShafts[properties.floor + 1].BonusTotalExtraction(-profile.effective); // Kurangi bonus
			}
			if (properties.floor - 1 >= 0)
			{
				Controller.instance.MineShafts[properties.floor - 1].BonusTotalExtraction(-profile.effective); // Kurangi bonus
			}
		}
		profile = null;
		timerLabel.text = string.Empty;
		managerNull.SetActive(true);
		boostButton.SetActive(false);
		targetManager.SetActive(false);
	}
	#endregion
	/// <summary>
	/// Copies the new level's stats but keeps cash, floor and walkingSpeed. Miners are only ever
	/// added: a lower count is stored, but no miner is spawned or removed.
	/// </summary>
	public void Upgrade(Properties properties)
	{
		this.properties.level = properties.level;
		this.properties.miningSpeed = properties.miningSpeed;
		this.properties.workerCapacity = properties.workerCapacity;
		this.properties.totalExtraction = properties.totalExtraction;
		if (properties.miners > this.properties.miners)
		{
			SetMiners(properties.miners);
		}
		this.properties.miners = properties.miners;
		levelLabel.text = "Level\n" + "<size=2.7>" + properties.level.ToString() + "</size>";
	}
	/// <summary>
	/// Spawns miners from the current count up to miners. Random.Range excludes its upper bound, so
	/// the first miner draws from 3 prefabs, the next from 2 and the last from 1, and RemoveAt
	/// keeps the picks distinct.
	/// </summary>
	private void SetMiners(int miners)
	{
		GameObject miner = null;
		Vector3 position = Vector3.zero;
		for (int i = minerList.Count; i < miners; i++)
		{
			// Miners line up leftwards from the gathering point: i = 0, 1, 2 sit 2, 1 and 0
			// offsets to the right.
			position = gatheringPoint.position + (Vector3.right * (2 - i) * minerOffset);
			int index = UnityEngine.Random.Range(0, 3 - minerList.Count);
			miner = Instantiate(minerPrefab[index], position, Quaternion.identity);
			minerPrefab.RemoveAt(index);
			minerList.Add(miner.GetComponent<Miner>());
			miner.transform.parent = mineShaftGroup;
			// Miner i digs at weed i's x, and sorting order i + 1 draws later miners in front.
			minerList[i].Initialize(this, weeds[i].transform.position.x);
			miner.GetComponentInChildren<MeshRenderer>().sortingOrder = i + 1;
			weeds[i].SetActive(true);
			int weedIndex = properties.floor % Manager.instance.weedSprites.Count;
			weeds[i].transform.GetComponentInChildren<SpriteRenderer>().sprite = Manager.instance.weedSprites[weedIndex].sprite;
			// A new miner starts idle, so it is counted here.
			IdleMiner();
		}
	}
	/// <summary>
	/// Arrows by level: 1 to 9 shows one, 10 to 49 shows two, 50 or more shows three, and 0 or less
	/// shows none.
	/// </summary>
	public void CanUpgrade(bool value, int level)
	{
		levelUpArrows[0].SetActive(level > 0);
		levelUpArrows[1].SetActive(level > 9);
		levelUpArrows[2].SetActive(level >= 50);
	}
	/// <summary>
	/// Adds cash (a negative amount subtracts) and refreshes the label. Positive income while a
	/// manager is assigned restarts any miners that went idle.
	/// </summary>
	public void SetCash(double cash)
	{
		properties.cash += cash;
		cashLabel.text = Utilities.ConvertCash(properties.cash);
		if (cash > 0.0f && profile != null && idleMiner > 0)
		{
			StartMining();
		}
	}
	/// <summary>
	/// Each miner calls this as it comes to rest; once all have, the appoint button is enabled.
	/// </summary>
	public void IdleMiner()
	{
		idleMiner++;
		if (idleMiner == minerList.Count)
		{
			appointButton.Interactable(true);
		}
	}
	/// <summary>
	/// Resets the idle count before restarting, so only miners that go idle again are counted.
	/// Miners already on a trip are left alone.
	/// </summary>
	public void StartMining()
	{
		idleMiner = 0;
		appointButton.Interactable(false);
		for (int i = 0; i < minerList.Count; i++)
		{
			if (minerList[i].IsIdle)
			{
				minerList[i].StartMining();
			}
		}
	}
	/// <summary>
	/// Queues the pour or empty crate clip to play after the current one.
	/// </summary>
	public void CrateAnimation(bool value)
	{
		crateAnimation.PlayQueued(value == true ? "Crate Pour" : "Crate Null");
	}
}
