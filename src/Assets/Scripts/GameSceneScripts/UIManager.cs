/*
 * Keeps one UIManager and shows error text in the "errorMessage" label of its UIDocument. Awake
 * keeps the first instance and destroys later ones. Start finds and hides the label, and ShowError
 * and HideError toggle it. ShowError falls back to the log when no label was found.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIManager : MonoBehaviour
{
    private static UIManager instance;
    public static UIManager Instance => instance;

    [SerializeField]
    private VisualElement root;
    private Label errorMessageLabel;

    void Awake()
    {
        // Singleton pattern
        if (instance != null && instance != this)
        {
            // Destroys the duplicate's whole GameObject, not just this component.
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    void Start()
    {
        var uiDocument = GetComponent<UIDocument>();
        if (uiDocument != null)
        {
            // Replaces any value assigned to root in the Inspector.
            root = uiDocument.rootVisualElement;
            errorMessageLabel = root.Q<Label>("errorMessage");
            if (errorMessageLabel == null)
            {
                Debug.LogError("Label with ID 'errorMessage' not found in UXML.");
                return;
            }
            errorMessageLabel.style.display = DisplayStyle.None;
        }
        else
        {
            Debug.LogError("UIDocument not found. Ensure this component is attached to a GameObject with a UIDocument.");
        }
    }

    public void ShowError(string message)
    {
        if (errorMessageLabel != null)
        {
            errorMessageLabel.text = message;
            errorMessageLabel.style.display = DisplayStyle.Flex;
        }
        else
        {
            Debug.LogError("UI Error Message: " + message);
        }
    }

    public void HideError()
    {
        if (errorMessageLabel != null)
        {
            errorMessageLabel.style.display = DisplayStyle.None;
        }
    }
}
