/*
 * Mirrors a caller's EQ and RTA controllers into the popup's own, disables the originals while
 * shown, and re-initializes them from the popup's state on close.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupEQ_RTA : MonoBehaviour
{

    public RTABaseController RTA;
    public EQBaseController EQ;

    private RTABaseController originalRTA;
    private EQBaseController originalEQ;

    public void ShowEQ(EQBaseController callerEQ, RTABaseController callerRTA)
    {
        originalEQ = callerEQ;
        originalRTA = callerRTA;

        RTA.Initialize(originalRTA.rta, true);
        EQ.Initialize(originalEQ.channel, originalEQ.eq, RTA);

        originalEQ.enabled = originalRTA.enabled = false;
    }

    /// <summary>
    /// ShowEQ must have run first, because the originals it stored are read here.
    /// </summary>
    public void HidePopup()
    {
        originalEQ.enabled = originalRTA.enabled = true;

        originalRTA.Initialize(RTA.rta, true);
        originalEQ.Initialize(EQ.channel, EQ.eq);

        gameObject.SetActive(false);
    }
}
