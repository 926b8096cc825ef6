using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The event mine's ad boost: a video adds boost time, and while it runs delivered cash is
/// multiplied. The time left is saved with the event and handed back through AdsBoostRemaining.
/// </summary>
public class _EventBoost : MonoBehaviour
{
	#region Singleton
	public static _EventBoost instance = null;
	#endregion
	#region Private Variables / Dependency Injection
	private bool boosting = false;
	private int adsBoostRemaining = 0;
	private float totalBoostEffective = 1.0f;
	private WaitForSeconds waitForSeconds;
	[Header("Screen")]
	[SerializeField] private _EventGraphic graphic = null;
	[SerializeField] private GameObject boostBorder = null; // the glow around the screen while boosting
	[SerializeField] private Text boostTotalLabel = null;
	[SerializeField] private Text boostRemaining = null;
	[Header("Boost")]
	[SerializeField] private Text boostTimeBonus = null;
	[SerializeField] private Text boostEffectiveBonus = null;
	[SerializeField] private RectTransform fillBarInner = null;
	[SerializeField] private RectTransform fillBarOuter = null;
	[Header("Configuration")]
	[SerializeField] private int adsBoostBonusTime = 0;
	[SerializeField] private int adsBoostMaxDuration = 0;
	[SerializeField] private float adsBoostEffective = 0.0f;
	#endregion
	#region Properties
	public float BoostEffective
	{
		get { return totalBoostEffective; }
	}
	/// <summary>
	/// Seconds of boost left. The event sets the saved value, less the time it was closed, before
	/// Initialize.
	/// </summary>
	public int AdsBoostRemaining
	{
		get { return adsBoostRemaining; }
		set { adsBoostRemaining = value; }
	}
	#endregion
	#region Initials / Monobehaviour Events
	private void Awake()
	{
		instance = this;
	}
	/// <summary>
	/// Called by the event once the saved time is set, rather than from Start, whose order against
	/// the event's Start is not fixed. A boost still left keeps running.
	/// </summary>
	public void Initialize()
	{
		waitForSeconds = new WaitForSeconds(1.0f);
		boostTotalLabel.text = "x" + adsBoostEffective.ToString();
		AdsBoostPopupDisplay();
		if (adsBoostRemaining > 0 && !boosting)
		{
			StartCoroutine(Boosting());
		}
	}
	#endregion
	#region Boost For Ads Methods
	/// <summary>
	/// The reward callback adds bonus time capped at adsBoostMaxDuration and only starts Boosting
	/// if no boost is already running; otherwise the running loop picks up the extra time.
	/// </summary>
	public void AddAdsBoost()
	{
		if (MyAdvertisement.instance.IsReady())
		{
			MyAdvertisement.instance.ShowReward(() =>
			{
				adsBoostRemaining += adsBoostBonusTime;
				adsBoostRemaining = Mathf.Clamp(adsBoostRemaining, 0, adsBoostMaxDuration);
				AdsBoostRemainingDisplay();
				AdsBoostPopupDisplay();
				if (adsBoostRemaining > 0 && !boosting)
				{
					StartCoroutine(Boosting());
				}
				Tracking.instance.AdsRevenue("BoostIncomeEvent");
			}, 
			() => 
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
	private void AdsBoostPopupDisplay()
	{
		// Shows how much a new video could still add: the space left under the cap, limited to one
		// bonus. For example, max 3600, remaining 3000 and bonus 1800 gives 600.
		int timeBonus = adsBoostMaxDuration - adsBoostRemaining;
		timeBonus = Mathf.Clamp(timeBonus, 0, adsBoostBonusTime);
		boostTimeBonus.text = "for an additional " + Utilities.ConvertTime(timeBonus);
		boostEffectiveBonus.text = "x" + adsBoostEffective.ToString() + " income";
		// The inner bar previews the fill after one more video, as a fraction of the max duration.
		// The clamp keeps it at least one bonus long.
		float innerFill = adsBoostRemaining + adsBoostBonusTime;
		innerFill = Mathf.Clamp(innerFill, adsBoostBonusTime, adsBoostMaxDuration) / adsBoostMaxDuration;
		Vector2 inner = fillBarInner.sizeDelta;
		// 380 is the bar's full width; 25 keeps a visible stub even when the value is zero.
		inner.x = Mathf.Clamp(380.0f * innerFill, 25.0f, 380.0f); // the popup's bar
		fillBarInner.sizeDelta = inner;
		float outerFill = (float)adsBoostRemaining / adsBoostMaxDuration;
		Vector2 outer = fillBarOuter.sizeDelta;
		outer.x = Mathf.Clamp(380.0f * outerFill, 25.0f, 380.0f); // the main screen's bar
		fillBarOuter.sizeDelta = outer;
	}
	private void AdsBoostRemainingDisplay()
	{
		boostRemaining.text = Utilities.ConvertTime(adsBoostRemaining);
	}
	private IEnumerator Boosting()
	{
		EnableBoost(true);
		while (adsBoostRemaining > 0)
		{
			AdsBoostPopupDisplay();
			AdsBoostRemainingDisplay();
			// Decrements before the wait, so the label shows the value before the tick; at 0 it
			// switches to "BOOST".
			adsBoostRemaining--;
			yield return waitForSeconds;
			if (adsBoostRemaining == 0)
			{
				boostRemaining.text = "BOOST";
			}
		}
		EnableBoost(false);
	}
	private void EnableBoost(bool value)
	{
		boosting = value;
		boostBorder.SetActive(value);
		// The income multiplier is only adsBoostEffective while boosting; otherwise it falls back
		// to the neutral 1.
		totalBoostEffective = value == true ? adsBoostEffective : 1.0f;
	}
	#endregion
	#region Popup Methods
	public void OpenBoostPopup()
	{
		graphic.ShowPopup(true, _EventGraphic.Dialog.Boost);
	}
	public void CloseBoostPopup()
	{
		graphic.ShowPopup(false, _EventGraphic.Dialog.Boost);
	}
	#endregion
}
