/*
 * Spawns a text label under this object that shows a damage value at a world position.
 */
using UnityEngine;

public class DamageCounter : NonPersistentSingleton<DamageCounter>
{
    [SerializeField]
    TextMesh m_textMeshPrefab;

    internal void ShowDamageAt(Vector3 pos, float dmg)
    {
        var newTextMesh = Instantiate(m_textMeshPrefab);
        newTextMesh.transform.SetParent(transform);
        newTextMesh.transform.position = pos;
        // Rounds down to one decimal place: 12.37 shows 12.3, and -1.25 shows -1.3.
        newTextMesh.text = (Mathf.FloorToInt(dmg * 10) / 10f).ToString();
    }
}
