// Stand-in for the game's Sign: a sign, whose text widget (font, material) others borrow.
using UnityEngine;

public class Sign : MonoBehaviour
{
    public TMPro.TextMeshProUGUI m_textWidget;
}
