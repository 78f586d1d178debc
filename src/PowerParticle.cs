/*
 * Moves a particle from its spawn point to the power meter and destroys it on arrival. Start fixes
 * the target and a random first velocity, and each Update damps the velocity, pushes each axis
 * toward the target and moves the object.
 */
using UnityEngine;

public class PowerParticle : MonoBehaviour 
{
    private UnityEngine.Vector3 m_targetPos;

    [SerializeField]
    private float m_startVelocity;
    [SerializeField]
    private float m_acceleration;
    [SerializeField]
    private float m_velocityDampen;

    private Vector2 m_velocity;

    private float m_scaleMultiplier;

	// Use this for initialization
	void Start () 
    {
        m_scaleMultiplier = UnityEngine.Camera.main.orthographicSize / 5.59f;
        m_targetPos = PowerMeter.Instance.transform.position * m_scaleMultiplier + Camera.main.transform.position;
        m_targetPos.z = this.transform.position.z;
        // x starts between 0 and the start speed, and y between minus the start speed and 0.
        m_velocity = new Vector2(Random.Range(0, m_startVelocity), Random.Range(-m_startVelocity, 0));
	}
	
	// Update is called once per frame
	void Update () 
    {
        m_velocity *= m_velocityDampen;

        UnityEngine.Vector3 pos = this.transform.position;
        if(pos.x < m_targetPos.x)
        {
            m_velocity.x += m_acceleration * Time.deltaTime;
        }
        else
        {
            m_velocity.x -= m_acceleration * Time.deltaTime;
        }

        if (pos.y < m_targetPos.y)
        {
            m_velocity.y += m_acceleration * Time.deltaTime;
        }
        else
        {
            m_velocity.y -= m_acceleration * Time.deltaTime;
        }

        this.transform.position += (Vector3)m_velocity * Time.deltaTime;

        // The particle is removed within 0.7 units of the target; z was matched to the target in
        // Start, so only x and y count.
        if(UnityEngine.Vector3.Distance(this.transform.position, m_targetPos) < 0.7f)
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
	}
}
