/*
 * Provides one process-wide hub of parameterless notifications for stats, inventory, equipment and
 * mail changes. Each Trigger method logs a message and raises its event, and does nothing further
 * when no handler is attached.
 */
using System;
using UnityEngine;

public class EventManager : MonoBehaviour
{
    private static EventManager instance;
    public static EventManager Instance
    {
        get
        {
            // The first access reuses an EventManager already in the scene or, failing that,
            // creates a GameObject with a new one.
            if (instance == null)
            {
                instance = FindAnyObjectByType<EventManager>();
                if (instance == null)
                {
                    GameObject go = new GameObject("EventManager");
                    instance = go.AddComponent<EventManager>();
                }
            }
            return instance;
        }
    }

    public event Action OnStatsUpdated;
    public event Action OnInventoryUpdated;
    public event Action OnEquipmentUpdated;
    public event Action OnMailUpdated;

    private void Awake()
    {
        // A second instance destroys its whole GameObject, so the first one stays the sole target
        // of subscriptions; the survivor is kept across scene loads.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void TriggerStatsUpdate()
    {
        Debug.Log("Stats güncelleme eventi tetiklendi");
        OnStatsUpdated?.Invoke();
    }

    public void TriggerInventoryUpdate()
    {
        Debug.Log("Envanter güncelleme eventi tetiklendi");
        OnInventoryUpdated?.Invoke();
    }

    public void TriggerEquipmentUpdate()
    {
        Debug.Log("Ekipman güncelleme eventi tetiklendi");
        OnEquipmentUpdated?.Invoke();
    }

    public void TriggerMailUpdate()
    {
        Debug.Log("Posta güncelleme eventi tetiklendi");
        OnMailUpdated?.Invoke();
    }
}
