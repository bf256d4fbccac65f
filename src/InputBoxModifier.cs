/*
 * A reusable modal text prompt. Show clears and focuses the field. OK, the Enter key or Cancel
 * hides the form and then runs whichever callback was registered through the setters, so callers
 * read getUserInput from inside their OK callback. The captured text lives in _userInputText and
 * is reset by Show and Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InputBoxModifier : MonoBehaviour {

    public InputField inputFieldText;
    public Button OkButton;
    public Button CancelButton;
    public Text promptText;
    
    protected callbackFncs _OKBtnCallback;
    protected callbackFncs _CancelBtnCallback;

    private bool _mustCallCallbackOK = false;
    private bool _mustCallCallbackCancel = false;
    
    private bool _formIsOnScreen = false;

    /// <summary>
    /// Static, so the Enter latch is shared by all input boxes. It is set on the first frame Enter
    /// or Return is held and cleared only once both keys are up, so holding the key fires OK once.
    /// </summary>
    private static bool _enterKeyWasAlreadyPressed = false;

    private string _userInputText = "";

    public delegate void callbackFncs();

    // Use this for initialization
    void Start () {

        OkButton.onClick.AddListener (() => {
            _userInputText = inputFieldText.text;
            gameObject.SetActive(false);
            OkButtonCallback();
        });

        CancelButton.onClick.AddListener (() => {
            _formIsOnScreen = false;
            gameObject.SetActive(false);
            // Cancel runs its callback only after setCancelBtnDelegate has been given a non-null
            // delegate.
            if(_mustCallCallbackCancel && _CancelBtnCallback != null) {
                _CancelBtnCallback();
            }                   
        });

    }

    void Update() {


        // fixes bug when typing Enter key three times 
        // on the keyboard with the form on focus
        // when the form appears on screen sometimes is clicking the Enter key three times instead one
        if (!_enterKeyWasAlreadyPressed) {
            if (Input.GetKey(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.Return)) {
                _enterKeyWasAlreadyPressed = true;
                OkButtonCallback();
            }
        }
        if (!Input.GetKey(KeyCode.KeypadEnter) && !Input.GetKey(KeyCode.Return)) {
            _enterKeyWasAlreadyPressed = false;
        }
    }


    public bool isOnScreen() {
        return _formIsOnScreen;
    }

    public void Show() {

        inputFieldText.text = "";
        _userInputText = "";
        gameObject.SetActive(true);
        inputFieldText.Select();
        inputFieldText.ActivateInputField();
        _formIsOnScreen = true;
    }

    void OkButtonCallback() {
        _userInputText = inputFieldText.text;
        _formIsOnScreen = false;
        gameObject.SetActive(false);

        // The callback runs after the text is captured and the form is deactivated, so it can read
        // getUserInput or call Show again.
        if(_mustCallCallbackOK && _OKBtnCallback != null) {
            _OKBtnCallback();
        }
    }

    public void setPromptText(string text) {
        promptText.text = text;
    }

    public void setOKBtnDelegate(callbackFncs callback) {
        _OKBtnCallback = callback;
        _mustCallCallbackOK = true;
    }

    public void setCancelBtnDelegate(callbackFncs callback) {
        _CancelBtnCallback = callback;
        _mustCallCallbackCancel = true;
    }

    public void Hide() {
        _formIsOnScreen = false;
        _userInputText = "";
        gameObject.SetActive(false);
    }

    public string getUserInput() {
        return _userInputText;
    }
}
