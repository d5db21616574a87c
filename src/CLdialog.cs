/*
 * Drives a modal dialog with one or two buttons. A Setup method fills in the text and stores the
 * callbacks. A button press runs the stored callback with the dialog object and then destroys the
 * dialog. The slow one-button variant reveals the body text character by character in Update,
 * using GameManager's UI delta time. Half a second after the text is complete, it shows button1
 * and makes the background clickable. CanDismiss tells callers whether that reveal has finished.
 */
using UnityEngine;
using UnityEngine.UI;


public class CLdialog : MonoBehaviour
{
    public Image backgroundImage;
    public Text bodyText;

    // button one setup
    public Button button1;
    public Text button1Text;
    public delegate void ButtonAction();
    /// <summary>
    /// Callbacks receive the dialog GameObject, so one handler shared by several dialogs can tell
    /// which one fired.
    /// </summary>
    public delegate void ButtonActionWithSender( GameObject dialog );
    public ButtonActionWithSender button1Action;

    // button two setup
    public Button button2;
    public Text button2Text;
    public ButtonActionWithSender button2Action;

    /// <summary>
    /// A Button on the background image, found or added during the first one-button setup. It is
    /// kept non-interactable until the slow reveal switches it on.
    /// </summary>
    private Button _bgButton;

    /// <summary>
    /// slowAge first counts seconds of reveal. Once every character is shown, it is reset and
    /// reused to time the button delay and the dismiss delay. slowCount is the number of characters
    /// currently visible.
    /// </summary>
    private bool slow = false;
    private string slowBodyText = string.Empty;
    private int slowCount = 0;
    private float slowAge = 0.0f;
    private int slowLength = 0;
    /// <summary>
    /// Applies the text and callback at once. hideBackground makes the backdrop fully transparent.
    /// </summary>
    public void Setup_1button( string _bodyText, string _buttonText, ButtonActionWithSender buttonAction, bool hideBackground )
    {
        bodyText.text = _bodyText;
        button1Text.text = _buttonText;
        button1Action = buttonAction;
        if ( hideBackground )
            backgroundImage.color = new Color( 0, 0, 0, 0.0f );

        if ( _bgButton == null )
        {
            _bgButton = backgroundImage.gameObject.GetComponent<Button>();
            if ( _bgButton == null )
            {
                _bgButton = backgroundImage.gameObject.AddComponent<Button>();
            }
            _bgButton.interactable = false;
        }
    }
    /// <summary>
    /// Stores the body text for a gradual reveal and hides button1 until Update shows it. The
    /// visible text stays empty until the first character is revealed.
    /// </summary>
    public void Setup_1button_slow( string _bodyText, string _buttonText, ButtonActionWithSender buttonAction, bool hideBackground )
    {
        bodyText.text = string.Empty;

        button1.gameObject.SetActive( false );
        button1Text.text = _buttonText;
        button1Action = buttonAction;
        if ( hideBackground )
            backgroundImage.color = new Color( 0, 0, 0, 0.0f );

        slow = true;
        slowBodyText = _bodyText;
        slowLength = slowBodyText.Length;

        if ( _bgButton == null )
        {
            _bgButton = backgroundImage.gameObject.GetComponent<Button>();
            if ( _bgButton == null )
            {
                _bgButton = backgroundImage.gameObject.AddComponent<Button>();
            }
            _bgButton.interactable = false;
        }
    }

    /// <summary>
    /// Sets both buttons' labels and callbacks; it does not touch the background button or the
    /// slow-reveal state.
    /// </summary>
    public void Setup_2buttons( string _bodyText, string _button1Text, ButtonActionWithSender _button1Action, string _button2Text, ButtonActionWithSender _button2Action )
    {
        bodyText.text = _bodyText;

        button1Text.text = _button1Text;
        button2Text.text = _button2Text;

        button1Action = _button1Action;
        button2Action = _button2Action;
    }

    /// <summary>
    /// Always true when the text is not being revealed slowly. Otherwise it is true once every
    /// character is shown and slowAge, reset at completion, has reached 1 s.
    /// </summary>
    public bool CanDismiss()
    {
        if ( !slow )
        {
            return true;
        }
        if ( slowCount >= slowLength && slowAge >= 1.0f )
        {
            return true;
        }

        return false;
    }

    void Update()
    {
        if ( slow )
        {
            if ( slowCount < slowLength )
            {
                slowAge += GameManager.GetInstance().GetUIDeltaTime();

                // Reveals one character per 0.05 s, capped at the text length. For example,
                // slowAge 0.23 gives floor(4.6) = 4 characters, and a long frame can reveal
                // several characters at once.
                int revealCount = Mathf.Min( slowLength, Mathf.FloorToInt( slowAge / 0.05f) );
                if ( slowCount < revealCount )
                {
                    slowCount = revealCount;

                    // The hidden tail stays in the string, wrapped in a fully transparent color
                    // tag. Line wrapping is therefore worked out on the full text, so revealed
                    // characters do not jump between lines.
                    bodyText.text =
                        slowBodyText.Substring(0, slowCount ) +
                        "<color=#00000000>" + slowBodyText.Substring( slowCount, slowLength - slowCount ) + "</color>";

                    if ( slowCount >= slowLength )
                    {
                        // Restarts the counter so that the else branch and CanDismiss time from
                        // the moment the text is complete.
                        slowAge = 0.0f;
                    }
                }
            }
            else
            {
                float prevAge = slowAge;
                slowAge += GameManager.GetInstance().GetUIDeltaTime();
                // Fires only in the frame where slowAge crosses 0.5, so the button is enabled once
                // and not every frame.
                if ( prevAge < 0.5f && slowAge >= 0.5f )
                {
                    button1.gameObject.SetActive( true );
                    _bgButton.interactable = true;
                }
            }
        }
        
    }

    /// <summary>
    /// The callback runs before Destroy. Unity defers the destruction until after the current
    /// update, so the handler can still use the dialog object.
    /// </summary>
    public void OnButton1Pressed()
    {
        if ( button1Action != null )
        {
            button1Action(gameObject);
        }

        Destroy( gameObject );
    }
    public void OnButton2Pressed()
    {
        if ( button2Action != null )
        {
            button2Action(gameObject);
        }

        Destroy( gameObject );
    }
}
