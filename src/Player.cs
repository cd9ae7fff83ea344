/*
 * Turns mouse input into the weapon-crafting steps: Update dispatches on stage to grinding,
 * sharpening, cutting or bonus-chest handling. Grinding and sharpening project the cursor onto the
 * z = 0 plane, add the frame's delta to a target clamped to a box from screen margins, and smooth
 * the weapon or sharpener toward it while reporting progress to the play screen. Stage changes
 * disable this component, run DOTween sequences, and re-enable it in completion callbacks, so
 * input is ignored while animations play. The chain runs each grinder in order, then sharpening,
 * then either the bonus chest or the upgrade and cut path, and the cut ends in WinStage.
 */
using System;
using DG.Tweening;
using UnityEngine;

#pragma warning disable 108

public class Player : MonoBehaviour
{
    public PlayerStage stage;

    public Transform tools;
    public Grinder sharpener;

    public LineRenderer swipe;
    public TrailRenderer trail;

    public Transform cutWeapon;

    /// <summary>
    /// World position the dragged weapon or sharpener is eased toward. It is also reused as the
    /// weapon's resting spot between grinder stages.
    /// </summary>
    public Vector3 target;
    private Vector3 _velocity;
    private Vector3 _lastPoint;

    /// <summary>
    /// Corners of the inner 80% of the screen on the z = 0 plane, computed once in Start.
    /// </summary>
    private Vector3 _targetMin;
    private Vector3 _targetMax;

    private Vector3 _mouseDown;

    /// <summary>
    /// Read through Game.active on every access, so each one follows whatever weapon is current.
    /// </summary>
    Hud hud { get { return Game.active.hud; } }

    Weapon weapon { get { return Game.active.weapon; } }

    Grinder grinder { get { return weapon.blade.grinder; } }


    void Start()
    {
        swipe.enabled = false;

        _targetMin = GetPoint(new Vector3(.1f * Screen.width, .1f * Screen.height));
        _targetMax = GetPoint(new Vector3(.9f * Screen.width, .9f * Screen.height));
    }

    void OnEnable()
    {
        // Resetting here keeps the first delta after re-enabling from jumping by the cursor's
        // travel while disabled.
        _lastPoint = GetPoint(Input.mousePosition);
    }

    void Update()
    {
        switch (stage)
        {
            case PlayerStage.Grind:
                Grinding();
                break;
            case PlayerStage.Cut:
                Cutting();
                break;
            case PlayerStage.Sharpen:
                Sharpening();
                break;
            case PlayerStage.BonusChest:
                BonusChestOpen();
                break;
        }
    }

    private Vector3 GetPoint(Vector3 screenPoint)
    {
        // An off-screen cursor returns the last point, so that frame's delta is zero.
        if (screenPoint.x < 0 || screenPoint.x > Screen.width || screenPoint.y < 0 || screenPoint.y > Screen.height)
        {
            return _lastPoint;
        }

        var ray = Camera.main.ScreenPointToRay(screenPoint);
        // Intersects the ray with z = 0 using t = -origin.z / direction.z. For example, origin z
        // -10 and direction z 1 give t = 10.
        return ray.origin - ray.origin.z / ray.direction.z * ray.direction;
    }

    void Grinding()
    {
        if (Input.GetMouseButtonDown(0))
        {
            hud.playScreen.HideLine();
            _lastPoint = GetPoint(Input.mousePosition);
            _velocity = Vector3.zero;
            // Dragging starts from the weapon's current position, so the weapon moves by the
            // cursor's motion instead of snapping under it.
            target = weapon.transform.position;
        }

        if (Input.GetMouseButton(0))
        {
            var point = GetPoint(Input.mousePosition);
            var delta = point - _lastPoint;
            _lastPoint = point;

            target += delta;
            // The upper x bound is widened by the blade's size.y plus its local y offset.
            target.x = Mathf.Clamp(target.x, _targetMin.x, _targetMax.x + weapon.blade.size.y + weapon.blade.transform.localPosition.y);
            // The y bound depends on which way the weapon's right axis points, which the 180° flip
            // in UpdateStage can reverse. The blade's local x offset is subtracted or added to
            // match, minus 0.6.
            if (weapon.transform.right.y > 0)
            {
                target.y = Mathf.Clamp(target.y, _targetMin.y, _targetMax.y - weapon.blade.transform.localPosition.x - 0.6f);
            }
            else
            {
                target.y = Mathf.Clamp(target.y, _targetMin.y, _targetMax.y + weapon.blade.transform.localPosition.x - 0.6f);
            }

            // A 0.01 s smooth time makes the weapon follow almost at once, while _velocity carries
            // over between frames.
            weapon.transform.position = Vector3.SmoothDamp(weapon.transform.position, target, ref _velocity, .01f);
            grinder.Grind(weapon.blade);

            hud.playScreen.UpdateStage(weapon.blade.stageIndex, weapon.blade.stageProgress);
        }

        // The next grinder starts only on release, and only if the current stage is done.
        if (Input.GetMouseButtonUp(0) && weapon.blade.IsStageDone())
        {
            UpdateStage(weapon.blade.stageIndex + 1);
        }
    }

