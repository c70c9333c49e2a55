/*
 * Shows the player's mail in a panel that the "Posta" button toggles. Start builds the hidden
 * panel once. RefreshPostalar empties the scroll view and starts LoadPostalar, which fetches the
 * list from WebRequestManager for the stored user id and adds one element per entry. The list
 * reloads when the panel is shown and when EventManager reports an inventory update. Marking an
 * entry read calls the server, then refreshes the list and raises the inventory and mail events.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

public class PostaScript : MonoBehaviour
{
    private VisualElement root;
    private Button postaButton;
    private VisualElement postaSekme;
    private ScrollView postaScroll;
    private bool isPostaSekmeVisible = false;

    void Start()
    {
        root = GetComponent<UIDocument>().rootVisualElement;
        postaButton = root.Q<Button>("Posta");

        VisualTreeAsset postaSekmeAsset = Resources.Load<VisualTreeAsset>("UI/PostaSekme");
        postaSekme = postaSekmeAsset.Instantiate();
        postaSekme.style.display = DisplayStyle.None;
        root.Add(postaSekme);

        postaScroll = postaSekme.Q<ScrollView>("PostaScroll");

        postaButton.clicked += TogglePostaSekme;
    }

    void OnEnable()
    { 
        // OnEnable runs before Start, so on the first enable postaScroll is still null and this
        // call does nothing; the subscription below covers later updates.
        RefreshPostalar();
        EventManager.Instance.OnInventoryUpdated += RefreshPostalar;
    }

    void OnDisable()
    {
        EventManager.Instance.OnInventoryUpdated -= RefreshPostalar;
    }

    void TogglePostaSekme()
    {
        isPostaSekmeVisible = !isPostaSekmeVisible;
        postaSekme.style.display = isPostaSekmeVisible ? DisplayStyle.Flex : DisplayStyle.None;

        if (isPostaSekmeVisible)
        {
            RefreshPostalar();
        }
    }

    public void RefreshPostalar()
    {
        if (postaScroll != null)
        {
            // Clearing here removes the old entries at once, so they are gone while the request is
            // pending.
            postaScroll.Clear();
            LoadPostalar();
        }
    }

    async Task LoadPostalar()
    {
        // -1 is the fallback when no "CurrentUserId" key has been stored.
        int userId = PlayerPrefs.GetInt("CurrentUserId", -1);
        if (userId == -1)
        {
            Debug.LogError("Kullanıcı ID'si bulunamadı!");
            return;
        }

        var (success, postalar) = await WebRequestManager.Instance.GetPostalar(userId);

        if (success && postalar != null)
        {
            // The list is cleared again after the await because loads can overlap. Each load
            // clears before adding, so the list shows only the entries from whichever response
            // arrived last.
            postaScroll.Clear();
            foreach (var posta in postalar)
            {
                VisualElement postaElement = CreatePostaElement(posta);
                postaScroll.Add(postaElement);
            }
        }
        else
        {
            Debug.LogError("Postalar yüklenemedi.");
        }
    }

    VisualElement CreatePostaElement(WebRequestManager.PostaData posta)
    {
        VisualElement element = new VisualElement();
        element.style.flexDirection = FlexDirection.Column;
        element.style.marginBottom = 10;
        element.style.backgroundColor = new StyleColor(new Color(0.95f, 0.95f, 0.95f, 0.1f));

        VisualElement messageContainer = new VisualElement();
        messageContainer.style.marginBottom = 5;
        Label messageLabel = new Label(posta.mesaj);
        messageLabel.style.flexGrow = 1;
        messageLabel.style.maxWidth = 350;
        messageLabel.style.whiteSpace = WhiteSpace.Normal;
        messageLabel.style.overflow = UnityEngine.UIElements.Overflow.Hidden;
        messageContainer.Add(messageLabel);
        element.Add(messageContainer);

        if (!string.IsNullOrEmpty(posta.esya_adi))
        {
            VisualElement itemContainer = new VisualElement();
            itemContainer.style.marginBottom = 5;
            Label itemLabel = new Label("Eşya: " + posta.esya_adi);
            itemLabel.style.flexGrow = 1;
            itemLabel.style.maxWidth = 350;
            itemLabel.style.whiteSpace = WhiteSpace.Normal;
            itemLabel.style.overflow = UnityEngine.UIElements.Overflow.Hidden;
            itemContainer.Add(itemLabel);
            element.Add(itemContainer);
        }

        // The lambda captures this entry's posta_id and esya_id, so each button reports its own
        // mail.
        Button okunduButton = new Button(() => HandleOkunduButtonClick(posta.posta_id, posta.esya_id))
        {
            text = posta.okundu == 1 ? "Okundu" : "Okundu Olarak İşaretle"
        };
        // An okundu value of 1 shows "Okundu" on a disabled button; any other value shows the
        // marking text on an enabled button.
        okunduButton.SetEnabled(posta.okundu != 1);
        element.Add(okunduButton);

        return element;
    }

    async void HandleOkunduButtonClick(int postaId, int? esyaId)
    {
        // A null esyaId is sent as 0.
        var (success, message) = await WebRequestManager.Instance.MarkPostaAsRead(postaId, esyaId ?? 0);
        if (success)
        {
            RefreshPostalar();
            // This class also listens to OnInventoryUpdated, so while it is enabled this event
            // triggers a second RefreshPostalar after the one above.
            EventManager.Instance.TriggerInventoryUpdate();
            EventManager.Instance.TriggerMailUpdate();
        }
        else
        {
            Debug.LogError($"Posta işaretleme hatası: {message}");
        }
    }
}
