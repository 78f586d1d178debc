/*
 * Drifts a damage label in a random direction at 5 to 15 units per second and destroys it after
 * one second; its scale starts at zero.
 */
using UnityEngine;

public class DamageCounterText : MonoBehaviour
{

    Vector2 m_direction;
    float m_speed;

    void Start()
    {
        m_direction = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
        m_speed = UnityEngine.Random.Range(5, 15f);
        Destroy(gameObject, 1);
        transform.localScale = new Vector3(0, 0, 0);
    }

    void Update()
    {
        var pos = transform.position;
        pos.x += m_direction.x * Time.deltaTime * m_speed;
        pos.y += m_direction.y * Time.deltaTime * m_speed;
        transform.position = pos;
    }
}
