using System;
using UnityEngine;

/// <summary>
/// A button that can be used once per cooldown. A click invokes it when not cooling down; the
/// cooldown starts from the time stamp set when the invocation succeeds, and the label shows the
/// time left.
/// </summary>
public class CooldownWidget : MonoBehaviour
{
	public float cooldownSeconds = 60f;
	public UILabel cooldownLabel;

	protected DateTime m_cooldownTimeStamp = DateTime.MinValue;

	private UIButton m_button;
	private bool m_waitingForResult = false;

	public virtual void Awake()
	{
		m_button = GetComponent<UIButton>();
		UpdateCooldown();
	}

	public void SetCooldownTimeStamp(DateTime timeStamp)
	{
		m_cooldownTimeStamp = timeStamp;
	}

	void Update()
	{
		UpdateCooldown();
	}

	void OnClick()
	{
		if (!m_waitingForResult && RemainingTime() <= TimeSpan.Zero)
		{
			OnInvoke();
		}
	}

	/// <summary>
	/// The button stays off until OnInvokeSuccessful reports the result.
	/// </summary>
	protected virtual void OnInvoke()
	{
		m_waitingForResult = true;
		UpdateCooldown();
	}

	protected void OnInvokeSuccessful()
	{
		m_waitingForResult = false;
		m_cooldownTimeStamp = DateTime.Now;
		UpdateCooldown();
	}

	private TimeSpan RemainingTime()
	{
		if (m_cooldownTimeStamp == DateTime.MinValue)
		{
			return TimeSpan.Zero;
		}
		return m_cooldownTimeStamp.AddSeconds(cooldownSeconds) - DateTime.Now;
	}

	private void UpdateCooldown()
	{
		TimeSpan remaining = RemainingTime();
		bool coolingDown = remaining > TimeSpan.Zero;
		if (m_button != null)
		{
			m_button.isEnabled = !coolingDown && !m_waitingForResult;
		}
		if (cooldownLabel != null)
		{
			cooldownLabel.text = coolingDown ? string.Format("{0:D2}:{1:D2}", (int)remaining.TotalMinutes, remaining.Seconds) : string.Empty;
		}
	}
}
