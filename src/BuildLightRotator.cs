/*
 * Swings this object's rotation each frame: two phases grow by m_speed per second, and their sine
 * and cosine tilt X and Y by up to 45 degrees.
 */
using UnityEngine;

public class BuildLightRotator : MonoBehaviour {
	#region SerializedFields
	[SerializeField] private Vector2 m_rotation;
	[SerializeField] private float m_speed = 0.1f;
	#endregion
	
	#region Functions
	private void Update()
	{
		m_rotation.x += m_speed * Time.deltaTime;
		m_rotation.y += m_speed * Time.deltaTime;
		
		transform.rotation = Quaternion.Euler(Mathf.Sin(m_rotation.x) * 45, Mathf.Cos(m_rotation.y) * 45, 0);
	}
	#endregion
}
