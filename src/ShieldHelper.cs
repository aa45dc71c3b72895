/*
 * Drives a shield's scale with DOTween. While shown it stays at full scale and shakes on each hit;
 * while hidden, a hit pops it to full size and Update shrinks it back to zero once a one-second
 * timer runs out. Show, Hide and SetShow set the isshow flag that BeHit and Update branch on.
 */
using DG.Tweening;
using UnityEngine;

public class ShieldHelper : MonoBehaviour
{
    private void Start()
    {
    }

    private Tweener hittweener;
    /// <summary>
    /// Seconds left before a hidden shield shrinks away; each hit while hidden resets it to 1.
    /// </summary>
    float leavetime = 0;
    bool isshow = false;

    public void Show()
    {
        isshow = true;
        transform.localScale = Vector3.one;
    }

    public void Hide()
    {
        isshow = false;
        BeHit();
    }

    public void SetShow(bool b)
    {
        isshow = b;
    }

    public void BeHit()
    {
        if (isshow)//持续防护的，持续抖
        {
            transform.DOShakeScale(0.1f, 0.2f, 10, 90, true);
            transform.DOShakePosition(0.5f, 0.05f, 10, 90, false, true);
        }
        else
        {
            // A pop tween already exists, so it is completed, the scale is reset and the shield
            // shakes instead of growing again.
            if (hittweener != null)
            {
                hittweener.Kill(true);
                transform.transform.localScale = Vector3.one;
                transform.DOShakeScale(0.1f, 0.3f, 10, 90, true);
                leavetime = 1;
            }
            else
            {
                hittweener = transform.DOScale(1, 0.2f)
                    .SetEase(Ease.OutElastic);
                leavetime = 1;
            }
        }
    }

    private void Update()
    {
        if (!isshow && leavetime > 0)
        {
            leavetime -= Time.deltaTime;
            if (leavetime <= 0)
            {
                hittweener.Kill(true);
                hittweener = null;
                transform.DOScale(0, 0.3f)
                    .SetEase(Ease.InBack);
            }
        }
    }
}
