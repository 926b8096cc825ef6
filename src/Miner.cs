using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One miner in a shaft: walks down to its dig point, digs, carries the load back to the gathering
/// point and pays it into the shaft, then loops while a manager is assigned.
/// </summary>
public class Miner : MonoBehaviour
{
	[SerializeField] private float timeDump = 0.0f;
	private Animator animator = null;
	private MineShaft mineShaft = null;
	private Vector3 gatheringPoint = Vector3.zero; // Ruangan tambang tempat menumpuk hasil.
	private Vector3 exploitedPoint = Vector3.zero; // Ruangan bawah untuk menambang.
	private Vector3 restingPosition = Vector3.zero; // Tempat pegawai menunggu. Saat belum terpasang manager.
	private Transform myselfTransform = null; // Transform penyimpan posisi si pegawai.
	private Transform animatorTransform = null;
	private bool isIdle = true; // Pegawai nganggur atau tidak, kalau ya pasti ga nambang.
	private int skinID = 0;
	private float miningTime = 0.0f; // Kecepatan pegawai mengambil dan membawa hasil penambangan ke tempat menunggu.
	private float walkingSpeed = 0.0f; // Kecepatan pegawai berjalan ke dalam untuk menambang.
	private float skinEffective = 0.0f;
	private void Awake()
	{
		myselfTransform = transform;
		// The spawn position is kept as the resting spot that miners return to when no manager is
		// assigned.
		restingPosition = myselfTransform.position;
		animator = transform.GetComponentInChildren<Animator>();
		animatorTransform = animator.transform;
	}
	public void Initialize(MineShaft mineShaft, float xTarget)
	{
		this.mineShaft = mineShaft;
		gatheringPoint = mineShaft.GatheringPoint;
		// Only x comes from the caller (the weed position for this miner), so each miner digs at
		// its own spot on the shaft's dig row.
		exploitedPoint = new Vector3(xTarget, mineShaft.ExploitedPoint.y, 0.0f);
		// Subscribes to skin changes so skinEffective stays current; nothing shown unsubscribes.
		Collectible.instance.changeMinerSkin += ChangeSkin;
		ChangeSkin(Collectible.instance.Property.minerSkin);
	}
	private void ChangeSkin(int skinID)
	{
		this.skinID = skinID;
		skinEffective = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Miner);
	}
	public void StartMining()
	{
		isIdle = false;
		StartCoroutine(Mining());
	}
	private void Animate(string clip, float speed)
	{
		switch (clip)
		{
			case "Walk":
				walkingSpeed = mineShaft.Property.walkingSpeed * speed;
				break;
			case "Collect":
				walkingSpeed = mineShaft.Property.walkingSpeed * speed;
				break;
			case "Digging":
				float addTime = UnityEngine.Random.Range(0, 0.5f); // Untuk yang ini random waktu aja
				// Dig time is capacity divided by boosted speed, plus up to 0.5 s of jitter; for
				// example capacity 10, speed 2, boost 1 gives 5 to 5.5 s.
				miningTime = (float)(mineShaft.Property.workerCapacity / (mineShaft.Property.miningSpeed * speed)) + addTime;
				break;
			case "Run":
				walkingSpeed = mineShaft.Property.walkingSpeed * speed;
				break;
			case "RunBack":
				walkingSpeed = mineShaft.Property.walkingSpeed * speed;
				break;
		}
		// Animator speed follows the boost too, so the clip keeps pace with the faster movement.
		animator.speed = speed;
		animator.Play(clip);
	}
	/// <summary>
	/// One trip. It restarts itself as a new coroutine instead of looping, so there is only ever
	/// one trip running per miner for as long as StartMining is only called on idle miners.
	/// </summary>
	private IEnumerator Mining()
	{
		// Boosts.walkingSpeed is 1 when there is no boost, so any other value picks the run clip.
		if (mineShaft.Boosts.walkingSpeed == 1) // Kebutuhan animasi "Walk" dan "Run", kalau value 1 set normal walking.
		{
			Animate("Walk", mineShaft.Boosts.walkingSpeed);
		}
		else // Kalau value lebih besar dari 1 set running walking.
		{
			Animate("Run", mineShaft.Boosts.walkingSpeed);
		}
		// Exact Vector3 equality works here because MoveTowards lands exactly on the target once
		// the remaining distance is within the step.
		while (myselfTransform.position != exploitedPoint) // Pegawai ke ruangan exploitedPoint atau bawah buat nambang.
		{
			myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, exploitedPoint, Time.deltaTime * walkingSpeed);
			yield return null;
		}
		Animate("Digging", mineShaft.Boosts.miningSpeed); // Pegawai nambang. Sesudah sampai ruangan exploitedPoint.
		yield return new WaitForSeconds(miningTime);
		// Flips the model to face back toward the gathering point; the flip at the dump keeps the
		// facing balanced.
		animatorTransform.eulerAngles += Vector3.up * 180.0f; // Pegawai diputar, lalu lari ke ruangan gatheringPoint.
		if (mineShaft.Boosts.walkingSpeed == 1) // animasi buat jalan pulang atau lari pulang
		{
			Animate("Collect", mineShaft.Boosts.walkingSpeed);
		}
		else
		{
			Animate("RunBack", mineShaft.Boosts.walkingSpeed);
		}
		while (myselfTransform.position != gatheringPoint) // Pegawai ke ruangan gatheringPoint atau atas
		{
			myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, gatheringPoint, Time.deltaTime * walkingSpeed);
			yield return null;
		}
		float addTimeDump = UnityEngine.Random.Range(0, 0.5f);
		Animate("Dump", timeDump + addTimeDump); // Ini animasi buang si hasil.
		// A fixed wait after the dump, so miners arriving together do not overlap on the way back.
		yield return new WaitForSeconds(1.5f); // Biar ga tabrakan pas balik.
		animatorTransform.eulerAngles += Vector3.up * 180.0f; // Pegawai diputar balik ke posisi sebenarnya
		// Income is capacity times skin multiplier times shaft bonus; bonusTotalExtraction must
		// never be 0 or the payout is lost.
		mineShaft.SetCash(mineShaft.Property.workerCapacity * skinEffective * mineShaft.Boosts.bonusTotalExtraction); // Untuk cash, ikut bonus Total Extraction
		if (mineShaft.Profiles == null) // Jika tidak ada manager
		{
			if (mineShaft.Boosts.walkingSpeed == 1) // animasi buat jalan atau lari kembali ke posisi awal
			{
				Animate("Walk", mineShaft.Boosts.walkingSpeed);
			}
			else
			{
				Animate("Run", mineShaft.Boosts.walkingSpeed);
			}
			while (myselfTransform.position != restingPosition) // Balik ke posisi awal, tempat nunggu kalo ga ada manager.
			{
				myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, restingPosition, Time.deltaTime * walkingSpeed);
				yield return null;
			}
			// Checked again because a manager may have been assigned during the walk back; without
			// this check the miner would sit idle beside a working manager.
			if (mineShaft.Profiles == null) // Ini untuk cek kalau manager dilepas saat jalan.
			{
				isIdle = true; // Ini supaya variable si minernya diset idle
				// Counts toward the shaft's idle total, which enables the appoint button once
				// every miner is idle.
				mineShaft.IdleMiner();
				Animate("Idle", 1.0f);
			}
			else // Ini kalau ternyata manager ada lagi.
			{
				StartCoroutine(Mining()); // Mulai lagi loopnya.
			}
		}
		else // Jika ada manager, langsung mulai lagi.
		{
			StartCoroutine(Mining());
		}
	}
	public bool IsIdle
	{
		get { return isIdle; }
	}
}
