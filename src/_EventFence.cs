/*
 * Runs a purchasable fence through three stages: locked with a price and duration, a one-second
 * countdown after purchase, then an unlock button that reports to _Events. Property must be set
 * before Initialize, which caches the fill bar size and picks the stage from the process and
 * locked flags. The Process coroutine, ad rewards and Return all lower the same remaining field,
 * and whichever brings it to zero leads to Unlock.
 */
using UnityEngine;

public class _EventFence : MonoBehaviour
{
	[System.Serializable]
	public struct Properties
	{
		public bool unlock;

		public bool locked;

		public bool process;

		public int reduced;

		public int duration;

		public int remaining;

		public double cashPrice;
	}

	/// <summary>
	/// Full fill bar size read in Initialize; the width is the bar at 100 percent and the height is
	/// the smallest width Display allows.
	/// </summary>
	private float fillBarWidth;

	private float fillBarHeight;

	private Properties properties;

	private WaitForSeconds waitForSeconds;

	[SerializeField]
	private GameObject content;

	[SerializeField]
	private GameObject description;

	[SerializeField]
	private GameObject unlockLayout;

	[SerializeField]
	private GameObject processLayout;

	[SerializeField]
	private GUIButton unlockButton;

	[SerializeField]
	private TMPro.TextMeshPro durationLabel;

	[SerializeField]
	private TMPro.TextMeshPro cashPriceLabel;

	[SerializeField]
	private TMPro.TextMeshPro processTimeLabel;

	[SerializeField]
	private TMPro.TextMeshPro reducedTimeLabel;

	[SerializeField]
	private SpriteRenderer processFillBar;

	public Properties Property
	{
		get
		{
			return this.properties;
		}
		set
		{
			this.properties = value;
		}
	}

	public void CanUnlock(bool value)
	{
		this.unlockButton.Interactable(value);
	}

	/// <summary>
	/// process is checked first, so a fence with both flags set resumes its countdown instead of
	/// showing the price again.
	/// </summary>
	public void Initialize()
	{
		this.content.SetActive(value: true);
		this.fillBarWidth = this.processFillBar.size.x;
		this.fillBarHeight = this.processFillBar.size.y;
		this.waitForSeconds = new WaitForSeconds(1f);
		if (this.properties.process)
		{
			this.unlockButton.gameObject.SetActive(value: false);
			this.processLayout.SetActive(value: true);
			StartCoroutine(Process());
		}
		else if (this.properties.locked)
		{
			this.durationLabel.text = Utilities.ConvertTime(this.properties.duration);
			this.cashPriceLabel.text = Utilities.ConvertCash(this.properties.cashPrice);
			this.unlockLayout.SetActive(value: true);
		}
	}

	/// <summary>
	/// Takes reduced seconds off, floored at zero: remaining 100 with reduced 300 gives 0. At zero
	/// the countdown coroutine is stopped before Unlock, since its loop would otherwise exit and
	/// call Unlock a second time.
	/// </summary>
	private void ReduceTimeProcess()
	{
		this.properties.remaining = ((this.properties.remaining < this.properties.reduced) ? 0 : (this.properties.remaining - this.properties.reduced));
		if (this.properties.remaining == 0)
		{
			StopAllCoroutines();
			Unlock();
		}
		else
		{
			Display();
		}
	}

	/// <summary>
	/// During a countdown nothing happens until remaining is zero; a locked fence is charged
	/// cashPrice through a negative SetCash and starts its countdown.
	/// </summary>
	public void UnlockFence()
	{
		if (this.properties.process)
		{
			if (this.properties.remaining == 0)
			{
				this.properties.unlock = true;
				_Events.instance.UnlockFence();
				Sound.instance.Play("Explosion");
			}
		}
		else if (this.properties.locked)
		{
			this.unlockLayout.SetActive(value: false);
			this.unlockButton.gameObject.SetActive(value: false);
			_Events.instance.SetCash(-this.properties.cashPrice);
			this.properties.process = true;
			this.processLayout.SetActive(value: true);
			StartCoroutine(Process());
		}
	}

	public void WatchAdsToReduceProcessTime()
	{
		if (MyAdvertisement.instance.IsReady())
		{
			MyAdvertisement.instance.ShowReward(delegate
			{
				ReduceTimeProcess();
				Tracking.instance.AdsRevenue("Barrier");
			}, delegate
			{
				Notify.instance.ShowNotification("No video rewarded.");
				Sound.instance.Play("Notification");
			});
		}
		else
		{
			Notify.instance.ShowNotification("No video rewarded.");
			Sound.instance.Play("Notification");
		}
	}

	private void Unlock()
	{
		this.properties.remaining = 0;
		this.unlockButton.gameObject.SetActive(value: true);
		this.processLayout.SetActive(value: false);
		this.description.SetActive(value: true);
		CanUnlock(value: true);
	}

	/// <summary>
	/// Width follows the time left: bar width 4, duration 120 and remaining 30 give 0.25 × 4 = 1.
	/// The clamp holds it at least at the bar height, so with height 0.5 and remaining 5 it stays
	/// 0.5, not 0.17.
	/// </summary>
	private void Display()
	{
		float percent = 0f;
		Vector2 size = Vector2.zero;
		this.processTimeLabel.text = Utilities.ConvertTime(this.properties.remaining);
		size = this.processFillBar.size;
		percent = (float)this.properties.remaining / this.properties.duration;
		size.x = percent * this.fillBarWidth;
		size.x = Mathf.Clamp(size.x, this.fillBarHeight, this.fillBarWidth);
		this.processFillBar.size = size;
	}

	/// <summary>
	/// Shows the time before each one-second wait and rechecks remaining after it, because
	/// ReduceTimeProcess or Return may have lowered it meanwhile.
	/// </summary>
	private System.Collections.IEnumerator Process()
	{
		this.reducedTimeLabel.text = "-" + Utilities.ConvertTime(this.properties.reduced);
		while (this.properties.remaining > 0)
		{
			Display();
			yield return this.waitForSeconds;
			if (this.properties.remaining > 0)
			{
				this.properties.remaining--;
			}
		}
		Unlock();
	}

	/// <summary>
	/// Removes seconds only while a countdown has time left, floored at zero; the coroutine sees
	/// the new value after its current wait and calls Unlock if it is zero.
	/// </summary>
	public void Return(int seconds)
	{
		if (this.properties.process && this.properties.remaining > 0)
		{
			this.properties.remaining = ((this.properties.remaining - seconds >= 0) ? (this.properties.remaining - seconds) : 0);
		}
	}
}
