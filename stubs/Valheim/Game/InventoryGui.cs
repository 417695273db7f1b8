// Stand-in for the game's InventoryGui: the inventory screen, with the chest open beside the bag.
// Nothing is drawn; it keeps what is open.
using UnityEngine;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    private Container m_currentContainer;
    private bool m_visible;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    public void Show(Container container, int activeGroup = 1)
    {
        if (m_currentContainer != null && m_currentContainer != container) m_currentContainer.SetInUse(false);
        m_currentContainer = container;
        if (container != null) container.SetInUse(true);
        m_visible = true;
    }

    public void Hide()
    {
        if (m_currentContainer != null) m_currentContainer.SetInUse(false);
        m_currentContainer = null;
        m_visible = false;
    }

}