    private void Sharpening()
    {
        if (Input.GetMouseButtonDown(0))
        {
            hud.playScreen.HideInfinity();
            _lastPoint = GetPoint(Input.mousePosition);
            _velocity = Vector3.zero;
            target = sharpener.transform.position;
        }

        if (Input.GetMouseButton(0))
        {
            var point = GetPoint(Input.mousePosition);
            var delta = point - _lastPoint;
            _lastPoint = point;

            target += delta;
            // Each bound is widened by half the sharpener's size on that axis.
            target.x = Mathf.Clamp(target.x, _targetMin.x - sharpener.size.x / 2, _targetMax.x + sharpener.size.x / 2);
            target.y = Mathf.Clamp(target.y, _targetMin.y - sharpener.size.y / 2, _targetMax.y + sharpener.size.y / 2);

            sharpener.transform.position = Vector3.SmoothDamp(sharpener.transform.position, target, ref _velocity, .01f);
            sharpener.Sharpen(weapon.blade, _velocity);

            // The sharpening bar is the last slider, index grinders.Count, since PrepareStages
            // made grinders.Count + 1 bars.
            hud.playScreen.UpdateStage(weapon.blade.grinders.Count, weapon.blade.stageProgress);
        }

        if (Input.GetMouseButtonUp(0) && weapon.blade.IsStageDone())
        {
            if (weapon.bonus)
            {
                BonusChestStage();
            }
            else
            {
                UpgradeStage();
            }
        }
    }

    void Cutting()
    {
        if (Input.GetMouseButtonDown(0))
        {
            hud.cutScreen.CutPrepare();

            CutPrepare();

            swipe.enabled = true;
            _mouseDown = Input.mousePosition;
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            swipe.SetPosition(0, ray.origin + ray.direction);
        }

        if (Input.GetMouseButton(0))
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            swipe.SetPosition(1, ray.origin + ray.direction);
        }

