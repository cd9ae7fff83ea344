/*
 * Runs the results screen after a round. Intro resets the widgets and waits for the Comparer to
 * compare the client's weapon with the player's. It then fills the slider to the blade quality,
 * counts up a coin reward and picks Win or Lose. Both choose the ribbon that Animate drops in.
 * From there, Watch can multiply the reward through a rewarded ad, Next pays out and moves on, and
 * Retry or Outro clear the Comparer and hide the screen.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class WinScreen : MonoBehaviour
{
	/// <summary>
	/// The slider value as a whole percent, e.g. 0.734 gives 73.
	/// </summary>
	private int score
	{
		get
		{
			return Mathf.RoundToInt(100f * this.progress.value);
		}
	}

	private void Awake()
	{
		this._game = UnityEngine.Object.FindObjectOfType<Game>();
		this._comparer = UnityEngine.Object.FindObjectOfType<Comparer>();
		// The win ribbon's editor position is the resting spot, and half a screen above it is the
		// hidden spot; the lose ribbon uses both as well.
		this.ribbonDown = this.winRibbon.rectTransform.localPosition;
		this.ribbonUp = this.ribbonDown + Vector3.up * Screen.height / 2f;
	}

	public void Intro()
	{
		base.gameObject.SetActive(true);
		this.ResetState();
		this.money.text = L10n.T("$") + "0";
		Weapon source = Game.active.hud.playScreen.client.weapon;
		Weapon weapon = Game.active.weapon;
		float quality = weapon.blade.quality;
		this._comparer.Compare(source, weapon).OnComplete(delegate()
		{
			this.rewardPanel.SetActive(true);
			this.progress.DOValue(quality, 1f, false).OnUpdate(delegate()
			{
				this.accuracy.text = string.Format("+{0}%", Mathf.RoundToInt(100f * this.progress.value));
			});
			// Quality above 0.5 earns 400 coins per unit of excess, so 0.8 gives 120. A quality of
			// 0.501 rounds to 0 and goes straight to Lose.
			this._rewardCount = ((quality > 0.5f) ? Mathf.RoundToInt((quality - 0.5f) * 400f) : 0);
			if (this._rewardCount > 0)
			{
				this.AnimateReward(0, this._rewardCount).OnComplete(delegate()
				{
					if (quality > 0.5f)
					{
						this.Win();
					}
					else
					{
						this.Lose();
					}
					this.Animate();
				});
				return;
			}
			this.Lose();
			this.Animate();
		});
	}

	/// <summary>
	/// This relies on ribbon having been set by Win or Lose.
	/// </summary>
	public void Outro()
	{
		this.rewardPanel.SetActive(false);
		this.ribbon.rectTransform.DOLocalMove(this.ribbonUp, 1f, false);
		this._comparer.Clear(false).OnComplete(delegate()
		{
			base.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Every button starts locked, so nothing can be pressed before Win or Lose.
	/// </summary>
	private void ResetState()
	{
		this.progress.value = 0f;
		this.portrait.sprite = Game.active.client.normal;
		this.winRibbon.gameObject.SetActive(false);
		this.loseRibbon.gameObject.SetActive(false);
		this.buttons.SetActive(true);
		this.nextButton.interactable = false;
		this.retryButton.interactable = false;
		DOTween.Kill(this.bonusButton.transform, false);
		this.bonusButton.gameObject.SetActive(true);
		this.bonusButton.interactable = false;
		this.money.rectTransform.localScale = Vector3.one;
		this.money.gameObject.SetActive(true);
		this.accuracy.gameObject.SetActive(true);
		this.rewardPanel.SetActive(false);
	}

	/// <summary>
	/// Counts the money text up over 1 s, vibrating on each step.
	/// </summary>
	private Tweener AnimateReward(int from, int to)
	{
		if (Game.active.weapon.blade.quality > 0.5f)
		{
			Effect.active.Reward();
		}
		int counter = from;
		return DOTween.To(() => counter, delegate(int value)
		{
			Effect.active.Vibrating();
			counter = value;
			this.money.text = L10n.T("$") + value.ToString();
		}, to, 1f);
	}

	private void Win()
	{
		Effect.active.Victory();
		this.portrait.sprite = Game.active.client.happy;
		this.ribbon = this.winRibbon;
		this.retryButton.interactable = true;
		this.nextButton.interactable = true;
		this.nextButton.transform.localScale = Vector3.one;
		this.nextButton.transform.DOPunchScale(0.2f * Vector3.one, 0.5f, 4, 1f);
		// The bonus button is usable only when a rewarded ad is ready, and then pulses until Watch
		// or ResetState kills the pulse.
		this.bonusButton.interactable = Game.active.ads.IsRewardedReady;
		DOTween.Kill(this.bonusButton.transform, false);
		this.bonusButton.transform.localScale = Vector3.one;
		if (this.bonusButton.interactable)
		{
			this.bonusButton.transform.DOPunchScale(0.2f * Vector3.one, 1f, 2, 1f).SetLoops(-1);
		}
		this.confetti.Play();
	}

	/// <summary>
	/// Analytics separate a broken weapon from a low score. The next button stays locked, which
	/// leaves only retry.
	/// </summary>
	private void Lose()
	{
		Analytics.Failed(this.score);
		if (Game.active.weapon.broken)
		{
			Analytics.Event("Win:Break", this.score);
		}
		else
		{
			Analytics.Event("Win:LowScore", this.score);
		}
		Effect.active.Fail();
		this.portrait.sprite = Game.active.client.sad;
		this.ribbon = this.loseRibbon;
		this.retryButton.interactable = true;
		this.retryButton.transform.localScale = Vector3.one;
		this.retryButton.transform.DOPunchScale(0.2f * Vector3.one, 0.5f, 4, 1f);
	}

	private void Animate()
	{
		float duration = 0.2f;
		// The client bounces 30 units in 0.4 s, and the ribbon drops in over 0.6 s.
		DOTween.Sequence().Join(this.client.DOBlendableLocalMoveBy(Vector3.up * 30f, duration, false).SetLoops(2, LoopType.Yoyo));
		this.ribbon.gameObject.SetActive(true);
		this.ribbon.rectTransform.localPosition = this.ribbonUp;
		this.ribbon.rectTransform.DOLocalMove(this.ribbonDown, duration * 3f, false).SetEase(Ease.OutQuart);
	}

	/// <summary>
	/// The first callback only marks the reward as earned. The closing callback then either pays
	/// the bonus or unlocks retry and next again.
	/// </summary>
	public void Watch()
	{
		this.retryButton.interactable = false;
		this.nextButton.interactable = false;
		this.bonusButton.interactable = false;
		DOTween.Kill(this.bonusButton.transform, false);
		this.bonusButton.transform.localScale = Vector3.one;
		bool watched = false;
		Game.active.ads.Rewarded(delegate()
		{
			watched = true;
		}, delegate()
		{
			if (watched)
			{
				this.Bonus();
				return;
			}
			this.retryButton.interactable = true;
			this.nextButton.interactable = true;
		}, "Win");
	}

	/// <summary>
	/// Counts the reward up to six times itself before storing it and unlocking the buttons, e.g.
	/// 120 becomes 720.
	/// </summary>
	private void Bonus()
	{
		Effect.active.Click();
		int factor = 6;
		DOTween.Sequence().Append(this.money.rectTransform.DOScale(1.4f, 0.3f)).Append(this.AnimateReward(this._rewardCount, factor * this._rewardCount)).AppendCallback(delegate()
		{
			this._rewardCount *= factor;
			this.retryButton.interactable = true;
			this.nextButton.interactable = true;
		}).Append(this.money.rectTransform.DOScale(1f, 0.3f));
	}

	/// <summary>
	/// After the coins and accuracy fly to the HUD, a gift stage starts if the gift count reached
	/// the maximum, and otherwise the next stage starts.
	/// </summary>
	private void NextFinish()
	{
		Sequence sequence = this._game.hud.overlayScreen.AddCoins(this.money.transform.position, this._rewardCount, false, 1f);
		sequence.AppendCallback(() => this.accuracy.gameObject.SetActive(false));
		sequence.Append(this._game.hud.mainScreen.AddAccuracy(this.accuracy.transform.position, this.progress.value));
		sequence.OnComplete(delegate()
		{
			if (Data.gift >= this._game.hud.mainScreen.giftMax)
			{
				this._game.player.GiftStage();
				return;
			}
			this._game.player.SetStage();
		});
	}

	public void Next()
	{
		Effect.active.Click();
		Analytics.Completed(this.score);
		this.buttons.SetActive(false);
		this.bonusButton.gameObject.SetActive(false);
		this.money.gameObject.SetActive(false);
		// If an interstitial is ready, it plays first and NextFinish runs as its callback.
		if (this._game.ads.IsInterstitialReady)
		{
			this._game.ads.Interstitial(this.NextFinish);
			return;
		}
		this.NextFinish();
	}

	public void Retry()
	{
		Effect.active.Click();
		if (this.progress.value > 0.5f)
		{
			Analytics.Event("Win:WinRetry", this.score);
		}
		else
		{
			Analytics.Event("Win:LoseRetry", this.score);
		}
		this.buttons.SetActive(false);
		this.rewardPanel.SetActive(false);
		this.ribbon.rectTransform.DOLocalMove(this.ribbonUp, 1f, false);
		// The HUD's Retry runs only after the Comparer finishes clearing.
		this._comparer.Clear(true).OnComplete(delegate()
		{
			base.gameObject.SetActive(false);
			this._game.hud.Retry();
		});
	}

	public GameObject rewardPanel;

	public TextMeshProUGUI money;

	public TextMeshProUGUI accuracy;

	public GameObject buttons;

	public Slider progress;

	public RectTransform client;

	public Image portrait;

	public Image ribbon;

	public Image winRibbon;

	public Image loseRibbon;

	public ParticleSystem confetti;

	public Button retryButton;

	public Button nextButton;

	public Button bonusButton;

	private Game _game;

	private Comparer _comparer;

	/// <summary>
	/// Paid out in NextFinish; set in Intro and multiplied in Bonus.
	/// </summary>
	private int _rewardCount;

	private Vector3 ribbonUp;

	private Vector3 ribbonDown;
}
