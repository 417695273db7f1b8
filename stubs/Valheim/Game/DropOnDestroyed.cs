// Stand-in for the game's DropOnDestroyed: the drop table an object gives when it is destroyed.
using UnityEngine;

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
    public float m_spawnYOffset = 0.5f;

    public void OnDestroyed()
    {
        foreach (GameObject item in m_dropWhenDestroyed.GetDropList())
        {
            if (item == null) continue;
            Vector3 at = transform.position + Vector3.up * m_spawnYOffset + Random.insideUnitSphere * 0.5f;
            Instantiate(item, at, Quaternion.identity);
        }
    }
}
