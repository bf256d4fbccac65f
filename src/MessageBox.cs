/*
 * Shows a message with zero, one or two buttons, hides itself when a button is released, then runs
 * the callback registered for that side, if any.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour
{
    public Text messageToShow;
    public Button rightButton;
    public Button leftButton;
    public Button centerButton;
    public Image background;

    public delegate void callbackFncs();

    protected callbackFncs rightBtnCallback = null;
    protected callbackFncs leftBtnCallback = null;
    /// <summary>
    /// Only the matching setter sets these to true, and nothing here clears them, so a registered
    /// callback stays active for every later Show.
    /// </summary>
    private bool callLeftCallback = false;
    private bool callRightCallback = false;

    /// <summary>
    /// An empty string means no button for that side. With exactly one text given, the centre
    /// button shows it; for example, Show(msg, "", "OK") labels the centre button OK.
    /// </summary>
    public void Show(string message, string leftBtnText, string rightBtnText)
    {
        gameObject.SetActive(true);
        messageToShow.text = message;

        if (rightBtnText == "" && leftBtnText == "")
        {
            rightButton.gameObject.SetActive(false);
            leftButton.gameObject.SetActive(false);
            centerButton.gameObject.SetActive(false);
        }
        else if (rightBtnText == "" || leftBtnText == "")
        {
            rightButton.gameObject.SetActive(false);
            leftButton.gameObject.SetActive(false);
            centerButton.gameObject.SetActive(true);

            if (rightBtnText != "")
            {
                centerButton.GetComponentInChildren<Text>().text = rightBtnText;
            }
            else
            {
                centerButton.GetComponentInChildren<Text>().text = leftBtnText;
            }
        }
        else
        {
            rightButton.gameObject.SetActive(true);
            leftButton.gameObject.SetActive(true);
            centerButton.gameObject.SetActive(false);

            rightButton.GetComponentInChildren<Text>().text = rightBtnText;
            leftButton.GetComponentInChildren<Text>().text = leftBtnText;
        }
    }

    public void RightButtonOnPointerUp()
    {
        // Hiding first means a callback that calls Show again leaves the box visible.
        Hide();

        if (callRightCallback)
        {
            if (rightBtnCallback != null)
            {
                rightBtnCallback();
            }
        }
    }

    public void LeftButtonOnPointerUp()
    {
        Hide();

        if (callLeftCallback)
        {
            if (leftBtnCallback != null)
            {
                leftBtnCallback();
            }
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the latest callback is kept. Passing null still turns the flag on, but the null check
    /// in the release handler then skips the call.
    /// </summary>
    public void setRightBtnDelegate(callbackFncs callback)
    {
        rightBtnCallback = callback;
        callRightCallback = true;
    }

    public void setLeftBtnDelegate(callbackFncs callback)
    {
        leftBtnCallback = callback;
        callLeftCallback = true;
    }
}