        if (Input.GetMouseButtonUp(0) && swipe.enabled)
        {
            var start = _mouseDown;
            var end = Input.mousePosition;

            swipe.enabled = false;

            // The swipe must be longer than 10% of screen height in pixels. For example, a
            // 1920-pixel-tall screen needs more than 192 pixels.
            float minDistance = .1f * Screen.height;
            if (Vector3.Distance(start, end) > minDistance)
            {
                // Disabled so no further input is read during the cut animation. Re-enabling is
                // left to later stage calls.
                enabled = false;

                hud.cutScreen.Cutted();

                AttachTrail();
                var position = weapon.transform.position;
                var rotation = weapon.transform.rotation;

                // After the weapon's cut sequence, the trail returns to this object and the weapon
                // tweens back to its pre-cut position and rotation over 2 s. WinStage is appended
                // at the end.
                var sequence = weapon.Cut(Camera.main.ScreenPointToRay(start), Camera.main.ScreenPointToRay(end));
                sequence.AppendCallback(() =>
                {
                    trail.transform.parent = transform;
                });
                sequence.Join(weapon.transform.DOMove(position, 2f));
                sequence.Join(weapon.transform.DORotateQuaternion(rotation, 2f));
                sequence.AppendCallback(WinStage);
            }
            else
            {
                // A short swipe counts as cancelled, and the weapon returns to rest and resumes
                // its idle sway.
                CutCancel();
                hud.cutScreen.CutCancel();
            }
        }
    }

    private void AttachTrail()
    {
        // The trail is off while it is moved, so no streak is drawn from its old spot.
        trail.enabled = false;
        trail.transform.parent = weapon.transform;
        trail.transform.up = weapon.transform.right;
        trail.transform.localPosition = new Vector3(0, weapon.blade.centerY);
        trail.enabled = true;
    }

    private void UpdateStage(int index)
    {
        // Input stays off until the tools slide finishes and its OnComplete re-enables it.
        this.enabled = false;
        _velocity = Vector3.zero;

        // A nonzero index means a grinder was just finished. Its bar is marked full using the
        // blade's stageIndex as read before GrindStage(index) runs.
        if (index > 0)
        {
            hud.playScreen.UpdateStage(weapon.blade.stageIndex, 1f);
        }

        if (index < weapon.blade.grinders.Count)
        {
            if (weapon.blade.GrindStage(index))
            {
                weapon.transform.DORotate(Vector3.right * 180, 1f, RotateMode.WorldAxisAdd);
            }

            // Tools slide by the negative of the current grinder's local x. With grinders laid out
            // 2 units apart in GrindStage, one at x 4 sends tools to x -4.
            tools.DOLocalMoveX(-grinder.transform.localPosition.x, 1f).OnComplete(() =>
            {
                this.enabled = true;
            });
            // The weapon's rest target is built from the blade centre, with the sign of centerX
            // chosen by which side that grinder is on.
            if (weapon.blade.grinderIsRight[index])
            {
                target = new Vector3(weapon.blade.centerY, -weapon.blade.centerX + 0.05f);
            }
            else
            {
                target = new Vector3(weapon.blade.centerY, weapon.blade.centerX + 0.05f);
            }

            weapon.transform.DOMove(target, 0.5f).SetEase(Ease.Linear);
        }
        else
        {
            // Past the last grinder, sharpening begins.
            SharpenStage();
        }

        // For index == grinders.Count, this highlights the sharpening bar.
        hud.playScreen.SelectStage(index);
    }

    public void GrindStage(PlayerStage setStage = PlayerStage.Grind)
    {
        Debug.Log(setStage);

        weapon.transform.eulerAngles = 90 * Vector3.forward;

        weapon.blade.Prepare();
        if (!weapon.bonus)
        {
            weapon.handle.gameObject.SetActive(false);
        }

        // Grinders move under tools at 2-unit spacing, and the sharpener's parent is placed after
        // the last one.
        for (int i = 0; i < weapon.blade.grinders.Count; i++)
        {
            weapon.blade.grinders[i].transform.parent = tools;
            weapon.blade.grinders[i].transform.localPosition = new Vector3(2f * i, 0, 0);
        }
        sharpener.transform.parent.localPosition = new Vector3(2f * weapon.blade.grinders.Count, 0, 0);

        tools.localPosition = new Vector3(2f, tools.localPosition.y, tools.localPosition.z);

        // One bar per grinder plus one for sharpening.
        hud.playScreen.PrepareStages(weapon.blade.grinders.Count + 1);
        stage = setStage;

        // UpdateStage(0) sets target, and the weapon then starts 2 units below it and rises into
        // place.
        UpdateStage(0);

        weapon.transform.position = target - 2 * Vector3.up;
        weapon.transform.DOMove(target, 1f);
    }

    private void SharpenStage()
    {
        this.enabled = false;

        stage = PlayerStage.Sharpen;

        weapon.blade.SharpenStage(true);
        hud.playScreen.ShowInfinity();

        // The target is seeded at the sharpener's start spot, so the first drag continues from
        // there.
        target = new Vector3(0.3f, 0.6f, 0);

        sharpener.transform.localPosition = new Vector3(0.3f, 0);
        var sequence = DOTween.Sequence();
        // The blade centre settles at y 0.4 while tools bring the sharpener over in 0.5 s. Input
        // returns after the 1 s moves, and then the sharpener punches.
        sequence.Append(weapon.transform.DOMove(new Vector3(0,0.4f - weapon.blade.centerY,0),1f));
        sequence.Join(weapon.transform.DORotate(new Vector3(0f, 0f, 0f), 1f));
        sequence.Join(tools.DOMoveX(-sharpener.transform.parent.localPosition.x, 0.5f));
        sequence.AppendCallback(() =>
        {
            this.enabled = true;
        });
        sequence.Append(sharpener.transform.DOPunchScale(0.2f * Vector3.one, 0.5f));
    }

    public void UpgradeStage()
    {
        stage = PlayerStage.Upgrade;

        this.enabled = false;

        MoveGrinders();

        tools.transform.DOBlendableLocalMoveBy(-2 * Vector3.right, 1f);

        weapon.handle.gameObject.SetActive(true);
        weapon.handle.transform.localPosition = new Vector3(0f, -1.5f);

        weapon.blade.FinishBlades();

        var sequence = DOTween.Sequence();
        sequence.Append(weapon.transform.DORotate(new Vector3(0, 180, 0), 1f));
        // Inserted at 0, the handle's 1.5 s InCubic slide runs alongside the rotation.
        sequence.Insert(0, weapon.handle.transform.DOLocalMove(Vector3.zero, 1.5f).SetEase(Ease.InCubic));
        sequence.AppendCallback(() =>
        {
            // For axes the effect point is pushed along the weapon's up axis by the blade's local
            // y plus half its height. Otherwise it sits at the handle.
            var point = weapon.blade.isAxe
                ? weapon.handle.transform.position + weapon.transform.up * (weapon.blade.transform.localPosition.y + weapon.blade.size.y / 2f)
                : weapon.handle.transform.position;
            Effect.active.Handle(point);
        });
        
        sequence.Append(weapon.transform.DOPunchPosition(Vector3.up * 0.1f, 0.2f));
        sequence.AppendInterval(0.1f);

        // CutStage is scheduled only when there is no upgrade. Otherwise the upgrades screen is
        // shown and the weapon slides right.
        if (hud.upgradeScreen.HasUpgrade())
        {
            sequence.AppendCallback(() =>
            {
                hud.ShowUpgradesScreen();
            });

            sequence.Append(weapon.transform.DOBlendableLocalMoveBy(Vector3.right * 1f, 1f));
        }
        else
        {
            sequence.OnComplete(CutStage);
        }
    }

    public void MoveGrinders()
    {
        for (int i = 0; i < weapon.blade.grinders.Count; i++)
        {
            weapon.blade.grinders[i].transform.parent = weapon.blade.grindersParent;
        }
    }

    public void CutStage()
    {
        stage = PlayerStage.Cut;

        // Input and the cut screen come back only after the 1 s move to the cut pose.
        CutDefault(1f).OnComplete(() =>
        {
            this.enabled = true;

            hud.ShowCutScreen();
        });
    }

    /// <summary>
    /// Tweens the weapon to cutWeapon's local pose and returns the sequence so callers can chain on
    /// it.
    /// </summary>
    Sequence CutDefault(float duration)
    {
        var sequence = DOTween.Sequence();

        sequence.Join(weapon.transform.DOLocalRotate(cutWeapon.localEulerAngles, duration))
            .Join(weapon.transform.DOLocalMove(cutWeapon.localPosition, duration));

        return sequence;
    }

    /// <summary>
    /// Idle sway: yoyo loops of -10° about z and +0.1 in z, 1 s each way, forever.
    /// </summary>
    public void CutEnable()
    {
        enabled = true;

        DOTween.Kill(weapon.transform);
        var rotation = cutWeapon.localEulerAngles + new Vector3(0, 0, -10f);
        weapon.transform.DOLocalRotate(rotation, 1f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);

        var position = cutWeapon.localPosition + new Vector3(0, 0, 0.1f);
        weapon.transform.DOLocalMove(position, 1f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    public void CutDisable()
    {
        enabled = false;

        DOTween.Kill(weapon.transform);

        CutDefault(0.2f);
    }

    /// <summary>
    /// Wind-up played once, opposite to the sway: +10° and -0.1 in z.
    /// </summary>
    void CutPrepare()
    {
        DOTween.Kill(weapon.transform);
        var rotation = cutWeapon.localEulerAngles + new Vector3(0, 0, 10f);
        weapon.transform.DOLocalRotate(rotation, 1f).SetEase(Ease.InOutSine);

        var position = cutWeapon.localPosition + new Vector3(0, 0, -0.1f);
        weapon.transform.DOLocalMove(position, 1f).SetEase(Ease.InOutSine);
    }

    void CutCancel()
    {
        DOTween.Kill(weapon.transform);
        CutDefault(0.2f).OnComplete(CutEnable);
    }

    void WinStage()
    {
        hud.ShowWinScreen();
        stage = PlayerStage.Win;
    }

    /// <summary>
    /// Update has no case for Set, so while in this stage no per-frame input is handled here.
    /// </summary>
    public void SetStage()
    {
        enabled = true;

        Game.active.hud.ShowSetsScreen();

        stage = PlayerStage.Set;
    }

    public void GiftStage()
    {
        Game.active.hud.ShowGiftScreen();

        stage = PlayerStage.Gift;
    }

    void BonusChestOpen()
    {
        // Only a mouse-down frame opens the chest.
        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }

        hud.bonusScreen.OpenChest();
    }

    public void BonusChestStage()
    {
        // Input and the weapon stay off until the chest is prepared. Then they return after an
        // interstitial closes, or at once if none is ready.
        enabled = false;
        weapon.enabled = false;
        stage = PlayerStage.BonusChest;

        MoveGrinders();
        tools.transform.DOBlendableLocalMoveBy(-2 * Vector3.right, 1f);
        weapon.blade.FinishBlades();

        hud.bonusScreen.PrepareOpen(true).AppendCallback(() =>
        {
            if (Game.active.ads.IsInterstitialReady)
            {
                Game.active.ads.Interstitial(() =>
                {
                    enabled = true;
                    hud.bonusScreen.tap2open.gameObject.SetActive(true);
                });
            }
            else
            {
                enabled = true;
                hud.bonusScreen.tap2open.gameObject.SetActive(true);
            }
        });
    }

    /// <summary>
    /// A break fails the chest screen for bonus weapons and otherwise goes straight to the win
    /// stage.
    /// </summary>
    public void Break()
    {
        MoveGrinders();
        if (weapon.bonus)
        {
            hud.bonusScreen.Failed();
        }
        else
        {
            WinStage();
        }
    }
}
